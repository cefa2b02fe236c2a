/*
 * Turns each typed tracking call into one call to TrackEvent, building the event name from a fixed
 * base name and, for some calls, a suffix taken from the argument with spaces changed to
 * underscores. TrackEvent is empty here, so a subclass must override it for anything to be sent,
 * and it may also override single Track methods. Awake registers the component with the
 * AnalyticsManager that RequireComponent puts on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorderel;

[RequireComponent(typeof(AnalyticsManager))]
public class BaseAnalyticsController : MonoBehaviour, IAnalyticsController
{
    #region Events

    /// <summary>
    /// Base event names that the Track methods below combine with suffixes.
    /// </summary>
    protected class Event
    {
        public static string Base                   { get { return "Base"; } }
        public static string Show                   { get { return "Show"; } }
        public static string Login                  { get { return "Login"; } }
        public static string Invite                 { get { return "Invitation"; } }
        public static string Share                  { get { return "Share"; } }
        public static string LevelCompleted         { get { return "Level_Completed"; } }
        public static string AddMoves               { get { return "Moves_Added"; } }
        public static string RateShown              { get { return "Rate_Shown"; } }
        public static string RateDeclined           { get { return "Rate_Declined"; } }
        public static string Rated                  { get { return "Rated"; } }
        public static string VideoReward            { get { return "Video_Reward"; } }
        public static string Interstitial           { get { return "Interstitial"; } }
        public static string CoinsAdded             { get { return "Coins_Added"; } }
        public static string IAP                    { get { return "IAP"; } }
    }

    #endregion

    #region Unity

    private void Awake()
    {
        gameObject.GetComponent<AnalyticsManager>().RegisterAnalyticsController(this);
    }

    #endregion

    public virtual void TrackBase()
    {
        TrackEvent(Event.Base, 1);
    }

    public virtual void TrackScreen(string screenName)
    {
        // Example: TrackScreen("Main Menu") sends "Show_Main_Menu" with a count of 1.
        TrackEvent(Event.Show + "_" + screenName.Replace(' ', '_'), 1);
    }

    public virtual void TrackLogin(string socialNetwork)
    {
        // No count is passed, so TrackEvent gets its default numToSum of 0.
        TrackEvent(Event.Login + "_" + socialNetwork.Replace(' ', '_'));
    }

    public virtual void TrackInvite(int amount, string socialNetwork)
    {
        TrackEvent(Event.Invite + "_" + socialNetwork.Replace(' ', '_'), amount);
    }

    public virtual void TrackShare(string socialNetwork)
    {
        TrackEvent(Event.Share + "_" + socialNetwork.Replace(' ', '_'));
    }

    public virtual void TrackLevelProgression(int currentLevel)
    {
        TrackEvent(Event.LevelCompleted, currentLevel);
    }

    public virtual void TrackMovesAdded()
    {
        TrackEvent(Event.AddMoves);
    }

    public virtual void TrackObtainedCoins(string origin, int coins)
    {
        // origin is not used here; coins is passed as the count.
        TrackEvent(Event.CoinsAdded, coins);
    }

    public virtual void TrackRate(string origin)
    {
        TrackEvent(Event.Rated);
    }

    public virtual void TrackShowRatePopup(string origin)
    {
        TrackEvent(Event.RateShown);
    }

    public virtual void TrackIAP(string bundleID, float price, string currency)
    {
        TrackEvent(Event.IAP);
    }

    public virtual void TrackInterstitial(int numAds)
    {
        // The ad count becomes part of the name, so 5 gives "Interstitial_5", and no count is
        // passed.
        TrackEvent(Event.Interstitial + "_" + numAds);
    }

    public virtual void TrackRewardedVideo(int numAds)
    {
        TrackEvent(Event.VideoReward + "_" + numAds);
    }

    /// <summary>
    /// Every event in this class ends here. Overrides get numToSum 0 and eventParams null unless
    /// the caller passes them.
    /// </summary>
    public virtual void TrackEvent(string eventName, int numToSum = 0, Dictionary<string, object> eventParams = null)
    {

    }
}
