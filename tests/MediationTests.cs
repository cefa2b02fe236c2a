/*
 * Tests of the ad mediation in AdvertisementManager, run through the example scene. Each test
 * calls Start, optionally changing provider fields or platform settings first, and may call Start
 * again to rebuild the scene. It then types commands or posts notifications and checks the printed
 * lines, the PlayerPrefs counters and the results handed to callbacks. Providers are made
 * unavailable by disabling them or emptying their ids, which shows which provider serves and how
 * failures reach the caller.
 */
using System;
using System.Collections.Generic;
using ChartboostSDK;
using Dorderel;
using UnityEngine;
using UnityEngine.Monetization;
using Xunit;

public class MediationTests : SceneTest
{
    /// <summary>
    /// Level 4 passes the level gate by default, as the gate test shows, so this command reaches a
    /// provider.
    /// </summary>
    const string Interstitial = "AdvertisementManager.ShowInterstitial level=4";
    const string Rewarded = "AdvertisementManager.ShowRewarded";

    /// <summary>
    /// Leaves Chartboost as the only enabled provider.
    /// </summary>
    static void NoAdMobOrUnityAds(Scene scene)
    {
        scene.adMob.enabled = false;
        scene.unityAds.enabled = false;
    }

    [Fact]
    public void InterstitialIsShownPausingMusicAndItsResultReachesTheCaller()
    {
        Start();

        string printed = Type(Interstitial);

        // IndexOf gives -1 for a missing line, so the check below needs shown to be at least 0 and
        // each later index to be greater. That proves all four lines appear, in this order.
        int shown = printed.IndexOf("AdMob: showing interstitial android-interstitial");
        int paused = printed.IndexOf("Music paused");
        int unpaused = printed.IndexOf("Music unpaused");
        int result = printed.IndexOf("Interstitial result: Finished");
        Assert.True(shown >= 0 && shown < paused && paused < unpaused && unpaused < result, printed);
        // The constructor clears PlayerPrefs, so a count of 1 means exactly this one interstitial
        // was recorded.
        Assert.Equal(1, PlayerPrefs.GetInt("Analyticas_1U_Interstitials"));
    }

    [Fact]
    public void WithNoProviderTheFailureIsHandedOnLaterNotAtOnce()
    {
        Start(scene =>
        {
            NoAdMobOrUnityAds(scene);
            scene.chartboost.enabled = false;
        });
        List<AdResult> results = new List<AdResult>();

        MessageManager.main.PostNotification(AdvertisementManager.ShowInterstitialMessageID, new Dictionary<string, object>
        {
            { "level", 4 },
            { "callback", (InterstitialCallback)(result => results.Add(result)) }
        });
        // No callback result yet: the failure is not handed over inside PostNotification.
        Assert.Empty(results);

        // One tenth of a second of frames is enough for the deferred Failed to arrive, and it
        // arrives once.
        PlayerLoop.Run(0.1f);
        Assert.Equal(new[] { AdResult.Failed }, results);
    }

    [Fact]
    public void LevelGateUsesPrimesOrTheCounterOrTheFirstLevel()
    {
        Start();
        // With the primes selector on, level 5 is refused and level 4 is shown.
        Assert.False(AdvertisementManager.ShowInterstitial(5));
        Assert.True(AdvertisementManager.ShowInterstitial(4));

        // Level 3: the persisted counter lets the third call show.
        Assert.False(AdvertisementManager.ShowInterstitial(0));
        Assert.False(AdvertisementManager.ShowInterstitial(0));
        Assert.True(AdvertisementManager.ShowInterstitial(0));
        // The counter persists under DORDEREL_levels and counts each level-0 call, reaching 3 on
        // the call that shows.
        Assert.Equal(3, PlayerPrefs.GetInt("DORDEREL_levels"));

        // A second Start rebuilds the scene with the selector off, and the answers flip: 2 is
        // refused and 5 is shown.
        Start(scene => Scene.Set(scene.ads, "usePrimesSelector", false));
        Assert.False(AdvertisementManager.ShowInterstitial(2));
        Assert.True(AdvertisementManager.ShowInterstitial(5));
    }

    [Theory]
    [InlineData("Sequential", "AdMob", "Unity Ads", "AdMob", "Unity Ads")]
    [InlineData("FirstServed", "AdMob", "AdMob", "AdMob", "AdMob")]
    public void ProvidersTakeTurnsByMediationType(string mediationType, params string[] expected)
    {
        Start(scene => Scene.Set(scene.ads, "mediationType", mediationType));

        // Type returns only what each call printed, so each pass checks the provider for that one
        // interstitial: Sequential alternates AdMob and Unity Ads, and FirstServed stays on AdMob.
        foreach (string provider in expected)
            Assert.Contains(provider + ": showing", Type(Interstitial));
    }

    [Fact]
    public void ProvidersAreOrderedByOrderWhateverTheirAwakeOrder()
    {
        Start(scene =>
        {
            // Providers are served in ascending order: Chartboost (0), then Unity Ads (1), then
            // AdMob (2), as the three calls below expect.
            scene.adMob.order = 2;
            scene.unityAds.order = 1;
            scene.chartboost.order = 0;
        });

        Assert.Contains("Chartboost: showing", Type(Interstitial));
        Assert.Contains("Unity Ads: showing", Type(Interstitial));
        Assert.Contains("AdMob: showing", Type(Interstitial));
    }

    [Fact]
    public void FallbackServesWhenNoOrderedProviderIsReady()
    {
        Start(scene =>
        {
            // Emptying both ids leaves AdMob and Unity Ads unready, so Chartboost serves. Music is
            // still unpaused and the caller still gets Finished.
            Scene.Set(scene.adMob, "androidInterstitialUnitID", "");
            scene.unityAds.googleGameId = "";
        });

        string printed = Type(Interstitial);

        Assert.Contains("Chartboost: showing interstitial", printed);
        Assert.Contains("Music unpaused", printed);
        Assert.Contains("Interstitial result: Finished", printed);
    }

    [Fact]
    public void RewardedVideoHandsOnTheProvidersReward()
    {
        Start();

        // AdMob's reward type and amount reach the caller unchanged.
        Assert.Contains("Rewarded result: Finished 10 coins", Type(Rewarded));
        Assert.Equal(1, PlayerPrefs.GetInt("Analyticas_1U_Rewarded"));
    }

    [Theory]
    [InlineData(false, "Rewarded result: Failed 1 virtual_currency", 0)]
    [InlineData(true, "Rewarded result: Finished 1 virtual_currency", 1)]
    public void WithNoRewardedVideoOnlyDebugBuildsAnswerFinished(bool debug, string expected, int counted)
    {
        // Set before Start. When no provider has a rewarded video, a release build answers Failed
        // and counts nothing, while a debug build answers Finished with 1 virtual_currency and
        // counts it.
        Debug.isDebugBuild = debug;
        Start(scene =>
        {
            scene.adMob.enabled = false;
            scene.unityAds.googleGameId = "";
            scene.chartboost.enabled = false;
        });

        Assert.Contains(expected, Type(Rewarded));
        Assert.Equal(counted, PlayerPrefs.GetInt("Analyticas_1U_Rewarded"));
    }

    [Fact]
    public void AdMobRetriesAFailedLoadWithADoublingDelay()
    {
        Start(scene => Scene.Set(scene.adMob, "androidInterstitialUnitID", ""));
        const string failed = "HandleFailedToReceiveAd";

        // Failures are expected just before 5, 15 and 35 seconds, so the gaps grow 5, 10, 20. Each
        // wait moves time from the previous checkpoint to the next one.
        int[] expected = { 1, 2, 2, 3, 3, 4 };
        float[] times = { 4.9f, 5.1f, 14.9f, 15.1f, 34.9f, 35.1f };
        float now = 0.1f;
        for (int i = 0; i < times.Length; i++)
        {
            Type("wait " + (times[i] - now));
            now = times[i];
            Assert.Equal(expected[i], Count(Printed, failed));
        }
    }

    [Fact]
    public void AdMobAnswersAShowOnceEvenWhenTheReloadFails()
    {
        Start();
        List<AdResult> results = new List<AdResult>();

        MessageManager.main.PostNotification(AdvertisementManager.ShowInterstitialMessageID, new Dictionary<string, object>
        {
            { "level", 4 },
            { "callback", (InterstitialCallback)(result => results.Add(result)) }
        });
        // The id is emptied after the show is posted, so the reload that follows the show fails,
        // yet the caller gets Finished exactly once.
        Scene.Set(scene.adMob, "androidInterstitialUnitID", "");
        Type("wait 6");

        Assert.Equal(new[] { AdResult.Finished }, results);
    }

    [Fact]
    public void AdMobAndChartboostAnswerARewardedVideoThatCannotFinish()
    {
        List<AdResult> results = new List<AdResult>();
        RewardedAdCallback record = (result, type, amount) => results.Add(result);

        // With rewarded video disabled in the manager, AdMob answers Failed. The rebuilt scene
        // then gives Skipped for the early close, and Chartboost without cached ads gives Failed
        // after a short wait.
        Start(scene => Scene.Set(scene.ads, "enableRewardedVideo", false));
        scene.adMob.ShowRewardedVideo(record);

        Start();
        scene.adMob.ShowRewardedVideo(record);
        // The user closes the video before the reward.
        scene.adMob.HandleRewardBasedVideoClosed(null, EventArgs.Empty);
        Chartboost.setAutoCacheAds(false);
        scene.chartboost.ShowRewardedVideo(record);
        Type("wait 0.1");

        Assert.Equal(new[] { AdResult.Failed, AdResult.Skipped, AdResult.Failed }, results);
    }

    [Fact]
    public void IPhonePlayerUsesTheIOSIds()
    {
        // Set before Start, because the provider ids are chosen when the providers initialize.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Start();

        Type(Interstitial, Interstitial, Rewarded);
        string printed = Printed;

        Assert.Contains("Unity Ads: initialized with game id apple-game", printed);
        Assert.Contains("AdMob: initialized with app id ios-app", printed);
        Assert.Contains("AdMob: showing interstitial ios-interstitial", printed);
        Assert.Contains("AdMob: showing rewarded video ios-rewarded", printed);
    }

    [Fact]
    public void UnityAdsShowsRewardedVideoAndIsSkippedOnceAfterNotReady()
    {
        Start(scene => scene.adMob.enabled = false);
        Assert.Contains("Rewarded result: Finished 1 virtual_currency", Type(Rewarded));

        Start(scene => scene.unityAds.googleGameId = "");
        List<AdResult> results = new List<AdResult>();
        scene.unityAds.ShowRewardedVideo((result, type, amount) => results.Add(result));
        // With no game id, Unity Ads answers NotReady at once.
        Assert.Equal(new[] { AdResult.NotReady }, results);

        Monetization.Initialize("google-game", false);
        // Right after initializing, the first readiness check answers false and the next answers
        // true.
        Assert.False(scene.unityAds.IsRewardedVideoReady());
        Assert.True(scene.unityAds.IsRewardedVideoReady());
    }

    [Fact]
    public void ChartboostStartsFromItsPrefabAndShowsBothKinds()
    {
        Start(NoAdMobOrUnityAds);

        // Chartboost is created from its prefab, so its object carries the "(Clone)" suffix.
        Assert.NotNull(GameObject.Find("Chartboost(Clone)"));
        string printed = Type(Interstitial, Rewarded);
        Assert.Contains("Chartboost: showing interstitial", printed);
        Assert.Contains("Interstitial result: Finished", printed);
        Assert.Contains("Chartboost: showing rewarded video", printed);
        Assert.Contains("Rewarded result: Finished 5 virtual_currency", printed);
    }

    [Fact]
    public void ChartboostWithoutRewardedVideoLetsTheNextProviderServe()
    {
        Start(scene =>
        {
            // Chartboost comes first, but with auto-caching off it has no rewarded video, so AdMob
            // serves it with 10 coins.
            scene.chartboost.order = 0;
            scene.adMob.order = 1;
            scene.unityAds.enabled = false;
        });
        Chartboost.setAutoCacheAds(false);

        Assert.Contains("Rewarded result: Finished 10 coins", Type(Rewarded));
    }

    [Fact]
    public void ChartboostAnswersOnceAfterBeingDisabledAndEnabled()
    {
        Start(NoAdMobOrUnityAds);
        GameObject managers = scene.ads.gameObject;
        // Turning the managers off and on again must not make Chartboost answer twice, so music is
        // unpaused once for one rewarded show.
        managers.SetActive(false);
        managers.SetActive(true);

        Assert.Equal(1, Count(Type(Rewarded), "Music unpaused"));
    }
}
