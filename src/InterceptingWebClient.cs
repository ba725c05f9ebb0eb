/*
 * Sits between the WebView and the network. While online, it records the http(s) URLs requested
 * for a page and hands them out when the page finishes; while offline, it answers requests from
 * Cache.
 */
namespace GaldaLin.TouchApp.Viewer.Android;

public class InterceptingWebClient : WebViewClient
{
    private List<string> requested = new();

    public InterceptingWebClient(bool isOnline) => IsOnline = isOnline;

    public bool IsOnline;
    public event EventHandler<WebViewLoadedEventArgs> PageFinished;
    public event EventHandler<WebViewErrorEventArgs> ReceivedError;

    public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
    {
        if (!IsOnline)
            return Cache.Instance.Lookup(url);
        if (url.StartsWith("http"))
            requested.Add(url);
        return null;
    }

    public override void OnPageFinished(WebView view, string url)
    {
        PageFinished?.Invoke(this, new() { CacheRequest = requested });
        // A new list replaces the old one instead of clearing it, so the list given to handlers is
        // not emptied under them.
        requested = new();
    }

    public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
    {
        // An error drops what was recorded, so a failed page hands out no URLs.
        requested.Clear();
        ReceivedError?.Invoke(this, new() { FailingUrl = failingUrl });
    }
}

public class WebViewLoadedEventArgs : EventArgs
{
    public List<string> CacheRequest;
}

public class WebViewErrorEventArgs : EventArgs
{
    public string FailingUrl;
}
