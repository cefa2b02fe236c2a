// Stand-in for the Google Mobile Ads (AdMob) SDK: LoadAd loads on the next frame, or fails with no
// fill when the ad unit id is empty; Show opens the ad and closes it on the next frame, leaving it
// unloaded.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>
        /// The body is empty; the real SDK sets whether the app pauses on iOS while a full-screen
        /// ad shows.
        /// </summary>
        public static void SetiOSAppPauseOnBackground(bool pause) { }

        public static void Initialize(string appId)
        {
            Console.WriteLine("AdMob: initialized with app id " + appId);
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// These builder methods ignore their arguments, so a built request carries no
            /// keywords, child-directed tag or extras, unlike the real builder.
            /// </summary>
            public Builder AddKeyword(string keyword) => this;
            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>
    /// What the two kinds of ad share: the ad unit, its loaded state and its events.
    /// </summary>
    public abstract class Ad
    {
        protected string adUnitId;
        protected bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public bool IsLoaded() => loaded;

        protected void Load()
        {
            PlayerLoop.Later(() =>
            {
                loaded = !string.IsNullOrEmpty(adUnitId);
                if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
                else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            });
        }

        protected bool Open(string kind)
        {
            if (!loaded) return false;
            loaded = false;
            Console.WriteLine("AdMob: showing " + kind + " " + adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected void Close() => OnAdClosed?.Invoke(this, EventArgs.Empty);
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request) => Load();

        public void Show()
        {
            if (Open("interstitial")) PlayerLoop.Later(Close);
        }

        /// <summary>
        /// Only the loaded flag is cleared here; the real SDK releases the native ad.
        /// </summary>
        public void Destroy() => loaded = false;
    }

    /// <summary>
    /// The rewarded ad gives 10 coins.
    /// </summary>
    public class RewardBasedVideoAd : Ad
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            Load();
        }

        public void Show()
        {
            if (!Open("rewarded video")) return;
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            PlayerLoop.Later(() =>
            {
                OnAdRewarded?.Invoke(this, new Reward { Type = "coins", Amount = 10 });
                Close();
            });
        }
    }
}
