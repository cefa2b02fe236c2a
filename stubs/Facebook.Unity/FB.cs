// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init initializes at once, and every
// app event and purchase it receives is printed with its value and parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Console.WriteLine("Facebook: app activated");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = parameters == null ? "" : " " + string.Join(", ", parameters.Select(pair => pair.Key + "=" + pair.Value));
            Console.WriteLine("Facebook: event " + logEvent + " value " + valueToSum + text);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Console.WriteLine("Facebook: purchase " + logPurchase + " " + currency);
        }
    }
}
