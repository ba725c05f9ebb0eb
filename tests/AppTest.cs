using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaLin.TouchApp.Viewer.Android.Tests;

// Runs the app on the device stand-in, against the app server's stand-in started here.
public abstract class AppTest
{
    protected const string Url = "http://127.0.0.1:18080";
    readonly StringWriter log = new();
    int seen;

    static AppTest()
    {
        var server = Process.Start("python3", $"-m http.server 18080 --bind 127.0.0.1 --directory {AppContext.BaseDirectory}server");
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
        SpinWait.SpinUntil(() => new HttpClient().GetAsync(Url).ContinueWith(t => t.IsCompletedSuccessfully).Result, 10000);
        Application.App = typeof(MainActivity).Assembly;
    }

    protected AppTest()
    {
        Device.Reset();
        PersistentLayer.Instance.Values.Clear();
        Cache.Instance.EnableCaching();
        AppCore.BundleAppInfo = JsonConvert.DeserializeObject<AppInfo>(File.ReadAllText(AppContext.BaseDirectory + "Assets/appinfo.json"));
        AppCore.BundleAppInfo.ServerUrl = Url;
        Serve(new { CacheEnabledAndroid = true });
        Console.SetOut(log);
    }

    protected static void Serve(object appInfo) => File.WriteAllText(AppContext.BaseDirectory + "server/appinfo.json", JsonConvert.SerializeObject(appInfo));

    // Runs the host's commands and returns what was logged since the last call.
    protected string Run(params string[] lines)
    {
        foreach (var line in lines)
            Device.Run(line);
        var text = log.ToString().Substring(seen);
        seen += text.Length;
        return text;
    }
}
