/*
 * Declares tracking calls for screens, logins, social actions, level progress, coins, ratings,
 * purchases and ad views, plus a generic event hook whose parameter dictionary needs the
 * collections import.
 */
using System.Collections.Generic;

namespace Dorderel{
	public delegate void RateCallback (bool rated);
	public interface IAnalyticsController {
		void TrackBase();

		void TrackScreen(string screenName);

		void TrackLogin(string socialNetwork);

		void TrackInvite(int amount, string socialNetwork);

		void TrackShare (string socialNetwork);

		void TrackLevelProgression(int currentLevel);

		void TrackMovesAdded ();

		void TrackObtainedCoins(string origin, int coins);

		void TrackRate(string origin);

		void TrackShowRatePopup(string origin);

		void TrackIAP (string bundleID, float price, string currency);

		void TrackInterstitial (int numAds);

		void TrackRewardedVideo (int numAds);

		/// <summary>
		/// eventParams maps parameter names to arbitrary boxed values.
		/// </summary>
		void TrackEvent (string eventName, int numToSum, Dictionary<string, object> eventParams);
	}
}
