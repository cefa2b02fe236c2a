/*
 * Defines the contract for an ad provider: readiness checks, showing interstitial or rewarded ads,
 * and reporting each outcome as an AdResult through a callback.
 */
namespace Dorderel
{
    public enum AdResult
    {
        Finished,
        Skipped,
        Failed,
        NotReady,
        Closed
    }

    public delegate void InterstitialCallback(AdResult result);

    /// <summary>
    /// Type and amount have defaults, so an invoker may pass only the result.
    /// </summary>
    public delegate void RewardedAdCallback(AdResult result, string type = "virtual_currency", double amount = 1);
    public interface IAdManager
    {
        int Order { get; }
        bool isInterstitialReady();
        bool IsRewardedVideoReady();
        void ShowInterstitial(InterstitialCallback resultCallback);
        void ShowRewardedVideo(RewardedAdCallback resultCallback);
        void ShowConsentWindow();
        void ShowMediationTest();
    }
}
