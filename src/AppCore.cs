using Analytics;
using SecureContainer;

namespace GaldaLin.TouchApp.Viewer.Android;

public static class AppCore
{
    internal const string KEY_APPINFO = "appinfo";
    internal static readonly HttpClient Http = new();

    public static AppInfo BundleAppInfo { get; internal set; } = JsonConvert.DeserializeObject<AppInfo>(new StreamReader(Application.Context.Assets.Open("appinfo.json")).ReadToEnd());
    // The server's copy, once one is stored.
    public static AppInfo CurrentAppInfo => JsonConvert.DeserializeObject<AppInfo>(PersistentLayer.Instance.GetString(KEY_APPINFO, "null")) ?? BundleAppInfo;
    public static bool IsDisabled => CurrentAppInfo.Disabled;
    public static bool IsPreviewApp => BundleAppInfo.IsPreview;
    public static bool IsMulti => BundleAppInfo.IsMulti;
    public static Tracker Analytics { get; } = new Tracker { TrackerId = CurrentAppInfo.GATrackingIDAndroid };
    public static TenantDB TenantDB { get; } = new();
    public static PushLogDB PushLogDB { get; } = new();
}

public static class AppInfoCache
{
    private const string TAG = "AppInfoCache";

    public static async Task<bool> UpdateAppInfo(CancellationToken cancelToken)
    {
        string url = AppCore.BundleAppInfo.ServerUrl + "/appinfo.json";
        string json = await AppCore.Http.GetStringAsync(url, cancelToken);
        bool changed = json != PersistentLayer.Instance.GetString(AppCore.KEY_APPINFO, null);
        TraceLog.Info(TAG, "{0} {1}", url, changed ? "changed" : "unchanged");
        if (changed)
            PersistentLayer.Instance.Edit().PutString(AppCore.KEY_APPINFO, json).Commit();
        return changed;
    }
}

public static class GDHelper
{
    public static bool IsAuthorized => Session.IsAuthorized;
}
