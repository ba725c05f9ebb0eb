/*
 * Holds the app-wide state. App info comes from the bundled appinfo.json asset unless AppInfoCache
 * has stored a downloaded copy under KEY_APPINFO, which then takes precedence. TenantDB and
 * PushLogDB fetch through the one shared HttpClient: the splash goes into a file and push logs
 * stay in memory. Static members are set up on first use of AppCore, so Analytics keeps whatever
 * tracking id is stored at that moment.
 */
using Analytics;
using SecureContainer;

namespace GaldaLin.TouchApp.Viewer.Android;

public static class AppCore
{
    internal const string KEY_APPINFO = "appinfo";
    internal static readonly HttpClient Http = new();

    public static AppInfo BundleAppInfo { get; internal set; } = JsonConvert.DeserializeObject<AppInfo>(new StreamReader(Application.Context.Assets.Open("appinfo.json")).ReadToEnd());
    /// <summary>
    /// Parses the stored JSON on every read. With nothing stored, the default "null" parses to null
    /// and the bundled info is used.
    /// </summary>
    public static AppInfo CurrentAppInfo => JsonConvert.DeserializeObject<AppInfo>(PersistentLayer.Instance.GetString(KEY_APPINFO, "null")) ?? BundleAppInfo;
    /// <summary>
    /// Disabled follows the downloaded info, but preview and multi follow only the bundle, so a
    /// download cannot change them.
    /// </summary>
    public static bool IsDisabled => CurrentAppInfo.Disabled;
    public static bool IsPreviewApp => BundleAppInfo.IsPreview;
    public static bool IsMulti => BundleAppInfo.IsMulti;
    public static Tracker Analytics { get; } = new() { TrackerId = CurrentAppInfo.GATrackingIDAndroid };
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
        // Compares raw text: on the first run (nothing stored) or after any character difference,
        // the JSON is saved and true is returned; HTTP and cancellation errors reach the caller.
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

public class TenantDB
{
    private const string TAG = "TenantDB";

    public Tenant CurrentTenant => AppCore.CurrentAppInfo.Tenant;

    /// <summary>
    /// Callers cannot await this async void method, so every failure is caught and logged here. A
    /// .png URL saves files/tenant_splash.png over the previous file, and the settings change only
    /// after that write succeeds.
    /// </summary>
    public async void ScheduleDownloadSplash(Tenant tenant)
    {
        try
        {
            byte[] data = await AppCore.Http.GetByteArrayAsync(tenant.SplashUrl);
            string path = Path.Combine(Application.Context.FilesDir.AbsolutePath, "tenant_splash" + Path.GetExtension(tenant.SplashUrl));
            await File.WriteAllBytesAsync(path, data);
            PersistentLayer.Instance.Edit().PutString("current_splash_url", tenant.SplashUrl).PutString("tenant_splash_Location", path).Commit();
            TraceLog.Info(TAG, "Splash {0} saved to {1}", tenant.SplashUrl, path);
        }
        catch (Exception ex)
        {
            TraceLog.Error(TAG, "Exception downloading the splash: {0} - {1}", ex.GetType().Name, ex.Message);
        }
    }
}

public class PushLogDB
{
    private const string TAG = "PushLogDB";
    private readonly ConcurrentDictionary<int, PushLog> logs = new();

    public DateTime NextRefresh;

    public void ResetRefreshTimeout()
    {
        NextRefresh = DateTime.MinValue;
        TraceLog.Verbose(TAG, "Refresh timeout reset");
    }

    public async Task FetchLogAsync(int id)
    {
        var log = JsonConvert.DeserializeObject<PushLog>(await AppCore.Http.GetStringAsync($"{AppCore.BundleAppInfo.ServerUrl}/pushlog/{id}.json"));
        log.IsNew = true;
        logs[id] = log;
    }

    public int GetNewLogCount() => logs.Values.Count(log => log.IsNew);

    public PushLog ReadLog(int id)
    {
        // An unknown id gives an empty log that is not stored. Reading clears IsNew: after
        // fetching 3 and 7 the new count is 2, and ReadLog(3) makes it 1.
        var log = logs.GetValueOrDefault(id, new());
        log.IsNew = false;
        return log;
    }
}

public class PushLog
{
    public string Title, Message;
    public bool IsNew;
}
