using System.Collections.Concurrent;

namespace GaldaLin.TouchApp.Viewer.Android;

// The push messages' log entries fetched from the server, and which of them are new.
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

    // The entry, now read; null when it was never fetched.
    public PushLog ReadLog(int id)
    {
        if (!logs.TryGetValue(id, out var log))
            return null;
        log.IsNew = false;
        return log;
    }
}

public class PushLog
{
    public string Title { get; set; }
    public string Message { get; set; }
    [JsonIgnore]
    public bool IsNew { get; set; }
}
