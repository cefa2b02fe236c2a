// The start: plays the Unity player's part and a game's. It builds the scene as an inspector
// would, activates it, then reads a command a line from standard input; each command is followed
// by a tenth of a second of frames, as the player runs while a person types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using ChartboostSDK;
using Dorderel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the components the commands read; roots keeps the objects in creation order, and Activate
/// wakes them in that order.
/// </summary>
public class Scene
{
    readonly List<GameObject> roots = new List<GameObject>();
    public readonly AdvertisementManager ads;
    public readonly AdMobManager adMob;
    public readonly UnityAdsManager unityAds;
    public readonly ChartboostManager chartboost;
    public readonly AnalyticsManager analytics;
    public readonly IAPManager iap;
    public readonly List<IAPAvailable> overlays = new List<IAPAvailable>();
    public readonly XScaleModifayer scaled;

    /// <summary>
    /// Builds every object inactive, with its inspector fields set; Activate wakes them.
    /// </summary>
    public Scene()
    {
        Root("Main Camera").AddComponent<Camera>();

        // All the managers share one object, so activating it wakes them in the order added: Awake
        // then OnEnable for each component in turn, with AdvertisementManager first.
        GameObject managers = Root("Managers");
        ads = managers.AddComponent<AdvertisementManager>();
        // The field is an enum, so Set parses this string by name.
        Set(ads, "mediationType", "Sequential");
        Set(ads, "level", 3);

        adMob = managers.AddComponent<AdMobManager>();
        adMob.order = 0;
        Set(adMob, "androidAppID", "android-app");
        Set(adMob, "androidInterstitialUnitID", "android-interstitial");
        Set(adMob, "androidRewardedAdUnitID", "android-rewarded");
        Set(adMob, "iosAppID", "ios-app");
        Set(adMob, "iosInterstitialUnitID", "ios-interstitial");
        Set(adMob, "iosRewardedAdUnitID", "ios-rewarded");

        unityAds = managers.AddComponent<UnityAdsManager>();
        unityAds.order = 1;
        unityAds.googleGameId = "google-game";
        unityAds.appleGameId = "apple-game";

        // The prefab is not in the scene, so it stays inactive.
        GameObject prefab = new GameObject("Chartboost");
        // Made inactive before AddComponent, so the Chartboost component on the prefab itself
        // never gets Awake; Attach wakes a component only on an active object.
        prefab.SetActive(false);
        prefab.AddComponent<Chartboost>();
        chartboost = managers.AddComponent<ChartboostManager>();
        chartboost.order = -1;
        chartboost.chartboostPrefab = prefab;

        analytics = managers.AddComponent<AnalyticsManager>();
        foreach (string name in new[] { "homeScreen", "login", "share", "invite", "rate", "movesAdded", "coinsAdded", "IAP" })
            Set(analytics, name, true);
        // These lists replace the empty ones Attach put in the List<> fields.
        Set(analytics, "dayToTrackRetention", new List<int> { 1, 3, 7 });
        Set(analytics, "levelsToTrack", new List<int> { 5, 10, 20 });
        Set(analytics, "numberOfInterstitialsToTrack", new List<int> { 10, 20, 50 });
        Set(analytics, "numberOfRewardedToTrack", new List<int> { 10, 20, 50 });
        managers.AddComponent<FacebookAnalyticsController>();
        managers.AddComponent<FirebaseAnalyticsController>();

        iap = Root("Store").AddComponent<IAPManager>();
        List<IAPItem> items = new List<IAPItem>
        {
            new IAPItem { sku = "coins_100", isPurchasable = true },
            new IAPItem { sku = "coins_500", isPurchasable = true },
            new IAPItem { sku = "remove_ads", isPurchasable = false }
        };
        // The store keeps this same list, so the purchasable command changes these IAPItem objects
        // through GetIAP.
        Set(iap, "items", items);
        foreach (IAPItem item in items)
        {
            // Each sku gets its own overlay, with an Image whose enabled flag the state command
            // prints.
            GameObject overlay = Root("Overlay " + item.sku);
            overlay.AddComponent<Image>();
            IAPAvailable available = overlay.AddComponent<IAPAvailable>();
            available.sku = item.sku;
            overlays.Add(available);
        }

        GameObject logo = Root("Logo");
        // getObjectBounds reads this Renderer's bounds, so the logo needs one.
        logo.AddComponent<Renderer>();
        scaled = logo.AddComponent<XScaleModifayer>();
    }

    /// <summary>
    /// Inactive, so components added to the object do not wake until Activate; registered in roots
    /// for that.
    /// </summary>
    GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    /// <summary>
    /// Sets an inspector field, private ones too; a string given for an enum field is its name.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // An unknown name gives null here, so SetValue throws NullReferenceException; a private
        // field declared only on a base class is not found with these flags.
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A string goes to an enum field through Enum.Parse, for example "Sequential"; to any
        // other field it is stored as it is.
        info.SetValue(target, value is string text && info.FieldType.IsEnum ? Enum.Parse(info.FieldType, text) : value);
    }

    /// <summary>
    /// Activates the objects in order, then plays a tenth of a second.
    /// </summary>
    public void Activate()
    {
        // Camera, Managers, Store, the overlays, then Logo, so the IAPManager has woken before any
        // overlay does.
        foreach (GameObject go in roots) go.SetActive(true);
        // 0.1 / 0.02 gives five frames; Start runs for the woken behaviours in the first of them.
        PlayerLoop.Run(0.1f);
    }
}

public static class Program
{
    /// <summary>
    /// Runs before Main or any Execute, so the pause and unpause observers are on
    /// MessageManager.main before anything posts.
    /// </summary>
    static Program()
    {
        MessageManager.main.AddObserver(AdvertisementManager.PauseMusicMessageID, message => Console.WriteLine("Music paused"));
        MessageManager.main.AddObserver(AdvertisementManager.UnpauseMusicMessageID, message => Console.WriteLine("Music unpaused"));
    }

    public static void Main(string[] args)
    {
        // --platform takes the next argument; an unknown name makes Enum.Parse throw, and a
        // missing one goes past the end of args.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--debug") Debug.isDebugBuild = true;
            else if (args[i] == "--platform") Application.platform = Enum.Parse<RuntimePlatform>(args[++i]);
        }

        Scene scene = new Scene();
        scene.Activate();

        string line;
        // The loop ends when ReadLine gives null at the end of input.
        while ((line = Console.ReadLine()) != null)
        {
            // Like the player, an exception is logged and the game goes on.
            try
            {
                // A blank line runs nothing and plays no frames.
                if (line.Trim().Length > 0) Execute(scene, line.Trim());
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        Application.Quit();
    }

    public static void Execute(Scene scene, string line)
    {
        // Split on single spaces, so two spaces in a row give an empty word.
        string[] words = line.Split(' ');
        // Each command plays five frames unless wait sets another span; "wait 1.5" plays 1.5 /
        // 0.02 = 75.
        float seconds = 0.1f;

        switch (words[0])
        {
            case "wait":
                // Invariant culture, so "1.5" parses the same under any locale.
                seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                break;

            case "texture":
                WWWTextureLoader loader = WWWTextureLoader.Create();
                // Subscribed before LoadTexture, so a texture handed back during that call is
                // still printed.
                loader.OnLoad += texture => Console.WriteLine(texture == null ? "Texture: null" : "Texture: " + texture.width + "x" + texture.height);
                loader.LoadTexture(words[1]);
                break;

            case "purchasable":
                // An unknown sku gives null and a NullReferenceException, which Main's catch logs;
                // bool.Parse accepts "true" or "false" in any case.
                IAPManager.Instance.GetIAP(words[1]).isPurchasable = bool.Parse(words[2]);
                break;

            case "resolution":
                Screen.SetResolution(int.Parse(words[1]), int.Parse(words[2]), true);
                break;

            case "state":
                foreach (IAPAvailable overlay in scene.overlays)
                    Console.WriteLine("Overlay " + overlay.sku + ": " + (overlay.GetComponent<Image>().enabled ? "shown" : "hidden"));
                // "0.#" keeps one decimal at most: 540.25 prints as 540.3, and 540 as 540.
                Console.WriteLine("Scaled object: " + PreviewScreenUtil.getObjectBounds(scene.scaled.gameObject).width.ToString("0.#", CultureInfo.InvariantCulture) + " pixels wide");
                break;

            default:
                // Any other first word is a message ID, and the rest of the line is its data, for
                // example "id level=3;name=x".
                Post(words[0], line.Substring(words[0].Length).Trim());
                break;
        }

        PlayerLoop.Run(seconds);
    }

    /// <summary>
    /// Posts a message with its key=value;key=value data: a whole number is boxed as int, a
    /// decimal as float, anything else is a string. The show messages get a callback that prints
    /// the result.
    /// </summary>
    static void Post(string id, string text)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        // RemoveEmptyEntries drops the empty pieces that ";;" or a trailing ";" would leave.
        foreach (string pair in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            // A limit of 2 keeps any later '=' in the value; a pair with no '=' gets the empty
            // string.
            string[] keyValue = pair.Split('=', 2);
            string value = keyValue.Length > 1 ? keyValue[1].Trim() : "";
            // int is tried first, so "3" is an int, "2.5" a float and "abc" a string; "3000000000"
            // overflows int and becomes a float.
            data[keyValue[0].Trim()] = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole) ? whole
                : float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float real) ? real : (object)value;
        }

        // Set after the parsed pairs, so this replaces any callback pair that was typed.
        if (id == AdvertisementManager.ShowInterstitialMessageID)
            data["callback"] = (InterstitialCallback)(result => Console.WriteLine("Interstitial result: " + result));
        else if (id == AdvertisementManager.ShowRewardedMessageID)
            data["callback"] = (RewardedAdCallback)((result, type, amount) => Console.WriteLine("Rewarded result: " + result + " " + amount + " " + type));

        // With no pairs the data is null rather than an empty dictionary.
        MessageManager.main.PostNotification(id, data.Count > 0 ? data : null);
    }
}
