/*
 * Sends analytics to the Facebook SDK: TrackEvent maps to FB.LogAppEvent and purchases to
 * FB.LogPurchase. Most Track methods are overridden with their own fixed event names and a count
 * of 1 in place of the base names. Awake registers with the AnalyticsManager and then initializes
 * or activates the Facebook app.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using Dorderel;

[RequireComponent(typeof(AnalyticsManager))]
public class FacebookAnalyticsController : BaseAnalyticsController
{
    #region Unity

    private void Awake()
    {
        gameObject.GetComponent<AnalyticsManager>().RegisterAnalyticsController(this);

        if (!FB.IsInitialized)
        {
            // Init takes ActivateApp as its completion callback, so activation waits until the SDK
            // is ready. An already initialized SDK is activated directly.
            FB.Init(FB.ActivateApp, OnHideUnity);
            Debug.Log("Initialize Facebook from Analytics");
        }
        else
        {
            FB.ActivateApp();
        }
    }

    #endregion

    private void OnHideUnity(bool isGameShown)
    {
    }

    /// <summary>
    /// Retention events from the manager arrive here directly, not through the Track methods.
    /// </summary>
    public override void TrackEvent(string eventName, int numToSum, Dictionary<string, object> eventParams)
    {
        FB.LogAppEvent(eventName, numToSum, eventParams);
    }

    /// <summary>
    /// Empty override, so TrackBase sends nothing to Facebook.
    /// </summary>
    public override void TrackBase()
    {
    }

    public override void TrackScreen(string screenName)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("screenName", screenName);

        // The screen name goes into parameters, not the event name, so all screens share the
        // "Show" event.
        TrackEvent(Event.Show, 1, parameters);
    }

    public override void TrackLogin(string socialNetwork)
    {
        TrackEvent("Login", 1, null);
    }

    public override void TrackInvite(int amount, string socialNetwork)
    {
        TrackEvent("Friends_Invited", amount, null);
    }

    public override void TrackShare(string socialNetwork)
    {
        TrackEvent("Share", 1, null);
    }

    public override void TrackLevelProgression(int currentLevel)
    {
        TrackEvent("Progress_Level_" + currentLevel, 1, null);
    }

    public override void TrackMovesAdded()
    {
        TrackEvent("Moves_Added", 1, null);
    }

    public override void TrackObtainedCoins(string origin, int coins)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("origin", origin);
        parameters.Add("coins", coins);

        // coins is sent as a parameter while the count stays 1.
        TrackEvent("Coins_Added", 1, parameters);
    }

    public override void TrackRate(string origin)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("origin", origin);

        TrackEvent(Event.Rated, 1, parameters);
    }

    public override void TrackShowRatePopup(string origin)
    {
        TrackEvent("Rate_Popup", 1, null);
    }

    public override void TrackIAP(string bundleID, float price, string currency)
    {
        // Only price and currency are sent; bundleID is not.
        FB.LogPurchase(price, currency);
    }

    public override void TrackInterstitial(int numAds)
    {
        TrackEvent("Ads_Interstitial_" + numAds, 1, null);
    }

    public override void TrackRewardedVideo(int numAds)
    {
        TrackEvent("Ads_Rewarded_" + numAds, 1, null);
    }
}
