/*
 * Connects the Google Mobile Ads SDK to the mediator as one ad provider. Awake registers the
 * component. Start initializes the SDK with the platform's app ID and begins loading a rewarded
 * video and an interstitial when the mediator enables them. Show calls store the caller's callback
 * in a field, and the SDK event handlers later report Finished, Skipped or Failed to it once and
 * then clear it. A closed ad triggers an immediate reload. A failed load schedules a retry through
 * a coroutine whose delay starts at 5 seconds and doubles after each retry until a successful load
 * resets it.
 */
using System;
using System.Collections;
using GoogleMobileAds.Api;
using UnityEngine;

namespace Dorderel
{
    /// <summary>
    /// Registration in Awake reads the AdvertisementManager from this same GameObject, which this
    /// attribute guarantees is present.
    /// </summary>
    [RequireComponent(typeof(AdvertisementManager))]
    public class AdMobManager : MonoBehaviour, IAdManager
    {
        /// <summary>
        /// Position in the mediator's rotation. It is read once, when Awake registers the
        /// component, so changing it later does not re-sort the list. A negative value makes this
        /// the mediator's fallback provider.
        /// </summary>
        public int order = 0;
        
        [Header("Publisher Settings")]
        [Header("Android")]
        [SerializeField]
        private string androidAppID;
        
        [SerializeField]
        private string androidInterstitialUnitID;
        
        [SerializeField]
        private string androidRewardedAdUnitID;

        [Header("iOS")]
        [SerializeField]
        private string iosAppID;
        
        [SerializeField]
        private string iosInterstitialUnitID;
        
        [SerializeField]
        private string iosRewardedAdUnitID;

        public int Order => order;

        private InterstitialAd interstitial;

        private RewardBasedVideoAd rewardBasedVideo;

        /// <summary>
        /// Each ad type holds at most one pending caller. Every handler that reports a result
        /// clears the field, so a caller hears one result, and a new show call overwrites whatever
        /// was still pending.
        /// </summary>
        private InterstitialCallback interstitialCallback;
        private RewardedAdCallback rewardedAdCallback;

        /// <summary>
        /// Retry delays for failed loads, reset to 5 on a successful load and doubled after each
        /// delayed retry.
        /// </summary>
        private float interstitialDelaySeconds = 5f;
        private float rewardedDelaySeconds = 5f;

        private bool isDebugBuild;

        private bool isIOS => Application.platform == RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// Awake runs even when the component is disabled, so the enabled check keeps a disabled
        /// component out of the mediator's list.
        /// </summary>
        private void Awake()
        {
            if (enabled)
            {
                gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
            }
        }

        /// <summary>
        /// Until Start creates the interstitial (or when interstitials are disabled), the field is
        /// null and the IsLoaded call throws; the exception is logged and the ad counts as not
        /// ready.
        /// </summary>
        public bool isInterstitialReady()
        {
            try
            {
                return interstitial.IsLoaded();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// rewardBasedVideo stays null before Start and when rewarded video is disabled, and then
        /// this reports "not ready".
        /// </summary>
        public bool IsRewardedVideoReady()
        {
            return rewardBasedVideo != null && rewardBasedVideo.IsLoaded();
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            interstitialCallback = resultCallback;
            // The callback is stored even when nothing is shown, and a later load failure or close
            // event is then what reports to it.
            if (interstitial != null && interstitial.IsLoaded())
            {
                interstitial.Show();
            }
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            // Only a ready video takes the callback into the field. Otherwise the caller gets
            // Failed at once, with the same fixed reward type and amount that every failure report
            // uses.
            if (IsRewardedVideoReady())
            {
                rewardedAdCallback = resultCallback;
                rewardBasedVideo.Show();
            }
            else
            {
                MonoBehaviour.print("Reward based video ad is not ready yet");
                resultCallback(AdResult.Failed, "virtual_currency", 1);
            }
        }

        public void ShowConsentWindow()
        {
        }

        public void ShowMediationTest()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
            // Must come before the request calls below, which read this flag to choose between the
            // fixed debug ad unit IDs and the configured ones.
            isDebugBuild = Debug.isDebugBuild;
            print("DebugBuild = " + isDebugBuild);
            
            // Only the iPhone player uses the iOS ID; every other platform, the editor included,
            // uses the Android ID.
            string appID = isIOS ? iosAppID : androidAppID;
            
            // Initialize the Google Mobile Ads SDK.
            MobileAds.SetiOSAppPauseOnBackground(true);
            MobileAds.Initialize(appID);
            
            // Rewarded Videos
            if (AdvertisementManager.Instance.EnableRewardedVideo)
            {
                // Get singleton reward based video ad reference.
                this.rewardBasedVideo = RewardBasedVideoAd.Instance;
                // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
                this.rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
                this.rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
                this.rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
                this.rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
                this.rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
                this.rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
                this.rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;
            
                // Requested only after the handlers above are attached, so the load result reaches
                // them.
                RequestRewardBasedVideo();
            }
            
            // Instance is set in the mediator's Awake, which Unity runs before this Start for
            // objects loaded together. With interstitials disabled, interstitial stays null and
            // readiness checks report false.
            if (AdvertisementManager.Instance.EnableInterstitial)
            {
                RequestInterstitial();
            }
        }

        // Returns an ad request with custom ad targeting.
        private AdRequest CreateAdRequest()
        {
            // Every interstitial and rewarded request is built here with the same keyword, a false
            // child-directed flag and the same extra.
            return new AdRequest.Builder()
                .AddKeyword("game")
                .TagForChildDirectedTreatment(false)
                .AddExtra("color_bg", "9B30FF")
                .Build();
        }

        //Interstitials
        private void RequestInterstitial()
        {
            // Debug builds use the fixed ad unit ID below on every platform. Other builds pick the
            // iOS ID on the iPhone player and the Android one elsewhere.
            string adUnitId =
                isDebugBuild
                    ? "ca-app-pub-3940256099942544/1033173712"
                    : isIOS ? this.iosInterstitialUnitID : this.androidInterstitialUnitID;

            // Clean up interstitial before using it
            if (interstitial != null)
            {
                interstitial.Destroy();
            }

            // The handlers below go onto this new object, since a replacement does not carry over
            // the old object's subscriptions.
            interstitial = new InterstitialAd(adUnitId);

            // Called when an ad request has successfully loaded.
            interstitial.OnAdLoaded += HandleOnAdLoaded;
            // Called when an ad request failed to load.
            interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            // Called when an ad is shown.
            interstitial.OnAdOpening += HandleOnAdOpened;
            // Called when the ad is closed.
            interstitial.OnAdClosed += HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
            
            // Load the interstitial with the request.
            interstitial.LoadAd(CreateAdRequest());
        }

        /// <summary>
        /// Retry after a failed interstitial load. With no successful load in between, the waits
        /// are 5, 10, 20, 40 seconds and so on, because the delay doubles after each request and
        /// HandleOnAdLoaded resets it to 5.
        /// </summary>
        IEnumerator RequestInterstitialDelayed()
        {
            yield return new WaitForSeconds(interstitialDelaySeconds);
            RequestInterstitial();
            
            interstitialDelaySeconds *= 2;
        }

        // RewardedVideo
        private void RequestRewardBasedVideo()
        {
            // Loads into the shared rewarded video singleton. No new object is made, so the
            // handlers attached in Start stay in place.
            string adUnitId =
                isDebugBuild
                    ? "ca-app-pub-3940256099942544/5224354917"
                    : isIOS ? this.iosRewardedAdUnitID : this.androidRewardedAdUnitID;

            this.rewardBasedVideo.LoadAd(CreateAdRequest(), adUnitId);
        }

        IEnumerator RequestRewardedDelayed()
        {
            yield return new WaitForSeconds(rewardedDelaySeconds);
            RequestRewardBasedVideo();
            
            rewardedDelaySeconds *= 2;
        }

        #region Interstitial callback handlers

        public void HandleOnAdLoaded(object sender, EventArgs args)
        {
            interstitialDelaySeconds = 5f;
        }

        /// <summary>
        /// Runs for every failed interstitial load, retries included. Each run schedules another
        /// delayed retry, so retries go on with growing delays until a load succeeds.
        /// </summary>
        public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            MonoBehaviour.print(
                "HandleFailedToReceiveAd event received with message: "
                + args.Message);
            
            print("Retrying after some time...");
            
            if (interstitialCallback != null)
            {
                // A pending show request learns of the failure here, once.
                interstitialCallback(AdResult.Failed);
                interstitialCallback = null;
            }
            
            StartCoroutine(RequestInterstitialDelayed());
        }

        public void HandleOnAdOpened(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleAdOpened event received");
        }

        /// <summary>
        /// Reports Finished to a waiting caller, then requests the next interstitial at once, with
        /// no delay.
        /// </summary>
        public void HandleOnAdClosed(object sender, EventArgs args)
        {
            if (interstitialCallback != null)
            {
                print("TrackInterstitial: Calling Interstitial Callback");
                interstitialCallback(AdResult.Finished);
                interstitialCallback = null;
            }
            
            MonoBehaviour.print("HandleAdClosed event received");
            
            // Request new ad
            RequestInterstitial();
        }

        public void HandleOnAdLeavingApplication(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleAdLeavingApplication event received");
        }

        #endregion

        #region RewardedVideo callback handlers

        public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
            rewardedDelaySeconds = 5f;
        }

        public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            MonoBehaviour.print(
                "HandleRewardBasedVideoFailedToLoad event received with message: "
                + args.Message);
            
            print("Retrying...");
            
            // A caller waiting on a shown video hears Failed here, and the delayed rewarded retry
            // is then scheduled.
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Failed, "virtual_currency", 1);
                rewardedAdCallback = null;
            }
            
            StartCoroutine(RequestRewardedDelayed());
        }

        public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
        }

        public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
        }

        /// <summary>
        /// Whichever of the reward and close events arrives first consumes the callback. If the
        /// reward came first, the field is already null and nothing is reported here; otherwise the
        /// caller gets Skipped. The next video is requested right away.
        /// </summary>
        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            if (rewardedAdCallback != null)
            {
                // Closed before the reward was earned.
                rewardedAdCallback(AdResult.Skipped, "virtual_currency", 1);
                rewardedAdCallback = null;
            }
            
            // Request new ad
            RequestRewardBasedVideo();
            
            MonoBehaviour.print("HandleRewardBasedVideoClosed event received");
        }

        /// <summary>
        /// Passes the SDK's own reward type and amount rather than the fixed failure values, and
        /// clears the callback so a later close event reports nothing.
        /// </summary>
        public void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            string type = args.Type;
            double amount = args.Amount;
            MonoBehaviour.print(
                "HandleRewardBasedVideoRewarded event received for "
                + amount.ToString() + " " + type);

            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Finished, type, amount);
                rewardedAdCallback = null;
            }
        }

        public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
        }

        #endregion
    }
}
