/*
 * Plain data shapes filled by Json.NET from appinfo.json and push payloads; the fields are public
 * so deserialization can set them, and any field missing from the JSON keeps its default (null,
 * false or 0).
 */
namespace GaldaLin.TouchApp.Viewer.Android;

public class AppInfo
{
    public string ServerUrl;
    public bool Disabled;
    public string DisabledUri;
    public bool CacheEnabledAndroid;
    public string GATrackingIDAndroid;
    public string GProjectNumber;
    public string AzureConnectionString;
    public string AzureHubPath;
    public bool IsMulti;
    public bool IsPreview;
    public Tenant Tenant;
}

public class Tenant
{
    public string SplashUrl;
}

public class GeoPushData
{
    public string Message;
    public double Radius, Latitude, Longitude;

    public static GeoPushData FromJson(string json) => JsonConvert.DeserializeObject<GeoPushData>(json);
}
