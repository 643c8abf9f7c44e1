using System.Collections;
using UnityEngine;

/// <summary>
/// Main part of SandBoxAds
/// </summary>
public class SandboxAdsManager : MonoBehaviour
{
    public static SandboxAdsManager instance;

    public State state = State.AdsNotReady;

    public Sprite bannerAds;
    public string adsUrl = "https://ads-cdn.example/sandbox-ads/";
    public string applicationId = string.Empty;

    /// <summary>
    /// Settings of ads
    /// </summary>
    public SandboxAdsRemoteSettingsManager adsSettingManager;

    /// <summary>
    /// Banner controller
    /// </summary>
    public SandboxAdsBanner adsBannerManager;

    /// <summary>
    /// Progress manager
    /// </summary>
    public SandboxAdsProgressManager progressManager;

    /// <summary>
    /// Initialization of SandBoxAds
    /// </summary>
    public static void InitAds()
    {
        // Only one manager is kept, so later calls do nothing even if the first load failed.
        if (instance != null)
            return;

        SandboxAdsManager adsManager = Resources.Load<SandboxAdsManager>("SandBoxAds");
        // Awake runs inside Instantiate, so instance is already set when LoadSettings starts. The
        // copy has no parent because DontDestroyOnLoad requires a root object.
        adsManager = Instantiate(adsManager, null);
        // Null makes the progress manager read saved progress from PlayerPrefs on first use.
        adsManager.progressManager.progressData = null;

        adsManager.state = State.AdsNotReady;
        adsManager.LoadSettings();
    }

    /// <summary>
    /// Send event call when main scene loaded.
    /// </summary>
    public static void MainSceneLoaded()
    {
        if (instance != null)
            instance.progressManager.MainSceneLoaded();
    }

    /// <summary>
    /// Show ads if ads ready to do it.
    /// </summary>
    /// <param name="delay"> Delay before ads will be show.</param>
    public static void ShowAds(float delay = 0)
    {
        if (instance == null)
            return;

        instance.ShowAdsDelay(delay);
    }

    public void ShowAdsDelay(float delay)
    {
        StartCoroutine(ShowAdsDelayProcess(delay));
    }

    private IEnumerator ShowAdsDelayProcess(float delay)
    {
        yield return new WaitForSeconds(delay);

        // This stays false until the banner image has loaded, so earlier calls show nothing and
        // are not retried.
        if (instance == null || !instance.AdsIsReady())
            yield break;

        //Searching and showing banner

        SandboxAdsSetting ads = progressManager.GetAdWhichCanShow(instance.adsSettingManager.GetSetting());
        if (ads == null)
            yield break;

        SandboxAdsBanner.BannerData bannerData = new SandboxAdsBanner.BannerData(ads, instance.bannerAds);
        instance.adsBannerManager.ShowBanner(bannerData);

        yield return null;
    }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(this);
        
        applicationId = Application.bundleIdentifier;
    }

    /// <summary>
    /// Load ads settings and ads image
    /// </summary>
    public void LoadSettings()
    {
        state = State.SettingsLoading;
        // loadImage runs only as the callback after the settings are parsed. If the settings
        // request fails, the state stays SettingsLoading.
        adsSettingManager.LoadSettings(loadImage);
    }

    /// <summary>
    /// Load image of ads and running ads tracker
    /// </summary>
    private void loadImage()
    {
        //Load trackers of ordering
        RunAppflyer();
        state = State.BannerLoading;

        if (adsSettingManager.isOffline)
        {
            LoadImageFromResource();
            // Resource loading is synchronous, so the ads become ready within this call.
            FinishLoadImage();
        }
        else
            StartCoroutine(LoadImageBannerFromServer(FinishLoadImage));
    }

    private void FinishLoadImage()
    {
        state = State.AdsReady;
    }

    public bool AdsIsReady()
    {
        return state == State.AdsReady;
    }

    /// <summary>
    /// Coroutine for loading ads image from remote server. 
    /// This coroutine calling when adsSettingManager.isOffline == false
    /// </summary>
    private IEnumerator LoadImageBannerFromServer(System.Action callback)
    {
        // The 4x4 size is a placeholder. LoadImageIntoTexture resizes the texture to the
        // downloaded image, so the sprite rect below takes the real size.
        Texture2D bannerTexture = new Texture2D(4, 4, TextureFormat.DXT1, false);

        WWW www = new WWW(adsUrl + adsSettingManager.GetSetting().banner_name);
        yield return www;

        // On error the callback never fires, so the state stays BannerLoading and no ad shows.
        if (www.error != null)
        {
            Debug.Log("ERROR: " + www.error);
            yield break;
        }
        www.LoadImageIntoTexture(bannerTexture);

        bannerAds = Sprite.Create(bannerTexture, new Rect(0, 0, bannerTexture.width, bannerTexture.height), Vector2.zero);
        callback.Invoke();
    }

    /// <summary>
    /// Loading ads image from resource folder. 
    /// This method calling when adsSettingManager.isOffline == true
    /// </summary>
    private void LoadImageFromResource()
    {
        // Loading Image from resource
        string resourcesDir = "SandboxAds/" + adsSettingManager.GetSetting().banner_name;
        // Resources.Load paths carry no extension, so "promo.png" becomes "SandboxAds/promo".
        resourcesDir = resourcesDir.Replace(".jpg", string.Empty);
        resourcesDir = resourcesDir.Replace(".png", string.Empty);

        bannerAds = Resources.Load<Sprite>(resourcesDir);
    }


    /// <summary>
    /// Running of AppsFlyer
    /// </summary>
    private void RunAppflyer()
    {
        Debug.Log("[RunAppflyer] Init Appflyer");

        // These ids come from this app's own entry, which the settings manager moves out of the ad
        // list.
        AppsFlyer.setAppsFlyerKey(adsSettingManager.currentAppSetting.appsflyer_id);
        AppsFlyer.setIsDebug(true);
        AppsFlyer.setAppID(adsSettingManager.currentAppSetting.android_id);
        AppsFlyer.trackAppLaunch();
    }

    /// <summary>
    /// State of manager
    /// </summary>
    public enum State
    {
        AdsNotReady,
        AdsReady,
        SettingsLoading,
        BannerLoading,
    }
}
