// Stand-in for the Chartboost SDK (ChartboostSDK): the Chartboost component, on the prefab that
// ChartboostManager instantiates, initializes the SDK when it wakes. Ads are cached once it is
// initialized; a shown ad answers through the SDK's events on the next frame.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public enum CBImpressionError
    {
        NoAdFound
    }

    public enum CBPIDataUseConsent
    {
        NoBehavioral
    }

    public class CBSettings { }

    /// <summary>
    /// A rewarded video gives 5.
    /// </summary>
    public class Chartboost : MonoBehaviour
    {
        static bool initialized;
        static bool autoCacheAds;
        static bool interstitialCached;

        public static event Action<bool> didInitialize;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;

        void Awake()
        {
            // Initialization succeeds at once, with no app id or signature. The real SDK takes
            // those from its CBSettings and reports didInitialize later.
            initialized = true;
            didInitialize?.Invoke(true);
        }

        public static bool isInitialized() => initialized;

        public static void setAutoCacheAds(bool autoCacheAds) => Chartboost.autoCacheAds = autoCacheAds;

        /// <summary>
        /// The consent is ignored in this stub, while the real SDK records it and applies it to how
        /// it uses personal data.
        /// </summary>
        public static void setPIDataUseConsent(CBPIDataUseConsent consent) { }

        public static void cacheInterstitial(CBLocation location) => interstitialCached = initialized;

        public static bool hasInterstitial(CBLocation location) => initialized && (autoCacheAds || interstitialCached);

        public static bool hasRewardedVideo(CBLocation location) => initialized && autoCacheAds;

        public static void showInterstitial(CBLocation location)
        {
            if (!hasInterstitial(location)) return;
            interstitialCached = false;
            Console.WriteLine("Chartboost: showing interstitial at " + location);
            PlayerLoop.Later(() => didCloseInterstitial?.Invoke(location));
        }

        public static void showRewardedVideo(CBLocation location)
        {
            if (!hasRewardedVideo(location))
            {
                didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound);
                return;
            }
            Console.WriteLine("Chartboost: showing rewarded video at " + location);
            PlayerLoop.Later(() =>
            {
                didCompleteRewardedVideo?.Invoke(location, 5);
                didCloseRewardedVideo?.Invoke(location);
            });
        }
    }
}
