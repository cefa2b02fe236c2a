// Stand-in for the Unity Ads SDK (UnityEngine.Monetization): a placement is ready once the SDK is
// initialized with a non-empty game id, and a shown ad answers Finished on the next frame.
using System;

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public static class Monetization
    {
        static string gameId;

        public static void Initialize(string gameId, bool testMode)
        {
            Monetization.gameId = gameId;
            Console.WriteLine("Unity Ads: initialized with game id " + gameId + (testMode ? " (test mode)" : ""));
        }

        public static bool IsReady(string placementId) => !string.IsNullOrEmpty(gameId);

        public static PlacementContent GetPlacementContent(string placementId) => new ShowAdPlacementContent(placementId);
    }

    public class PlacementContent
    {
        public string placementId { get; }

        public PlacementContent(string placementId)
        {
            this.placementId = placementId;
        }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        public ShowAdPlacementContent(string placementId) : base(placementId) { }

        public void Show(ShowAdFinishCallback callback)
        {
            Console.WriteLine("Unity Ads: showing placement " + placementId);
            PlayerLoop.Later(() => callback(ShowResult.Finished));
        }
    }
}
