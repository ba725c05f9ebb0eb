namespace GaldaLin.TouchApp.Viewer.Android;

// Bundled in Assets/appinfo.json, then refreshed from the server.
public class AppInfo
{
    public string ServerUrl { get; set; }
    public bool Disabled { get; set; }
    public string DisabledUri { get; set; }
    public bool CacheEnabledAndroid { get; set; }
    public string GATrackingIDAndroid { get; set; }
    public string GProjectNumber { get; set; }
    public string AzureConnectionString { get; set; }
    public string AzureHubPath { get; set; }
    public bool IsMulti { get; set; }
    public bool IsPreview { get; set; }
    public Tenant Tenant { get; set; }
}

public class Tenant
{
    public string SplashUrl { get; set; }
}

public class GeoPushData
{
    public string Message { get; set; }
    public double Radius { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }

    public static GeoPushData FromJson(string json) => JsonConvert.DeserializeObject<GeoPushData>(json);
}
