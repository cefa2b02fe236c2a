/*
 * Singleton that listens on MessageManager.main for thirteen message IDs and reads optional values
 * from each message's data dictionary, using fallbacks where values are missing. It passes each
 * result to every registered IAnalyticsController, gated by Inspector switches and lists.
 * Controllers register during their own Awake, observers are added in Start and removed in
 * OnDestroy. Interstitial and rewarded-video counts persist in PlayerPrefs and are reported only
 * when the running total matches a configured number, with that work deferred to the next Update
 * through flags. Retention days are stored as target dates on first launch and reported once today
 * reaches them, checked ten seconds after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel
{
    [DisallowMultipleComponent]
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Message IDs that senders post through MessageManager.main. Each observer checks the ID
        /// again before it acts.
        /// </summary>
        public const string TrackBaseMessageID = "AnalyticsManager.TrackBase";
        public const string TrackScreenMessageID = "AnalyticsManager.TrackScreen";
        public const string TrackLoginMessageID = "AnalyticsManager.TrackLogin";
        public const string TrackInviteMessageID = "AnalyticsManager.TrackInvite";
        public const string TrackShareMessageID = "AnalyticsManager.TrackShare";
        public const string TrackLevelProgressionMessageID = "AnalyticsManager.TrackLevelProgression";
        public const string TrackMovesAddedMessageID = "AnalyticsManager.TrackMovesAdded";
        public const string TrackRateMessageID = "AnalyticsManager.TrackRate";
        public const string TrackShowRatePopupMessageID = "AnalyticsManager.TrackShowRatePopup";
        public const string TrackIAPMessageID = "AnalyticsManager.TrackIAP";
        public const string TrackInterstitialMessageID = "AnalyticsManager.TrackInterstitial";
        public const string TrackRewardedVideoMessageID = "AnalyticsManager.TrackRewardedVideo";
        public const string TrackObtainedCoinsMessageID = "AnalyticsManager.TrackObtainedCoins";

        /// <summary>
        /// Holds the first manager to run Awake. The static Track methods return silently while it
        /// is null.
        /// </summary>
        private static AnalyticsManager _instance;

        /// <summary>
        /// Day offsets from first launch at which a retention event is sent; see
        /// CheckRetentionTracking.
        /// </summary>
        [Header("Retention Tracking")]
        [SerializeField]
        private List<int> dayToTrackRetention;

        /// <summary>
        /// Each Track method below returns early when its switch is off. The rate switch gates both
        /// TrackRate and TrackShowRatePopup, and TrackBase has no switch.
        /// </summary>
        [Header("Screen Tracking")]
        [SerializeField]
        private bool homeScreen;

        [Header("Social Network Tracking")]
        [SerializeField]
        private bool login;
        [SerializeField]
        private bool share;
        [SerializeField]
        private bool invite;

        [Header("Game Platform")]
        [SerializeField]
        private bool rate;

        /// <summary>
        /// Only levels in this list are reported, so an empty list turns level tracking off.
        /// </summary>
        [Header("In Game")]
        [SerializeField]
        private List<int> levelsToTrack;
        [SerializeField]
        private bool movesAdded;
        [SerializeField]
        private bool coinsAdded;

        [Header("IAP")]
        [SerializeField]
        private bool IAP;

        /// <summary>
        /// Running ad totals at which an event is sent. In debug builds each entry is divided by
        /// ten using integer division, so an entry of 50 fires at the fifth ad.
        /// </summary>
        [Header("Ads")]
        [SerializeField]
        private List<int> numberOfInterstitialsToTrack;
        [SerializeField]
        private List<int> numberOfRewardedToTrack;

        /// <summary>
        /// Kept so that OnDestroy can remove the same delegates that Start added.
        /// </summary>
        private MessageObserver baseObserver;
        private MessageObserver homeObserver;
        private MessageObserver loginObserver;
        private MessageObserver shareObserver;
        private MessageObserver inviteObserver;
        private MessageObserver rateObserver;
        private MessageObserver showRatePopupObserver;
        private MessageObserver levelProgressionObserver;
        private MessageObserver movesAddedObserver;
        private MessageObserver coinsAddedObserver;
        private MessageObserver iapObserver;
        private MessageObserver interstitialObserver;
        private MessageObserver rewardedObserver;

        /// <summary>
        /// Set by the static TrackInterstitial and TrackRewardedVideo, then cleared and handled in
        /// the next Update.
        /// </summary>
        private bool mustTrackInterstitial;
        private bool mustTrackRewarded;

        /// <summary>
        /// Filled by controllers during their Awake and never cleared or checked for duplicates, so
        /// a controller that registers twice receives each event twice.
        /// </summary>
        private List<IAnalyticsController> _analyticsControllers = new List<IAnalyticsController>();

        public static AnalyticsManager Instance { get => _instance; }

        #region Unity

        /// <summary>
        /// A second manager destroys its whole GameObject, including any controllers on it, and
        /// returns without touching _instance.
        /// </summary>
        private void Awake()
        {
            if ((_instance != null) && (_instance != this))
            {
                Destroy(gameObject);

                return;
            }

            _instance = this;
        }

        private void Start()
        {
            StartCoroutine(CheckRetentionTracking());

            // Each observer checks the message ID again, then calls the matching static Track
            // method.
            baseObserver = new MessageObserver((Message message) => { if (message.ID != TrackBaseMessageID) { return; } TrackBase(); });
            MessageManager.main.AddObserver(TrackBaseMessageID, baseObserver);

            homeObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackScreenMessageID) { return; }

                // Used when data is missing or has no "screenName" key. A value that is not a
                // string becomes null through the as cast, not this fallback.
                string screenName = "ScreenName";

                if ((message.data != null) && message.data.ContainsKey("screenName"))
                {
                    screenName = message.data["screenName"] as string;
                }

                TrackScreen(screenName);
            });
            MessageManager.main.AddObserver(TrackScreenMessageID, homeObserver);

            loginObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackLoginMessageID) { return; }

                // Login falls back to "Facebook" when no network is given.
                string sn = "Facebook";

                if ((message.data != null) && message.data.ContainsKey("socialNetwork"))
                {
                    sn = message.data["socialNetwork"] as string;
                }

                TrackLogin(sn);
            });
            MessageManager.main.AddObserver(TrackLoginMessageID, loginObserver);

            shareObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackShareMessageID) { return; }

                string sn = "SocialNetwork";

                if ((message.data != null) && message.data.ContainsKey("socialNetwork"))
                {
                    sn = message.data["socialNetwork"] as string;
                }

                TrackShare(sn);
            });
            MessageManager.main.AddObserver(TrackShareMessageID, shareObserver);

            inviteObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackInviteMessageID) { return; }

                // Unlike login and share, a null or non-string socialNetwork value is also
                // replaced by "SocialNetwork", because the null check comes after the lookup.
                string sn = null;
                int amount = 1;

                if ((message.data != null) && message.data.ContainsKey("socialNetwork"))
                {
                    sn = message.data["socialNetwork"] as string;
                }

                if (sn == null)
                {
                    sn = "SocialNetwork";
                }

                if ((message.data != null) && message.data.ContainsKey("amount"))
                {
                    // Direct unboxing succeeds only for a boxed int; any other type throws
                    // InvalidCastException out of the observer.
                    amount = (int)message.data["amount"];
                }

                TrackInvite(amount, sn);
            });
            MessageManager.main.AddObserver(TrackInviteMessageID, inviteObserver);

            rateObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackRateMessageID) { return; }

                string origin = "Rate";

                if ((message.data != null) && message.data.ContainsKey("origin"))
                {
                    origin = message.data["origin"] as string;
                }

                TrackRate(origin);
            });
            MessageManager.main.AddObserver(TrackRateMessageID, rateObserver);

            showRatePopupObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackShowRatePopupMessageID) { return; }

                string origin = "Rate";

                if ((message.data != null) && message.data.ContainsKey("origin"))
                {
                    origin = message.data["origin"] as string;
                }

                TrackShowRatePopup(origin);
            });
            MessageManager.main.AddObserver(TrackShowRatePopupMessageID, showRatePopupObserver);

            levelProgressionObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackLevelProgressionMessageID) { return; }

                // Messages without data are ignored. With data but no "level" key, level stays 0
                // and is reported only if 0 is in levelsToTrack.
                if (message.data == null) { return; }

                if (levelsToTrack == null) { return; }

                int level = 0;

                if ((message.data != null) && message.data.ContainsKey("level"))
                {
                    try
                    {
                        // Unboxing succeeds only for a boxed int; any other type logs a warning
                        // and leaves level at 0.
                        level = (int)message.data["level"];
                    }
                    catch
                    {
                        Debug.LogWarning("AnalyticsManager.TrackLevelProgression: Incorrect level format");
                    }
                }

                // TrackLevelProgression repeats this membership check.
                if (levelsToTrack.Contains(level))
                {
                    TrackLevelProgression(level);
                }

            });
            MessageManager.main.AddObserver(TrackLevelProgressionMessageID, levelProgressionObserver);

            movesAddedObserver = new MessageObserver((Message message) => { if (message.ID != TrackMovesAddedMessageID) { return; } TrackMovesAdded(); });
            MessageManager.main.AddObserver(TrackMovesAddedMessageID, movesAddedObserver);

            coinsAddedObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackObtainedCoinsMessageID) { return; }

                object oOrigin;

                // A message without a string "origin" is dropped. A missing or non-int "coins"
                // value is logged and reported as 0.
                if (!message.data.TryGetValue("origin", out oOrigin)) { return; }

                object oCoins;
                message.data.TryGetValue("coins", out oCoins);

                string origin = oOrigin as string;

                if (origin == null) { return; }

                int coins = 0;

                try
                {
                    coins = (int)oCoins;
                }
                catch
                {
                    Debug.LogWarning("AnalyticsManager.TrackObtainedCoins: Incorrect obtained coins format");
                }

                TrackObtainedCoins(origin, coins);
            });
            MessageManager.main.AddObserver(TrackObtainedCoinsMessageID, coinsAddedObserver);

            iapObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != TrackIAPMessageID) { return; }

                // IAP messages need data and a string bundleID, and a missing or non-string
                // currency becomes "$$".
                if (message.data == null) { return; }

                object oBundleID;

                if (!message.data.TryGetValue("bundleID", out oBundleID)) { return; }

                object oPrice;
                message.data.TryGetValue("price", out oPrice);

                object oCurrency;
                message.data.TryGetValue("currency", out oCurrency);

                string bundleID = oBundleID as string;

                if (bundleID == null) { return; }

                float price = 0.0f;

                try
                {
                    // Unboxing needs exactly a boxed float. For example, a boxed double 0.99 fails
                    // here, so price stays 0 and a warning is logged.
                    price = (float)oPrice;
                }
                catch
                {
                    Debug.LogWarning("AnalyticsManager.TrackIAP: Incorrect price format");
                }

                string currency = oCurrency as string;

                if (currency == null)
                {
                    currency = "$$";
                }

                TrackIAP(bundleID, price, currency);
            });
            MessageManager.main.AddObserver(TrackIAPMessageID, iapObserver);

            // No payload is read; counting happens in TrackInterstitial_ and TrackRewarded_.
            interstitialObserver = new MessageObserver((Message message) => { if (message.ID != TrackInterstitialMessageID) { return; } TrackInterstitial(); });
            MessageManager.main.AddObserver(TrackInterstitialMessageID, interstitialObserver);

            rewardedObserver = new MessageObserver((Message message) => { if (message.ID != TrackRewardedVideoMessageID) { return; } TrackRewardedVideo(); });
            MessageManager.main.AddObserver(TrackRewardedVideoMessageID, rewardedObserver);
        }

        /// <summary>
        /// Flags are cleared before the call, so each frame handles at most one interstitial and
        /// one rewarded count, however many messages set the flag since the last frame.
        /// </summary>
        private void Update()
        {
            if (mustTrackInterstitial)
            {
                mustTrackInterstitial = false;
                TrackInterstitial_();
            }

            if (mustTrackRewarded)
            {
                mustTrackRewarded = false;
                TrackRewarded_();
            }
        }

        /// <summary>
        /// Removes the same ID and delegate pairs that Start added.
        /// </summary>
        private void OnDestroy()
        {
            MessageManager.main.RemoveObserver(TrackBaseMessageID, baseObserver);
            MessageManager.main.RemoveObserver(TrackScreenMessageID, homeObserver);
            MessageManager.main.RemoveObserver(TrackLoginMessageID, loginObserver);
            MessageManager.main.RemoveObserver(TrackShareMessageID, shareObserver);
            MessageManager.main.RemoveObserver(TrackInviteMessageID, inviteObserver);
            MessageManager.main.RemoveObserver(TrackRateMessageID, rateObserver);
            MessageManager.main.RemoveObserver(TrackShowRatePopupMessageID, showRatePopupObserver);
            MessageManager.main.RemoveObserver(TrackLevelProgressionMessageID, levelProgressionObserver);
            MessageManager.main.RemoveObserver(TrackMovesAddedMessageID, movesAddedObserver);
            MessageManager.main.RemoveObserver(TrackObtainedCoinsMessageID, coinsAddedObserver);
            MessageManager.main.RemoveObserver(TrackIAPMessageID, iapObserver);
            MessageManager.main.RemoveObserver(TrackInterstitialMessageID, interstitialObserver);
            MessageManager.main.RemoveObserver(TrackRewardedVideoMessageID, rewardedObserver);
        }

        #endregion

        /// <summary>
        /// Register analytics controller
        /// </summary>
        public void RegisterAnalyticsController(IAnalyticsController controller)
        {
            // Not checked for duplicates; order of registration is the order controllers are
            // called.
            _analyticsControllers.Add(controller);
        }

        /// <summary>
        /// Track Base
        /// </summary>
        public static void TrackBase()
        {
            // Has no Inspector switch and runs whenever an instance exists.
            if (_instance == null) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackBase();
            }
        }

        /// <summary>
        /// Track Screen
        /// </summary>
        public static void TrackScreen(string screenName)
        {
            if (_instance == null) { return; }

            if (!_instance.homeScreen) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackScreen(screenName);
            }
        }

        /// <summary>
        /// Track Login
        /// </summary>
        public static void TrackLogin(string socialNetwork)
        {
            if (_instance == null) { return; }

            if (!_instance.login) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackLogin(socialNetwork);
            }
        }

        /// <summary>
        /// Track Invite
        /// </summary>
        public static void TrackInvite(int amount, string socialNetwork)
        {
            if (_instance == null) { return; }

            if (!_instance.invite) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackInvite(amount, socialNetwork);
            }
        }

        /// <summary>
        /// Track Share
        /// </summary>
        public static void TrackShare(string socialNetwork)
        {
            if (_instance == null) { return; }

            if (!_instance.share) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackShare(socialNetwork);
            }
        }

        /// <summary>
        /// Track LevelProgression
        /// </summary>
        public static void TrackLevelProgression(int currentLevel)
        {
            if (_instance == null) { return; }

            // An empty list reports nothing. The loop breaks at the first match, so duplicate
            // entries still send only once.
            if (_instance.levelsToTrack.Count <= 0) { return; }

            foreach (int l in _instance.levelsToTrack)
            {
                if (currentLevel == l)
                {
                    foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
                    {
                        analyticsController.TrackLevelProgression(currentLevel);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Track MovesAdded
        /// </summary>
        public static void TrackMovesAdded()
        {
            if (_instance == null) { return; }

            if (!_instance.movesAdded) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackMovesAdded();
            }
        }

        /// <summary>
        /// Track Obtained Coins
        /// </summary>
        public static void TrackObtainedCoins(string origin, int coins)
        {
            if (_instance == null) { return; }

            if (!_instance.coinsAdded) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackObtainedCoins(origin, coins);
            }
        }

        /// <summary>
        /// Track Rate
        /// </summary>
        public static void TrackRate(string origin)
        {
            if (_instance == null) { return; }

            if (!_instance.rate) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackRate(origin);
            }
        }

        /// <summary>
        /// Track Show Rate Popup
        /// </summary>
        public static void TrackShowRatePopup(string origin)
        {
            if (_instance == null) { return; }

            if (!_instance.rate) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackShowRatePopup(origin);
            }
        }

        /// <summary>
        /// Track IAP
        /// </summary>
        public static void TrackIAP(string bundleID, float price, string currency)
        {
            if (_instance == null) { return; }

            if (!_instance.IAP) { return; }

            foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
            {
                analyticsController.TrackIAP(bundleID, price, currency);
            }
        }

        /// <summary>
        /// Track Interstitial
        /// </summary>
        public static void TrackInterstitial()
        {
            if (_instance == null) { return; }

            // With an empty list, the ad is neither reported nor counted, because the stored
            // counter only advances in TrackInterstitial_.
            if (_instance.numberOfInterstitialsToTrack.Count <= 0) { return; }

            _instance.mustTrackInterstitial = true;
        }

        private void TrackInterstitial_()
        {
            // Persistent total that includes this ad, saved after the loop whether or not an entry
            // matched. Example in a release build: stored 4 and list [5, 10] give interAds 5,
            // controllers receive TrackInterstitial(5), and 5 is stored.
            int interAds = PlayerPrefs.GetInt("Analyticas_1U_Interstitials", 0) + 1;

            foreach (int i in _instance.numberOfInterstitialsToTrack)
            {
                // In debug builds the target is i / 10, so an entry below 10 becomes 0 and cannot
                // match a total that starts at 1. Controllers receive the undivided i.
                if (interAds == (Debug.isDebugBuild ? (i / 10) : i))
                {
                    Debug.Log("1U: Interstitial Event " + i);

                    foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
                    {
                        analyticsController.TrackInterstitial(i);
                    }
                    break;
                }
            }

            PlayerPrefs.SetInt("Analyticas_1U_Interstitials", interAds);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Track RewardedVideo
        /// </summary>
        public static void TrackRewardedVideo()
        {
            if (_instance == null) { return; }

            if (_instance.numberOfRewardedToTrack.Count <= 0) { return; }

            _instance.mustTrackRewarded = true;
        }

        private void TrackRewarded_()
        {
            // Follows the same scheme as TrackInterstitial_, with its own PlayerPrefs key and
            // numberOfRewardedToTrack.
            int rewardedAds = PlayerPrefs.GetInt("Analyticas_1U_Rewarded", 0) + 1;

            foreach (int r in _instance.numberOfRewardedToTrack)
            {
                if (rewardedAds == (Debug.isDebugBuild ? (r / 10) : r))
                {
                    Debug.Log("1U: Rewarded Event " + r);

                    foreach (IAnalyticsController analyticsController in _instance._analyticsControllers)
                    {
                        analyticsController.TrackRewardedVideo(r);
                    }
                    break;
                }
            }

            PlayerPrefs.SetInt("Analyticas_1U_Rewarded", rewardedAds);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Track RetentionDay
        /// </summary>
        private void TrackRetentionDay(int day)
        {
            // Other platforms keep "_", giving for example "Retention_Day_7_", while Android gives
            // "Retention_Day_7_android".
            string platformSection = "_";

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    platformSection = "_android";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    platformSection = "_ios";
                    break;
                default:
                    break;
            }

            foreach (IAnalyticsController analyticsController in _analyticsControllers)
            {
                // Calls TrackEvent directly with a count of 1, bypassing the controllers' Track
                // methods and every Inspector switch.
                analyticsController.TrackEvent("Retention_Day_" + day + platformSection, 1, null);
            }
        }

        /// <summary>
        /// Check Retention Tracking
        /// </summary>
        private IEnumerator CheckRetentionTracking()
        {
            // WaitForSeconds uses scaled time, so the delay stretches if Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(10.0f);

            try
            {
                // 0 means no first launch has been recorded; it is set to 1 after the loop.
                int firstStart = PlayerPrefs.GetInt("FirstStartRetention", 0);

                Debug.Log("1U: Retention Event First Start = " + firstStart);

                foreach (int i in dayToTrackRetention)
                {
                    string key = "RetentionDay" + i;
                    string cmpDate = PlayerPrefs.GetString(key, string.Empty);

                    if (firstStart == 0)
                    {
                        // On first launch each day's key stores today plus i days as yyyy-MM-dd,
                        // and cmpDate is not used.
                        string date = DateTime.Now.AddDays(i).ToString("yyyy-MM-dd");
                        PlayerPrefs.SetString(key, date);

                        Debug.Log("1U: Retention Event Set for = " + date);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(cmpDate))
                        {
                            // Ordinal order matches calendar order for yyyy-MM-dd. Once today
                            // reaches the stored date, day i is reported and its key deleted so it
                            // never repeats. The break means at most one retention day is reported
                            // per launch, and a later overdue day waits for another launch.
                            if (string.Compare(DateTime.Now.ToString("yyyy-MM-dd"), cmpDate, System.StringComparison.Ordinal) >= 0)
                            {
                                Debug.Log("1U: Retention Event Day " + i);

                                PlayerPrefs.DeleteKey(key);
                                PlayerPrefs.Save();

                                TrackRetentionDay(i);
                                break;
                            }
                        }
                    }
                }

                if (firstStart == 0)
                {
                    PlayerPrefs.SetInt("FirstStartRetention", 1);
                }

                PlayerPrefs.Save();
            }
            catch (Exception ex)
            {
                // Any exception in the date or PlayerPrefs work is logged and ends the check for
                // this launch.
                Debug.Log(ex.Message);
            }
        }
    }

}
