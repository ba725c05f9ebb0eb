/*
 * Keeps an in-memory copy of downloaded web resources, keyed by exact URL, so pages can be
 * answered offline. ExecuteUpdates fills it from a list of URLs, and Lookup turns a stored entry
 * into a WebResourceResponse.
 */
namespace GaldaLin.TouchApp.Viewer.Android;

public class Cache
{
    private const string TAG = "Cache";
    public static Cache Instance { get; } = new();
    private readonly ConcurrentDictionary<string, (string MimeType, byte[] Data)> entries = new();
    private bool enabled = true;

    public void EnableCaching() => SetEnabled(true);
    public void DisableCaching() => SetEnabled(false);

    private void SetEnabled(bool on)
    {
        enabled = on;
        TraceLog.Info(TAG, "Caching {0}", on ? "enabled" : "disabled");
    }

    /// <summary>
    /// Does nothing while caching is disabled. One failed URL does not stop the rest: each
    /// HttpRequestException is collected and all are thrown together after the good responses are
    /// stored.
    /// </summary>
    public async Task ExecuteUpdates(IEnumerable<string> requests)
    {
        if (!enabled)
            return;
        var errors = new List<Exception>();
        foreach (var url in requests)
        {
            try
            {
                var response = (await AppCore.Http.GetAsync(url)).EnsureSuccessStatusCode();
                entries[url] = (response.Content.Headers.ContentType?.MediaType, await response.Content.ReadAsByteArrayAsync());
            }
            catch (HttpRequestException ex)
            {
                errors.Add(ex);
            }
        }
        if (errors.Count > 0)
            throw new AggregateException(errors);
    }

    /// <summary>
    /// Each call wraps the bytes in a new MemoryStream, so responses don't share a read position; a
    /// URL never stored gives null.
    /// </summary>
    public WebResourceResponse Lookup(string url) => entries.TryGetValue(url, out var e) ? new(e.MimeType, "utf-8", new MemoryStream(e.Data)) : null;
}
