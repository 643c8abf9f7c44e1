// Stand-in for the AppsFlyer SDK, an attribution service that is not rebuilt here: it keeps the
// values it is given and writes the launch that it would report.

/// <summary>
/// Attribution tracker
/// </summary>
public static class AppsFlyer
{
    public static string appsFlyerKey { get; private set; }
    public static string appID { get; private set; }
    private static bool isDebug;

    public static void setAppsFlyerKey(string key)
    {
        appsFlyerKey = key;
    }

    public static void setAppID(string id)
    {
        appID = id;
    }

    public static void setIsDebug(bool debug)
    {
        isDebug = debug;
    }

    public static void trackAppLaunch()
    {
        System.Console.WriteLine("AppsFlyer: app launch, key " + appsFlyerKey + ", app id " + appID);
    }
}
