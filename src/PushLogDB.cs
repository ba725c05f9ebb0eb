using System.Collections.Concurrent;

namespace GaldaLin.TouchApp.Viewer.Android;

public class PushLogDB
{
    private const string TAG = "PushLogDB";
    private readonly ConcurrentDictionary<int, PushLog> logs = new();

    public DateTime NextRefresh { get; private set; }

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
        var log = logs[id];
        log.IsNew = false;
        return log;
    }
}

public class PushLog
{
    public string Title;
    public string Message;
    [JsonIgnore]
    public bool IsNew;
}
