/*
 * Connects the Chartboost SDK to the mediator as one provider working at the default location.
 * Awake registers the component and, when no GameObject named Chartboost is found, instantiates
 * the SDK prefab as a child. Start turns on automatic caching and sets the data-use consent. Show
 * calls store the caller's callback, and SDK delegates subscribed while the component is enabled
 * report the result once and clear it.
 */
using System;
using ChartboostSDK;
using UnityEngine;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    public class ChartboostManager : MonoBehaviour, IAdManager
    {
        public int order = 0;
        public int Order => order;
        
        public GameObject chartboostPrefab;
        public CBSettings settings;
            
        InterstitialCallback interstitialCallback;
        RewardedAdCallback rewardedAdCallback;
        
        private void Awake()
        {
            if (enabled)
            {
                gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
            }
            
            // The SDK object is created only if none is found by name, and it becomes a child of
            // this GameObject.
            GameObject chartboostObject = GameObject.Find("Chartboost");
            if (chartboostObject == null)
            {
                Instantiate(chartboostPrefab, transform);
            }
        }
        
        // Start is called before the first frame update
        void Start()
        {
            Chartboost.setAutoCacheAds(true);
            Chartboost.setPIDataUseConsent(CBPIDataUseConsent.NoBehavioral);
            Debug.Log("Is Initialized: " + Chartboost.isInitialized());
        }
        
        private void OnEnable()
        {
            SetupDelegates();
        }

        /// <summary>
        /// Mirrors SetupDelegates exactly, so a disable followed by an enable leaves each handler
        /// subscribed once.
        /// </summary>
        private void OnDisable()
        {
            Chartboost.didInitialize -= this.didInitialize;
            Chartboost.didCloseInterstitial -= this.didCloseInterstitial;
            Chartboost.didFailToLoadRewardedVideo -= this.didFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= this.didCompleteRewardedVideo;
            Chartboost.didCloseRewardedVideo -= this.didCloseRewardedVideo;
        }

        void SetupDelegates()
        {
            // Added on every enable and removed on every disable.
            Chartboost.didInitialize += this.didInitialize;
            Chartboost.didCloseInterstitial += this.didCloseInterstitial;
            Chartboost.didFailToLoadRewardedVideo += this.didFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo += this.didCompleteRewardedVideo;
            Chartboost.didCloseRewardedVideo += this.didCloseRewardedVideo;
        }

        private void didInitialize(bool isInitialized)
        {
            Debug.Log("Chartboost initialized = " + isInitialized);
        }

        /// <summary>
        /// Any close of an interstitial counts as Finished for the waiting caller.
        /// </summary>
        private void didCloseInterstitial(CBLocation location)
        {
            if (interstitialCallback != null)
            {
                interstitialCallback(AdResult.Finished);
                interstitialCallback = null;
            }
        }

        private void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
        {
            Debug.Log("Chartboost fail to load RW " + error);
            
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Failed, "virtual_currency", 1);
                rewardedAdCallback = null;
            }
        }

        /// <summary>
        /// A completed video reports Finished with the SDK's integer reward. Clearing the callback
        /// means a close event after it reports nothing.
        /// </summary>
        private void didCompleteRewardedVideo(CBLocation location, int reward)
        {
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Finished, "virtual_currency", reward);
                rewardedAdCallback = null;
            }
        }

        private void didCloseRewardedVideo(CBLocation location)
        {
            if (rewardedAdCallback != null)
            {
                // Closed before the video was completed.
                rewardedAdCallback(AdResult.Skipped, "virtual_currency", 1);
                rewardedAdCallback = null;
            }
        }

        /// <summary>
        /// If nothing is cached, this asks the SDK to cache one and returns the second check, so a
        /// call can start caching and still report not ready.
        /// </summary>
        public bool isInterstitialReady()
        {
            try
            {
                if (Chartboost.hasInterstitial(CBLocation.Default))
                {
                    return true;
                }
                else
                {
                    Chartboost.cacheInterstitial(CBLocation.Default);
                    return Chartboost.hasInterstitial(CBLocation.Default);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        public bool IsRewardedVideoReady()
        {
            return Chartboost.hasRewardedVideo(CBLocation.Default);
        }

        public void ShowConsentWindow()
        {
        }

        /// <summary>
        /// Stores the callback before showing so the close delegate can find it. Readiness is not
        /// checked here, since the mediator checks it before calling.
        /// </summary>
        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            interstitialCallback = resultCallback;
            Debug.Log("Chartboost::ShowInterstitial");
            Chartboost.showInterstitial(CBLocation.Default);
        }

        public void ShowMediationTest()
        {
        }

        /// <summary>
        /// Stores the callback before showing, so the completion, close or load-failure delegate
        /// can report to it.
        /// </summary>
        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            rewardedAdCallback = resultCallback;
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
    }
}
