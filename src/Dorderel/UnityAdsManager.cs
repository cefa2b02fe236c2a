/*
 * Connects Unity Monetization to the mediator as one provider that shows content from two named
 * placements. Awake registers the component, and Start initializes with the platform's game ID,
 * with test mode following the debug-build flag. Rewarded shows report through HandleShowResult
 * and interstitial shows through HandleShowResultInterstitial, both converting the SDK result with
 * one lookup table. Interstitial shows wait in a coroutine until their placement is ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Monetization;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    [HelpURL("https://unityads.unity3d.com/help/monetization/integration-guide-unity")]
    public class UnityAdsManager : MonoBehaviour, IAdManager
    {
        public string appleGameId;
        public string googleGameId;

        public int order = 0;
        public int Order => order;

        [Header("This component uses Services Window integration (See Help)")]
        [Space(20)]
        public string rewardedVideoPlacement = "rewardedVideo";

        public string interstitialVideoPlacement = "video";

        /// <summary>
        /// Set when a rewarded show finds the placement not ready; the next readiness check then
        /// returns false once and clears it.
        /// </summary>
        bool wasNotReady;
        RewardedAdCallback resultCallback;

        private InterstitialCallback interstitialCallback;
        private void Awake()
        {
            if (enabled)
            {
                gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // The iPhone player uses appleGameId and every other platform googleGameId; the second
            // argument turns on test mode in debug builds.
            Monetization.Initialize(Application.platform == RuntimePlatform.IPhonePlayer ? appleGameId : googleGameId, Debug.isDebugBuild);
        }

        public bool IsRewardedVideoReady()
        {
            if (wasNotReady)
            {
                wasNotReady = false;
                return false;
            }

            try
            {
                return Monetization.IsReady(rewardedVideoPlacement);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            this.resultCallback = resultCallback;

            if (Monetization.IsReady(rewardedVideoPlacement))
            {
                ShowAdPlacementContent ad = null;
                ad = Monetization.GetPlacementContent(rewardedVideoPlacement) as ShowAdPlacementContent;

                if (ad != null)
                {
                    ad.Show(HandleShowResult);
                }

            }
            else
            {
                // The caller hears NotReady at once, and wasNotReady makes the next rewarded
                // readiness check report false.
                wasNotReady = true;
                resultCallback(AdResult.NotReady, "virtual_currency", 1);
            }
        }

        void HandleShowResult(ShowResult result)
        {
            if (resultCallback != null)
            {
                // Maps Finished, Skipped and Failed one to one; the callback stays set after
                // reporting.
                resultCallback(_conversionTable[result], "virtual_currency", 1);
            }
        }

        private Dictionary<ShowResult, AdResult> _conversionTable =
            new Dictionary<ShowResult, AdResult>()
            {
                { ShowResult.Finished, AdResult.Finished },
                { ShowResult.Skipped, AdResult.Skipped },
                { ShowResult.Failed, AdResult.Failed }
            };

        public bool isInterstitialReady()
        {
            return Monetization.IsReady(interstitialVideoPlacement);
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            StartCoroutine(ShowAdWhenReady(resultCallback));
        }

        void HandleShowResultInterstitial(ShowResult result)
        {
            if (interstitialCallback != null)
            {
                interstitialCallback(_conversionTable[result]);
            }
        }

        /// <summary>
        /// Polls every 0.25 seconds for as long as the placement is not ready, and takes the
        /// callback only right before showing.
        /// </summary>
        IEnumerator ShowAdWhenReady(InterstitialCallback resultCallback)
        {
            while (!Monetization.IsReady(interstitialVideoPlacement))
            {
                yield return new WaitForSeconds(0.25f);
            }

            interstitialCallback = resultCallback;
            ShowAdPlacementContent ad = null;
            ad = Monetization.GetPlacementContent(interstitialVideoPlacement) as ShowAdPlacementContent;

            if (ad != null)
            {
                ad.Show(HandleShowResultInterstitial);
            }

        }

        public void ShowConsentWindow()
        {
        }
        
        public void ShowMediationTest()
        {
        }
    }
}
