/*
 * Runs the ads from the command line: it builds the SandBoxAds prefab, sets the bundle identifier,
 * optionally switches to an online ads server, starts the ads through InitAds and then plays each
 * remaining argument as a scene load, a show request or a press of one of the banner's buttons.
 * After every argument it prints whether the banner is up, which ad it carries with its image
 * size, and the progress string kept in PlayerPrefs. The tests call BuildPrefab too, so both start
 * from the same wiring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's and the game's part: builds the SandBoxAds prefab, starts the ads and performs
/// each argument as the game or the player would.
/// </summary>
public static class Program
{
    /// <summary>
    /// Build the prefab as the editor would hold it and register it as the resource "SandBoxAds".
    /// </summary>
    public static SandboxAdsManager BuildPrefab()
    {
        GameObject root = new GameObject("SandBoxAds");
        // The three helpers sit on the same GameObject as the manager and are reached only through
        // the manager's fields.
        SandboxAdsManager manager = root.AddComponent<SandboxAdsManager>();
        manager.adsSettingManager = root.AddComponent<SandboxAdsRemoteSettingsManager>();
        manager.progressManager = root.AddComponent<SandboxAdsProgressManager>();
        manager.adsBannerManager = root.AddComponent<SandboxAdsBanner>();

        // Unity's serializer fills these with empty objects.
        manager.adsSettingManager.adsSetting = new List<SandboxAdsSetting>();
        manager.adsSettingManager.currentAppSetting = new SandboxAdsSetting();
        manager.progressManager.progressData = new SandboxAdsProgressManager.ProgressData();

        SandboxAdsBanner banner = manager.adsBannerManager;
        banner.bannerContainer = new GameObject("BannerContainer").transform;
        banner.bannerImage = new GameObject("BannerImage").AddComponent<Image>();
        banner.bannerButton = new GameObject("BannerButton").AddComponent<Button>();
        banner.exitButton = new GameObject("ExitButton").AddComponent<Button>();

        // Resources.Load for a type other than TextAsset or Sprite returns what was registered
        // here; registering again under the same name replaces the earlier prefab.
        Resources.Register("SandBoxAds", manager);
        return manager;
    }

    public static void Main(string[] args)
    {
        SandboxAdsManager prefab = BuildPrefab();
        // Set before InitAds, because the tests expect startup to find the game's own entry and
        // the attribution app id from this value.
        Application.bundleIdentifier = "com.example.sandboxgame";

        int first = 0;
        if (args.Length > 0 && Uri.IsWellFormedUriString(args[0], UriKind.Absolute))
        {
            prefab.adsSettingManager.isOffline = false;
            prefab.adsUrl = args[0];
            first = 1;
        }

        SandboxAdsManager.InitAds();
        Console.WriteLine("State: " + SandboxAdsManager.instance.state);

        SandboxAdsBanner banner = SandboxAdsManager.instance.adsBannerManager;
        foreach (string arg in args[first..])
        {
            Console.WriteLine("> " + arg);
            // Read before the action, because a click or exit hides the banner and the guard must
            // see whether it was up when pressed.
            bool bannerShows = banner.bannerContainer.gameObject.activeSelf;
            if (arg == "scene")
                SandboxAdsManager.MainSceneLoaded();
            else if (arg == "show")
                SandboxAdsManager.ShowAds();
            // A hidden banner's buttons can't be pressed.
            else if (arg == "click" && bannerShows)
                banner.bannerButton.onClick.Invoke();
            else if (arg == "exit" && bannerShows)
                banner.exitButton.onClick.Invoke();
            else
                Console.WriteLine("Nothing to do for " + arg);

            if (banner.bannerContainer.gameObject.activeSelf)
            {
                SandboxAdsSetting ad = SandboxAdsManager.instance.adsSettingManager.GetSetting();
                Rect image = banner.bannerImage.sprite.rect;
                Console.WriteLine("Banner shows: " + ad.id + ", " + ad.url + ", image " + image.width + "x" + image.height);
            }
            else
                Console.WriteLine("No banner");
            // GetString gives an empty string when nothing has been saved yet.
            Console.WriteLine("Progress: " + PlayerPrefs.GetString("SandBoxAds_Data"));
        }
    }
}
