/*
 * Drives the ads the way a game would and checks the outcome through the manager's state, the
 * banner container's visibility, the saved progress and the requests an in-process HTTP server
 * records. Each test starts over through Start, which clears the static manager instance and, for
 * a new player, PlayerPrefs, then builds the prefab as the example does and calls InitAds.
 * ShowAdsAfterMainScenes is the common probe: it reports scene loads, asks for the ads and returns
 * whether the banner went up. The online tests point the ads URL at an AdsServer whose file table
 * can be filled before or between starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The ads share static state: the manager instance, PlayerPrefs and the engine's settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The ads as a game uses them, set up as the example sets them up.
/// </summary>
public class SandboxAdsTests
{
    private const string OwnBundleId = "com.example.sandboxgame";

    /// <summary>
    /// A 3x2 PNG, for a banner that only the test server holds.
    /// </summary>
    private static readonly byte[] ServerBanner = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAC0lEQVR42mNgwAQAABQAAe5aaQkAAAAASUVORK5CYII=");

    /// <summary>
    /// An ad list of one ad whose banner is remote.png.
    /// </summary>
    private static readonly byte[] ServerSettings = Encoding.UTF8.GetBytes("{\"settings\":[{\"id\":\"remote\",\"banner_name\":\"remote.png\"}]}");

    private static SandboxAdsManager Start(string adsUrl = null, bool newPlayer = true, string bundleId = OwnBundleId)
    {
        // Without this reset InitAds would keep the earlier test's manager, as the second InitAds
        // call in the offline test shows.
        SandboxAdsManager.instance = null;
        // With newPlayer false the saved progress survives, which is how a restart is simulated.
        if (newPlayer)
            PlayerPrefs.DeleteAll();

        SandboxAdsManager prefab = Program.BuildPrefab();
        if (adsUrl != null)
        {
            prefab.adsSettingManager.isOffline = false;
            prefab.adsUrl = adsUrl;
        }
        Application.bundleIdentifier = bundleId;
        SandboxAdsManager.InitAds();
        return SandboxAdsManager.instance;
    }

    private static bool ShowAdsAfterMainScenes(int scenes)
    {
        for (int i = 0; i < scenes; i++)
            SandboxAdsManager.MainSceneLoaded();
        SandboxAdsManager.ShowAds();
        // The banner container's active flag is the only sign the test reads of whether an ad is
        // on screen.
        return SandboxAdsManager.instance.adsBannerManager.bannerContainer.gameObject.activeSelf;
    }

    [Fact]
    public void OfflineStartLoadsAdListAndBannerFromResources()
    {
        SandboxAdsManager manager = Start();

        // Offline, the game's own entry is kept apart from the list of ads to offer, and the
        // banner comes from the Resources folder at 640x100.
        Assert.Equal(SandboxAdsManager.State.AdsReady, manager.state);
        Assert.Equal("sandbox_game", manager.adsSettingManager.currentAppSetting.id);
        Assert.DoesNotContain(manager.adsSettingManager.adsSetting, s => s.id == "sandbox_game");
        Assert.Equal("puzzle", manager.adsSettingManager.GetSetting().id);
        Assert.Equal(new Rect(0, 0, 640, 100), manager.bannerAds.rect);
        Assert.Equal("example-appsflyer-key", AppsFlyer.appsFlyerKey);
        Assert.Equal(OwnBundleId, AppsFlyer.appID);

        SandboxAdsManager.InitAds();
        Assert.Same(manager, SandboxAdsManager.instance);
    }

    [Fact]
    public void OnIPhoneTheOwnEntryIsFoundByIosId()
    {
        // Platform is static engine state, so it is put back to Android before asserting, where
        // later tests expect it.
        Application.platform = RuntimePlatform.IPhonePlayer;
        SandboxAdsManager manager = Start(bundleId: OwnBundleId + ".ios");
        Application.platform = RuntimePlatform.Android;

        Assert.Equal("sandbox_game", manager.adsSettingManager.currentAppSetting.id);
    }

    [Fact]
    public void OnlineStartLoadsAdListAndBannerFromServer()
    {
        using AdsServer server = new AdsServer();
        server.files["settings.json"] = ServerSettings;
        server.files["remote.png"] = ServerBanner;

        SandboxAdsManager manager = Start(server.url);

        Assert.Equal(SandboxAdsManager.State.AdsReady, manager.state);
        Assert.Equal("remote", manager.adsSettingManager.GetSetting().id);
        Assert.Equal(new Rect(0, 0, 3, 2), manager.bannerAds.rect);
    }

    [Fact]
    public void OnlineStartWithoutSettingsOrBannerStaysLoadingAndShowsNothing()
    {
        using AdsServer server = new AdsServer();

        SandboxAdsManager manager = Start(server.url);

        // With no settings.json the start never leaves SettingsLoading; with settings but no
        // banner file it stops at BannerLoading, and in neither state does a banner show.
        Assert.Equal(SandboxAdsManager.State.SettingsLoading, manager.state);
        Assert.False(ShowAdsAfterMainScenes(3));

        // The banner's request gets the server's 404 page.
        server.files["settings.json"] = ServerSettings;
        manager = Start(server.url);

        Assert.Equal(SandboxAdsManager.State.BannerLoading, manager.state);
        Assert.False(ShowAdsAfterMainScenes(3));
    }

    [Fact]
    public void MainScenesAreCountedAcrossRestarts()
    {
        Start();
        SandboxAdsManager.MainSceneLoaded();
        SandboxAdsManager.MainSceneLoaded();
        // Progress is read from PlayerPrefs, not the manager, so these counts are what a restart
        // will see.
        Assert.Equal(2, SandboxAdsProgressManager.ProgressData.Load().mainSceneLoadedAmount);

        Start(newPlayer: false);
        SandboxAdsManager.MainSceneLoaded();

        SandboxAdsProgressManager.ProgressData saved = SandboxAdsProgressManager.ProgressData.Load();
        Assert.Equal(3, saved.mainSceneLoadedAmount);
        // Two starts give two logins, while the scene count carries over from 2 to 3.
        Assert.Equal(2, saved.loginAmount);
    }

    [Fact]
    public void BannerShowsFromTheThirdMainSceneAndSendsItsImpression()
    {
        using AdsServer server = new AdsServer();
        SandboxAdsManager manager = Start();
        // Pointing the impression at the test server lets the test see whether the request was
        // made.
        manager.adsSettingManager.GetSetting().impression_url = server.url + "impression";

        Assert.False(ShowAdsAfterMainScenes(2));
        Assert.Empty(server.requested);
        // Scene counts add up across calls: 2 and then 1 more reach the third main scene.
        Assert.True(ShowAdsAfterMainScenes(1));
        Assert.Same(manager.bannerAds, manager.adsBannerManager.bannerImage.sprite);
        Assert.Equal(new[] { "impression" }, server.requested);
    }

    [Fact]
    public void BannerShowsAfterTheGameplaySeconds()
    {
        SandboxAdsManager manager = Start();
        Assert.False(ShowAdsAfterMainScenes(0));

        // With no scenes loaded, only the gameplay-time condition can be what lets the banner
        // show.
        manager.progressManager.afterSecondsOfGameplay = 0;
        Assert.True(ShowAdsAfterMainScenes(0));
    }

    [Fact]
    public void ClickOpensTheUrlAndTheAdIsNeverOfferedAgain()
    {
        SandboxAdsManager manager = Start();
        ShowAdsAfterMainScenes(3);

        // Application.OpenURL only writes to the console, so output is captured for the press and
        // restored before asserting.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        manager.adsBannerManager.bannerButton.onClick.Invoke();
        Console.SetOut(console);

        Assert.Contains("OpenURL: market://details?id=com.example.puzzle", output.ToString());
        Assert.False(manager.adsBannerManager.bannerContainer.gameObject.activeSelf);
        Assert.False(ShowAdsAfterMainScenes(3));
    }

    [Fact]
    public void ExitHidesTheAdUntilAnotherDay()
    {
        SandboxAdsManager manager = Start();
        ShowAdsAfterMainScenes(3);

        manager.adsBannerManager.exitButton.onClick.Invoke();

        Assert.False(manager.adsBannerManager.bannerContainer.gameObject.activeSelf);
        Assert.False(ShowAdsAfterMainScenes(3));
        manager.progressManager.isTest = true;
        // Gives a day of 1 to 28 that is never today: day 5 gives 6, day 28 gives 1, day 31 gives
        // 4.
        manager.progressManager.currentFakeDay = DateTime.Now.Day % 28 + 1;
        Assert.True(ShowAdsAfterMainScenes(0));
    }

    /// <summary>
    /// Serves files on 127.0.0.1 and records the paths asked for; anything else is 404.
    /// </summary>
    private sealed class AdsServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        public readonly List<string> requested = new List<string>();
        public readonly string url;

        public AdsServer()
        {
            // Port 0 lets the system pick a free port, which is then handed to HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener, GetContext throws and the serving loop
                    // ends.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                // Every path is recorded, including those answered with 404.
                requested.Add(path);
                if (files.TryGetValue(path, out byte[] body))
                    context.Response.OutputStream.Write(body);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
