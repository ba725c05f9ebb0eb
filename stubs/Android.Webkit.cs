// Stand-in for Android, part 3: WebView, logging what it shows.

namespace Android.Webkit;

public enum ClientError
{
    Unknown = -1
}

public class WebResourceResponse
{
    /// <summary>
    /// The MIME type and encoding are dropped; only the data stream is kept.
    /// </summary>
    public WebResourceResponse(string mimeType, string encoding, Stream data) => Data = data;
    public Stream Data { get; }
}

public class WebSettings
{
    public bool JavaScriptEnabled, UseWideViewPort, BuiltInZoomControls, DisplayZoomControls;
    public void SetGeolocationEnabled(bool flag) { }
    public void SetSupportZoom(bool support) { }
}

public class WebViewClient
{
    public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
    public virtual void OnPageFinished(WebView view, string url) { }
    public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
}

public class WebView : Android.Views.View
{
    const string TAG = "WebView", ASSETS = "file:///android_asset/";
    static readonly HttpClient http = new();
    readonly List<string> history = new();
    WebViewClient client = new();

    public WebSettings Settings { get; } = new();
    public void SetWebViewClient(WebViewClient client) => this.client = client ?? new();
    public void SetNetworkAvailable(bool networkUp) => Log.Info(TAG, $"{Id} network available: {networkUp}");
    public void OnResume() { }
    public void OnPause() { }
    public void ResumeTimers() { }
    public void PauseTimers() { }
    public bool CanGoBack() => history.Count > 1;
    public void LoadData(string data, string mimeType, string encoding) => Show("data", data);

    public void LoadUrl(string url)
    {
        history.Add(url);
        Load(url);
    }

    public void GoBack()
    {
        history.RemoveAt(history.Count - 1);
        Load(history.Last());
    }

    // As on a device, a page that failed stays in the history.
    void Load(string url)
    {
        string html;
        try
        {
            // Here only the top-level URL passes through ShouldInterceptRequest, on the calling
            // thread; Android also passes every subresource, on a background thread.
            var response = client.ShouldInterceptRequest(this, url);
            if (response != null)
                html = new StreamReader(response.Data).ReadToEnd();
            else if (url.StartsWith(ASSETS))
                html = File.ReadAllText(Application.Path(url.Replace(ASSETS, "Assets/")));
            else if (!ConnectivityManager.Online)
                throw new IOException("no network");
            else
                html = http.GetStringAsync(url).Result;
        }
        catch (Exception e)
        {
            Log.Warn(TAG, $"{Id} failed to load {url}: {e.GetBaseException().Message}");
            client.OnReceivedError(this, ClientError.Unknown, e.Message, url);
            return;
        }
        Show(url, html);
        client.OnPageFinished(this, url);
    }

    void Show(string url, string html) => Log.Info(TAG, $"{Id} shows {url} '{Regex.Match(html, "<title>(.*)</title>").Groups[1]}'");
}
