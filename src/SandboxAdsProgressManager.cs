/*
 * Keeps each player's ad history as JSON in PlayerPrefs and decides whether a given ad may be
 * shown. ProgressData is loaded lazily by the first MainSceneLoaded or GetAdWhichCanShow call, and
 * each such load increments loginAmount. MarkAdAsClicked and MarkAdAsClosed assume the data is
 * already loaded. A click or close records the ad id, resets the scene counter and the gameplay
 * timer, and saves. MarkAdAsShowed only sends an impression request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This manager data about viewing Ads for user.
/// </summary>
public class SandboxAdsProgressManager : MonoBehaviour
{
    static private string sandboxPrefix = "SandBoxAds_";
    static private string sandboxProgressFileName = "SandBoxAds_Data";

    [Header("When should show ads")]
    public int afterAmountOfMainMenuOpening = 3;
    public int afterSecondsOfGameplay = 1200;

    [Header("Analitics data")]
    public float timeOfAdShowedAfterGameStarted;

    [Header("Testing and fake data")]
    public bool isTest = false;
    public int currentFakeHour;
    public int currentFakeDay;

    public ProgressData progressData;

    public void MainSceneLoaded()
    {
        if (progressData == null)
            LoadSettings();

        // Counts main scene loads since the last close or click, and the count is saved right
        // away.
        progressData.mainSceneLoadedAmount++;
        progressData.Save();
    }

    private void LoadSettings()
    {
        // On the first run no saved key exists, so a fresh record starts with loginAmount 1.
        if (!PlayerPrefs.HasKey(sandboxProgressFileName))
        {
            progressData = new ProgressData();
            progressData.loginAmount += 1;

            progressData.Save();
        }
        else
        {
            progressData = ProgressData.Load();
            progressData.loginAmount += 1;
            progressData.Save();
        }
    }

    /// <summary>
    /// See what ads should show and return it.
    /// </summary>
    /// <returns> Return null if not.</returns>
    public SandboxAdsSetting GetAdWhichCanShow(SandboxAdsSetting adsSetting)
    {
        if (progressData == null)
            LoadSettings();

        //ignore clicked ad
        if (progressData.clickedAds.Find(a => a == adsSetting.id) != null)
            return null;

        // If ad was closed
        if (progressData.closedAds.Find(a => a == adsSetting.id) != null)
        {
            //If this day past, also when the day number is the same in a later month
            if (progressData.TimeOfAdShowing.Day != GetCurrentDay() || progressData.TimeOfAdShowing < System.DateTime.Today)
                return adsSetting;

            // A closed ad stays hidden while GetCurrentDay matches the day stored at the last
            // close or click and that stored time is not before today.
            return null;
        }

        // With the default of 3, the third main scene load since the last reset makes the ad
        // eligible.
        if (progressData.mainSceneLoadedAmount >= afterAmountOfMainMenuOpening)
            return adsSetting;

        // timeOfAdShowedAfterGameStarted starts at zero, so before any close or click this counts
        // from game start. With the default of 1200, an ad qualifies after more than 20 minutes.
        if (Time.time - timeOfAdShowedAfterGameStarted > afterSecondsOfGameplay)
            return adsSetting;

        return null;
    }

    /// <summary>
    /// Mark adds as showed. And increase amount of showed ads.
    /// </summary>
    /// <param name="adsSetting"></param>
    public void MarkAdAsShowed(SandboxAdsSetting adsSetting)
    {
        //Post impression to the 3rd party banner management
        StartCoroutine(SendImpressionProcess(adsSetting.impression_url));
    }

    private IEnumerator SendImpressionProcess(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        Debug.Log("[sandboxAds] Sent impression: " + url + "\n Result:" + www.text);
    }

    /// <summary>
    /// Mark that banner clicked.
    /// </summary>
    /// <param name="adsSetting"></param>
    public void MarkAdAsClicked(SandboxAdsSetting adsSetting)
    {
        // List.Find returns null when no string matches, so each id is added only once.
        if (progressData.clickedAds.Find(a => a == adsSetting.id) == null)
            progressData.clickedAds.Add(adsSetting.id);

        ResetAdProgress();
        progressData.Save();
    }

    /// <summary>
    /// Mark that banner closed.
    /// </summary>
    /// <param name="adsSetting"></param>
    public void MarkAdAsClosed(SandboxAdsSetting adsSetting)
    {
        if (progressData.closedAds.Find(a => a == adsSetting.id) == null)
            progressData.closedAds.Add(adsSetting.id);

        ResetAdProgress();
        progressData.Save();
    }

    /// <summary>
    /// Reset progress to zero.
    /// </summary>
    private void ResetAdProgress()
    {
        progressData.TimeOfAdShowing = System.DateTime.Now;

        // Time.time counts seconds since the app started, so the gameplay threshold restarts from
        // this moment.
        timeOfAdShowedAfterGameStarted = Time.time;
        progressData.mainSceneLoadedAmount = 0;
    }

    private int GetCurrentHour()
    {
        if (isTest)
            return currentFakeHour;

        return System.DateTime.Now.Hour;
    }

    private int GetCurrentDay()
    {
        if (isTest)
            return currentFakeDay;

        return System.DateTime.Now.Day;
    }

    [System.Serializable]
    public class ProgressData
    {
        public int loginAmount;
        public int mainSceneLoadedAmount;

        public List<string> clickedAds = new List<string>();
        public List<string> closedAds = new List<string>();

        [SerializeField]
        private string timeOfAdShowing;
        public bool waitingForEndOfTheDay;

        /// <summary>
        /// The time is stored as text by DateTime.ToString and parsed back by Convert.ToDateTime,
        /// and both use the current culture.
        /// </summary>
        public System.DateTime TimeOfAdShowing { get { return System.Convert.ToDateTime(timeOfAdShowing); } set { timeOfAdShowing = value.ToString(); } }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        public void Save()
        {
            PlayerPrefs.SetString(sandboxProgressFileName, ToJson());
            PlayerPrefs.Save();
        }

        public static ProgressData Load()
        {
            // Reads the JSON that Save wrote under the same PlayerPrefs key.
            string jsonString = PlayerPrefs.GetString(sandboxProgressFileName);
            return JsonUtility.FromJson<ProgressData>(jsonString);
        }
    }
}
