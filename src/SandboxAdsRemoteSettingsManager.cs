using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Receive server settings.
/// Contains all ads from server.
/// </summary>
public class SandboxAdsRemoteSettingsManager : MonoBehaviour
{
    [Header("Main settings")]
    public bool isOffline = true;

    [Header("Ads data")]
    public List<SandboxAdsSetting> adsSetting;

    [Header("Other info")]
    public string appBundleId;

    public SandboxAdsSetting currentAppSetting;


    private Action onSettingLoaded;

    /// <summary>
    /// Load settings for ads.
    /// After successful loading - call action onSettingLoaded.
    /// </summary>
    /// <param name="onSettingLoaded"></param>
    public void LoadSettings(Action onSettingLoaded)
    {
        this.onSettingLoaded = onSettingLoaded;

        // Offline loading finishes and calls back before LoadSettings returns. Server loading
        // calls back later from a coroutine.
        if (isOffline)
            LoadSettingFromResources();
        else
            StartCoroutine(LoadSettingsProcessServer());
    }

    private IEnumerator LoadSettingsProcessServer()
    {
        WWW www = new WWW(SandboxAdsManager.instance.adsUrl + "settings.json");

        yield return www;

        // On error onSettingLoaded never fires, so no banner image loads and ads never become
        // ready.
        if (www.error == null)
            Processjson(www.data);
        else
            Debug.Log("ERROR: " + www.error);
    }

    /// <summary>
    /// Loading ads config from local resources.
    /// Calling when this.isOffline == true.
    /// </summary>
    private void LoadSettingFromResources()
    {
        string resourcesPath = "SandboxAds/settings";
        TextAsset jsonSandboxAdsSettings = Resources.Load<TextAsset>(resourcesPath);

        Processjson(jsonSandboxAdsSettings.text);
    }

    /// <summary>
    /// Parse object SandboxAdsSettings from json.
    /// If completely successful - start loading images.
    /// </summary>
    /// <param name="jsonString"></param>
    private void Processjson(string jsonString)
    {
        SandboxAdsSettings adsSettings = JsonUtility.FromJson<SandboxAdsSettings>(jsonString);
        adsSetting = adsSettings.settings;

        //Setting of ads in current application
        SandboxAdsSetting currentAdSetting = null;

        appBundleId = Application.bundleIdentifier;

        // The matching entry is this app's own. It is removed so the app does not advertise
        // itself, and its ids drive AppsFlyer.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            currentAdSetting = adsSetting.Find(s => s.ios_id == appBundleId);
        else
            currentAdSetting = adsSetting.Find(s => s.android_id == appBundleId);

        //if found current app ads - move it to special slot
        if (currentAdSetting != null)
        {
            currentAppSetting = currentAdSetting;
            // Removal happens before GetSetting is used, so index 0 is another app's entry.
            adsSetting.Remove(currentAdSetting);
        }

        onSettingLoaded.Invoke();
    }

    public SandboxAdsSetting GetSetting()
    {
        // Only the first entry is ever offered. An empty list throws ArgumentOutOfRangeException.
        return adsSetting[0];
    }
}

[Serializable]
public class SandboxAdsSettings
{
    public List<SandboxAdsSetting> settings;
}


[Serializable]
public class SandboxAdsSetting
{
    public string android_id;
    public string ios_id;
    public string banner_name;
    public string id;
    public string url;

    public string impression_url;

    public string appsflyer_id;
}
