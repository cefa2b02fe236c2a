using System;
using UnityEngine;
using Xunit;

public class AnalyticsTests : SceneTest
{
    [Fact]
    public void ScreenReachesFacebookAsShowWithItsName()
    {
        Start();

        // A traced example: LogAppEvent("Show", 1, {screenName: Main Menu}) prints "Facebook:
        // event Show value 1 screenName=Main Menu". The float 1 prints as "1".
        Assert.Contains("Facebook: event Show value 1 screenName=Main Menu", Type("AnalyticsManager.TrackScreen screenName=Main Menu"));
    }

    [Theory]
    [InlineData("AnalyticsManager.TrackLogin", "Facebook: event Login value 1")]
    [InlineData("AnalyticsManager.TrackShare socialNetwork=Twitter", "Facebook: event Share value 1")]
    [InlineData("AnalyticsManager.TrackInvite socialNetwork=Twitter;amount=3", "Facebook: event Friends_Invited value 3")]
    [InlineData("AnalyticsManager.TrackRate origin=Menu", "Facebook: event Rated value 1 origin=Menu")]
    [InlineData("AnalyticsManager.TrackShowRatePopup origin=Menu", "Facebook: event Rate_Popup value 1")]
    [InlineData("AnalyticsManager.TrackLevelProgression level=5", "Facebook: event Progress_Level_5 value 1")]
    [InlineData("AnalyticsManager.TrackMovesAdded", "Facebook: event Moves_Added value 1")]
    [InlineData("AnalyticsManager.TrackObtainedCoins origin=Shop;coins=50", "Facebook: event Coins_Added value 1 origin=Shop, coins=50")]
    [InlineData("AnalyticsManager.TrackIAP bundleID=coins_100;price=0.99;currency=EUR", "Facebook: purchase 0.99 EUR")]
    public void EachTrackMessageReachesFacebook(string line, string expected)
    {
        Start();

        Assert.Contains(expected, Type(line));
    }

    [Theory]
    [InlineData("invite", "AnalyticsManager.TrackInvite amount=3")]
    [InlineData("rate", "AnalyticsManager.TrackShowRatePopup")]
    [InlineData("IAP", "AnalyticsManager.TrackIAP bundleID=coins_100;price=0.99")]
    [InlineData(null, "AnalyticsManager.TrackLevelProgression level=4")]
    public void ASwitchOffOrALevelNotListedSendsNothing(string switchOff, string line)
    {
        Start(scene =>
        {
            // With switchOff null nothing is changed, so the level 4 case checks that an unlisted
            // level sends nothing. Level 5 is sent in the cases above.
            if (switchOff != null) Scene.Set(scene.analytics, switchOff, false);
        });

        Assert.DoesNotContain("Facebook:", Type(line));
    }

    [Fact]
    public void WronglyBoxedValuesAreWarnedAndFallBack()
    {
        Start();

        string printed = Type("AnalyticsManager.TrackIAP bundleID=coins_100;price=1", "AnalyticsManager.TrackLevelProgression level=5.0",
            "AnalyticsManager.TrackObtainedCoins origin=Shop;coins=many");

        Assert.Contains("Warning: AnalyticsManager.TrackIAP: Incorrect price format", printed);
        // The wrongly formatted price falls back to 0. With no currency in the line, the purchase
        // prints "$$".
        Assert.Contains("Facebook: purchase 0 $$", printed);
        Assert.Contains("Warning: AnalyticsManager.TrackLevelProgression: Incorrect level format", printed);
        Assert.DoesNotContain("Progress_Level", printed);
        // Unlike the level, a bad coins value does not stop the event; it is sent with coins=0.
        Assert.Contains("Facebook: event Coins_Added value 1 origin=Shop, coins=0", printed);
    }

    [Theory]
    [InlineData(false, 9, "AnalyticsManager.TrackInterstitial", "Facebook: event Ads_Interstitial_10 value 1")]
    [InlineData(true, 0, "AnalyticsManager.TrackRewardedVideo", "Facebook: event Ads_Rewarded_10 value 1")]
    public void AdsCountedAcrossRunsFireTheirMilestone(bool debug, int countedBefore, string line, string expected)
    {
        // In the first case the stored counter goes from 9 to 10 on one interstitial. In the
        // second, a debug build reaches the rewarded milestone 10 from a count of 0.
        Debug.isDebugBuild = debug;
        PlayerPrefs.SetInt("Analyticas_1U_Interstitials", countedBefore);
        PlayerPrefs.SetInt("Analyticas_1U_Rewarded", countedBefore);
        Start();

        Assert.Contains(expected, Type(line));
        // The same line typed again must not repeat the milestone, so each milestone fires only
        // once.
        Assert.DoesNotContain(expected, Type(line));
    }

    [Fact]
    public void RetentionDaysAreStoredOnTheFirstRunAndFireOneARunWhenDue()
    {
        Start();
        Assert.DoesNotContain("Retention_Day", Type("wait 10"));
        // The first run stores the due dates as yyyy-MM-dd strings; day 3 is today plus three
        // days.
        Assert.Equal(DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"), PlayerPrefs.GetString("RetentionDay3"));

        string today = DateTime.Now.ToString("yyyy-MM-dd");
        PlayerPrefs.SetString("RetentionDay1", today);
        PlayerPrefs.SetString("RetentionDay7", today);
        Application.platform = RuntimePlatform.Android;
        Start();
        string printed = Type("wait 10");

        Assert.Contains("Facebook: event Retention_Day_1_android value 1", printed);
        // Days 1 and 7 are both due today, yet only day 1 is sent in this run, with the platform
        // name appended.
        Assert.DoesNotContain("Retention_Day_7", printed);
        Assert.DoesNotContain("Retention_Day_3", printed);
    }
}
