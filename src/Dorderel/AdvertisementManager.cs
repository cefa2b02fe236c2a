/*
 * Mediates between the game and the ad provider components on the same GameObject. Providers
 * register in Awake, either into a list sorted by Order or, when Order is negative, as the single
 * fallback. Show requests arrive as static calls or as messages. Each request tries providers from
 * a rotating start index, wrapping once around the list, then tries the fallback, and moves the
 * index according to the mediation type. Provider results pass through a wrapper that posts
 * notifications and parks the result with the caller's callback, and a coroutine polling every
 * 0.05 seconds hands it over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel
{
    /// <summary>
    /// A second mediator on the same GameObject is blocked here; one on another GameObject is
    /// removed by the singleton check in Awake.
    /// </summary>
    [DisallowMultipleComponent]
    public class AdvertisementManager : MonoBehaviour
    {
        /// <summary>
        /// OnEnable observes these IDs to trigger shows from messages. The pause and unpause IDs
        /// are posted around each shown ad.
        /// </summary>
        public const string ShowInterstitialMessageID = "AdvertisementManager.ShowInterstitial";
        public const string ShowRewardedMessageID = "AdvertisementManager.ShowRewarded";

        public const string PauseMusicMessageID = "AdvertisementManager.PauseMusic";
        public const string UnpauseMusicMessageID = "AdvertisementManager.UnpauseMusic";
        
        public const string RewardedAdDidCompleteWithReward = "AdvertisementManager.RewardedAdDidCompleteWithReward";
        
        public const string GDPR_UserConsent = "AdvertisementManager.UserConsent";
        
        /// <summary>
        /// Chooses where the next show starts its search. FirstServed restarts at the first
        /// provider, Sequential moves one step and wraps, and Random picks any list index.
        /// </summary>
        private enum MediationType
        {
            FirstServed,
            Sequential,
            Random
        }

        /// <summary>
        /// IsInterstitialReady, IsRewardedVideoReady and both show methods return false while this
        /// is null.
        /// </summary>
        private static AdvertisementManager _instance;
        public static AdvertisementManager Instance => _instance;

        [SerializeField]
        private bool enableInterstitial = true;
        public bool EnableInterstitial => enableInterstitial;

        /// <summary>
        /// Initialized at the field rather than in Awake, so providers can register from their own
        /// Awake whichever Awake runs first. Holds only providers with Order 0 or more, sorted
        /// ascending.
        /// </summary>
        private List<IAdManager> _adManagers = new List<IAdManager>();

        [SerializeField]
        private bool usePrimesSelector = true;
        public bool UsePrimesSelector => usePrimesSelector;

        /// <summary>
        /// Threshold for the non-prime paths of WillShowInterstitial: either the persisted play
        /// counter or the passed level must reach it.
        /// </summary>
        [SerializeField]
        [Tooltip(
            "Si se usa el método de números primos, este número indica el número de niveles jugados (se incrementa cada vez que se llama a la función ShowInterstitial). Si no se usa el método de números primos, este número indica el primer nivel a partir del cual se mostrarán anuncios.")]
        private int level;
        public int Level => level;

        [SerializeField]
        private bool enableRewardedVideo = true;
        public bool EnableRewardedVideo => enableRewardedVideo;

        //Mediation strategy
        [Header("Add components that comply with the IAdManager interface.")]
        [Header("Assign an order to each IAdManager, beginning with 0.")]
        [Header("If one IAdManager must be used as fallback, assign Order = -1.")]
        [SerializeField]
        MediationType mediationType;

        /// <summary>
        /// Index where the next search starts; mediationType sets it after each show attempt.
        /// </summary>
        int nextIndexForInterstitial = 0;
        int nextIndexForRewarded = 0;

        //callbacks
        RewardedAdCallback rewardedAdCallback;
        /// <summary>
        /// Caller callbacks waiting for the polling loop. Null means nothing is pending, and a
        /// second result arriving before the next poll overwrites the first.
        /// </summary>
        InterstitialCallback interstitialCallback;
        /// <summary>
        /// The rewarded result and, apart, the interstitial one, each kept until the polling loop
        /// delivers it.
        /// </summary>
        AdResult callbackAdResult;
        AdResult callbackInterstitialResult;
        string callbackRewardType;
        double callbackRewardAmount;

        //fallback
        IAdManager fallbackManager;
        
        //params
        public int videoRewardAmount;

        private bool isDebugBuild;
        
        /// <summary>
        /// Kept so that OnDisable removes the very observer instances OnEnable added.
        /// </summary>
        MessageObserver showInterstitialMessageObserver;
        MessageObserver showRewardedMessageObserver;
        
        /// <summary>
        /// A later mediator destroys its whole GameObject, along with any provider components on
        /// it, and the first one stays as Instance.
        /// </summary>
        void Awake()
        {
            //Singleton
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            isDebugBuild = Debug.isDebugBuild;
        }

        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(InvokeCallbacks());
        }
        
        /// <summary>
        /// Delivers results on Unity's frame loop. Provider wrappers only store the result and the
        /// callback, and each pass calls and clears any pending callback, so a result reaches the
        /// caller up to one poll interval after the provider reports it.
        /// </summary>
        IEnumerator InvokeCallbacks()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.05f);
                
                if (rewardedAdCallback != null)
                {
                    rewardedAdCallback(callbackAdResult, callbackRewardType, callbackRewardAmount);
                    rewardedAdCallback = null;
                }

                if (interstitialCallback != null)
                {
                    interstitialCallback(callbackInterstitialResult);
                    interstitialCallback = null;
                }
            }
        }

        /// <summary>
        /// Lets other code request ads by message. The message data may carry a callback under the
        /// key callback and, for interstitials, an int under the key level.
        /// </summary>
        private void OnEnable()
        {
            showInterstitialMessageObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != ShowInterstitialMessageID) return;

                InterstitialCallback callback = null;
                // A missing level stays 0, which makes WillShowInterstitial use the persisted play
                // counter.
                int level = 0;

                if (message.data != null && message.data.ContainsKey("callback"))
                    callback = message.data["callback"] as InterstitialCallback;
                
                if (message.data != null && message.data.ContainsKey("level"))
                    level = (int) message.data["level"];

                ShowInterstitial(level, callback);
            });

            MessageManager.main.AddObserver(ShowInterstitialMessageID, showInterstitialMessageObserver);
            
            showRewardedMessageObserver = new MessageObserver((Message message) =>
            {
                if (message.ID != ShowRewardedMessageID) return;

                RewardedAdCallback callback = null;
                
                if (message.data != null && message.data.ContainsKey("callback"))
                    callback = message.data["callback"] as RewardedAdCallback;
                
                ShowRewardedVideo(callback);
            });

            MessageManager.main.AddObserver(ShowRewardedMessageID, showRewardedMessageObserver);
        }

        private void OnDisable()
        {
            MessageManager.main.RemoveObserver(ShowInterstitialMessageID, showInterstitialMessageObserver);
            MessageManager.main.RemoveObserver(ShowRewardedMessageID, showRewardedMessageObserver);
        }

        public void RegisterAdManager(IAdManager adManager)
        {
            // Each provider goes after every provider whose Order is not greater, so the list is
            // sorted by Order whatever the Awake order.
            int orderInList = 0;

            // Example: with orders 0, 1, 1, 2 in the list, a new Order 1 stops at index 3 and
            // lands after both existing 1s.
            while (orderInList < _adManagers.Count && _adManagers[orderInList].Order <= adManager.Order)
                orderInList++;

            // A negative Order skips the list. Only one fallback is kept, and a later one replaces
            // the earlier.
            if (adManager.Order < 0)
            {
                fallbackManager = adManager;
            }
            else
            {
                _adManagers.Insert(orderInList, adManager);
            }
        }

        /// <summary>
        /// True if any listed provider or the fallback has an interstitial loaded; the level rules
        /// of WillShowInterstitial play no part here.
        /// </summary>
        public static bool IsInterstitialReady()
        {
            if (_instance == null || !_instance.enableInterstitial)
            {
                return false;
            }

            for (int i = 0; i < _instance._adManagers.Count; i++)
            {
                if (_instance._adManagers[i].isInterstitialReady())
                    return true;
            }

            return IsFallbackManagerInterstitialReady();
        }

        static bool IsFallbackManagerInterstitialReady()
        {
            if (_instance.fallbackManager == null)
                return false;

            return _instance.fallbackManager.isInterstitialReady();
        }

        /// <summary>
        /// Decides from the level alone whether to try a show, before any provider is asked.
        /// </summary>
        private static bool WillShowInterstitial(int currentLevel)
        {
            //check main play ad switch
            if (_instance == null || !_instance.enableInterstitial)
            {
                return false;
            }

            if (currentLevel <= 0)
            {
                // Counts level-less calls across sessions and writes PlayerPrefs on each. With
                // Level 3, the first two calls return false, and the third and every later one
                // return true.
                int levelOnPlayerPrefs = PlayerPrefs.GetInt("DORDEREL_levels", 0) + 1;
                PlayerPrefs.SetInt("DORDEREL_levels", levelOnPlayerPrefs);
                PlayerPrefs.Save();

                return levelOnPlayerPrefs >= _instance.Level;
            }
            else
            {
                // Under the prime selector, levels that IsPrimeNumber reports as prime are
                // skipped: 4, 6, 8 and 9 show an ad, while 5 and 7 do not.
                if (_instance.usePrimesSelector)
                    return !_instance.IsPrimeNumber(currentLevel);

                return currentLevel >= _instance.Level;
            }
        }

        /// <summary>
        /// Returns true when a provider was asked to show. Returns false when the level rules
        /// refuse or no provider is ready; in the second case the callback still receives Failed
        /// through the polling loop.
        /// </summary>
        public static bool ShowInterstitial(int currentLevel = 0, InterstitialCallback callback = null)
        {
            if (!WillShowInterstitial(currentLevel))
                return false;

            // Every provider reports through this wrapper. It posts analytics only for Finished,
            // always posts unpause, and parks the result for InvokeCallbacks instead of calling
            // the caller directly.
            InterstitialCallback adResultCallback = delegate(AdResult result)
            {
                if(result == AdResult.Finished)
                    MessageManager.main.PostNotification("AnalyticsManager.TrackInterstitial");
                
                MessageManager.main.PostNotification(UnpauseMusicMessageID);
                
                _instance.callbackInterstitialResult = result;
                _instance.interstitialCallback = callback;
            };

            bool success = false;

            int providerIndex = _instance.nextIndexForInterstitial;
            
            print("DORDEREL: Interstitial from provider " + providerIndex);

            for (int i = 0; i < _instance._adManagers.Count; i++)
            {
                // Walks each provider once from the start index, wrapping to 0: with three
                // providers and a start of 2, the order is 2, 0, 1.
                if (providerIndex >= _instance._adManagers.Count)
                {
                    providerIndex = 0;
                }

                if (_instance._adManagers[providerIndex].isInterstitialReady())
                {
                    success = true;

                    _instance._adManagers[providerIndex].ShowInterstitial(adResultCallback);
                    
                    MessageManager.main.PostNotification(PauseMusicMessageID);

                    break;
                }

                providerIndex++;
            }

            // The fallback is tried only when no listed provider was ready.
            if (!success && IsFallbackManagerInterstitialReady())
            {
                _instance.fallbackManager.ShowInterstitial(adResultCallback);
                
                MessageManager.main.PostNotification(PauseMusicMessageID);

                success = true;
            }

            // The start index moves even when nothing was shown. Sequential with three providers
            // goes 0, 1, 2, 0; Random uses the int Range overload, whose upper bound is exclusive.
            switch (_instance.mediationType)
            {
                case MediationType.FirstServed:
                    _instance.nextIndexForInterstitial = 0;
                    break;

                case MediationType.Sequential:
                    _instance.nextIndexForInterstitial++;
                    if (_instance.nextIndexForInterstitial >= _instance._adManagers.Count)
                        _instance.nextIndexForInterstitial = 0;
                    break;

                case MediationType.Random:
                    _instance.nextIndexForInterstitial = UnityEngine.Random.Range(0, _instance._adManagers.Count);
                    break;
            }

            if (!success)
            {
                // Music was never paused on this path, but the wrapper still posts unpause.
                adResultCallback(AdResult.Failed);
            }

            return success;
        }
        
        public static bool IsRewardedVideoReady()
        {
            if (_instance == null || !_instance.EnableRewardedVideo)
            {
                return false;
            }

            for (int i = 0; i < _instance._adManagers.Count; i++)
            {
                if (_instance._adManagers[i].IsRewardedVideoReady())
                    return true;
            }

            return IsFallbackManagerRewardedVideoReady();
        }

        static bool IsFallbackManagerRewardedVideoReady()
        {
            if (_instance.fallbackManager == null)
                return false;

            return _instance.fallbackManager.IsRewardedVideoReady();
        }

        /// <summary>
        /// Uses the same provider search as ShowInterstitial, with its own start index and no level
        /// rules.
        /// </summary>
        public static bool ShowRewardedVideo(RewardedAdCallback callback)
        {
            if (_instance == null || !_instance.EnableRewardedVideo)
            {
                return false;
            }

            // Posts the rewarded analytics event only when the video finishes.
            RewardedAdCallback resultCallback = delegate(AdResult result, string type, double amount)
            {
                if(result == AdResult.Finished)
                    MessageManager.main.PostNotification("AnalyticsManager.TrackRewardedVideo");
                
                MessageManager.main.PostNotification(UnpauseMusicMessageID);
                
                // Reward type and amount come from the provider and are stored with the result for
                // InvokeCallbacks.
                _instance.callbackAdResult = result;
                _instance.callbackRewardType = type;
                _instance.callbackRewardAmount = amount;
                _instance.rewardedAdCallback = callback;
            };

            bool success = false;
            
            int providerIndex = _instance.nextIndexForRewarded;
            
            print("DORDEREL: Rewarded Video from provider " + providerIndex);

            for (int i = 0; i < _instance._adManagers.Count; i++)
            {
                if (providerIndex >= _instance._adManagers.Count)
                {
                    providerIndex = 0;
                }

                if (_instance._adManagers[providerIndex].IsRewardedVideoReady())
                {
                    success = true;

                    _instance._adManagers[providerIndex].ShowRewardedVideo(resultCallback);
                    
                    MessageManager.main.PostNotification(PauseMusicMessageID);
                    
                    break;
                }

                providerIndex++;
            }

            if (!success && IsFallbackManagerRewardedVideoReady())
            {
                _instance.fallbackManager.ShowRewardedVideo(resultCallback);
                
                MessageManager.main.PostNotification(PauseMusicMessageID);

                success = true;
            }

            switch (_instance.mediationType)
            {
                case MediationType.FirstServed:
                    _instance.nextIndexForRewarded = 0;
                    break;

                case MediationType.Sequential:
                    _instance.nextIndexForRewarded++;
                    if (_instance.nextIndexForRewarded >= _instance._adManagers.Count)
                        _instance.nextIndexForRewarded = 0;
                    break;

                case MediationType.Random:
                    _instance.nextIndexForRewarded = UnityEngine.Random.Range(0, _instance._adManagers.Count);
                    break;
            }

            // When nothing could be shown, a debug build reports Finished with one unit of
            // virtual_currency and the method returns true; other builds report Failed and return
            // false.
            if (!success)
            {
                resultCallback(
                    _instance.isDebugBuild ? AdResult.Finished : AdResult.Failed,
                    "virtual_currency", 1);
            }

            return success || _instance.isDebugBuild;
        }

        /// <summary>
        /// Forwards to the listed providers only, not to the fallback.
        /// </summary>
        public static void ShowConsentWindow()
        {
            foreach (var adManager in _instance._adManagers)
            {
                adManager.ShowConsentWindow();
            }
        }
        
        /// <summary>
        /// Treats every number up to 3 as prime, so under the prime selector levels 1 to 3 never
        /// show an interstitial.
        /// </summary>
        private bool IsPrimeNumber (int number) {
            if (number <= 3)
            {
                return true; 
            }
         
            // Trial division up to the rounded-up square root. For 25, edge is 5 and 25 % 5 == 0
            // gives false; for 7, edge is 3, and neither 2 nor 3 divides it.
            int edge = Mathf.CeilToInt(Mathf.Sqrt(number));
            for (int i = 2; i <= edge; i++) {
                if (number % i == 0) {
                    return false;
                }
            }
            return true;
            
        }
    }
}
