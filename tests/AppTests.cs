/*
 * These tests drive the app through Device.Run host commands and read back what it writes to the
 * console. The tests run against a local Python HTTP server that serves the server folder. The
 * static constructor starts that server once. The per-test constructor resets device state, the
 * persistent layer and the bundled AppInfo so that tests do not leak into each other. A test
 * writes server/appinfo.json through Start and then asserts on the log text that each Run returns.
 */
using Gcm.Client;
using Xunit;

namespace GaldaLin.TouchApp.Viewer.Android.Tests;

// Runs the app on the device stand-in against the app server's stand-in.
public class AppTests
{
    const string Url = "http://127.0.0.1:18080";
    readonly StringWriter log = new();

    static AppTests()
    {
        var server = System.Diagnostics.Process.Start("python3", "-m http.server 18080 --bind 127.0.0.1 --directory server");
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
        // Polls until a GET succeeds or 10000 ms pass. ContinueWith turns a refused connection
        // into false rather than an exception, so polling goes on. A timeout does not throw here;
        // the tests would fail later instead.
        SpinWait.SpinUntil(() => new HttpClient().GetAsync(Url).ContinueWith(t => t.IsCompletedSuccessfully).Result, 10000);
        // Device.Start finds activities by type name in this assembly, and GcmClient.CheckManifest
        // scans it for a receiver.
        Application.App = typeof(MainActivity).Assembly;
    }

    public AppTests()
    {
        Device.Reset();
        PersistentLayer.Instance.Clear();
        // This is reloaded for every test because tests change its fields, such as IsPreview and
        // AzureConnectionString.
        AppCore.BundleAppInfo = JsonConvert.DeserializeObject<AppInfo>(File.ReadAllText("Assets/appinfo.json"));
        AppCore.BundleAppInfo.ServerUrl = Url;
        // Points the console at this instance's fresh writer, so only this test's output is
        // collected.
        Console.SetOut(log);
    }

    // Serves appInfo (single quotes do for Json.NET), then signs in and starts the app.
    string Start(string appInfo)
    {
        File.WriteAllText("server/appinfo.json", appInfo);
        return Run("signin", "start MainActivity");
    }

    // Runs the host's commands; returns what was logged since the last call.
    string Run(params string[] lines)
    {
        foreach (var line in lines)
            Device.Run(line);
        var text = log.ToString();
        // Clearing after each read makes the next call return only its own output.
        log.GetStringBuilder().Clear();
        return text;
    }

    [Fact]
    public void StartShowsTheStartPageWithOrWithoutTheServer()
    {
        Assert.Contains("'Start'", Start("{}"));
        AppCore.BundleAppInfo.ServerUrl = "http://127.0.0.1:9";
        // The pattern (.|\n)* lets the match span lines. Nothing is expected to answer at this
        // address, so the update logs an exception and the start page still shows.
        Assert.Matches("Exception updating AppInfo(.|\n)*'Start'", Run("start MainActivity"));
    }

    [Theory]
    [InlineData(Url + "/disabled.html", "'Notice'")]
    [InlineData("", "'Disabled'")]
    [InlineData("disabled.html", "'Disabled'")]
    [InlineData("http://127.0.0.1:9/", "'Disabled'")]
    public void NoticePageFallsBackToTheBundledOne(string uri, string title) => Assert.Contains(title, Start($"{{'Disabled':true,'DisabledUri':'{uri}'}}"));

    [Fact]
    public void MissingBundledPageFallsBackToInlineHtml()
    {
        File.Move("Assets/baseFiles/disabled.html", "disabled.html");
        var log = Start("{'Disabled':true}");
        // The asset is moved back before the assert, so later tests find it again.
        File.Move("disabled.html", "Assets/baseFiles/disabled.html");
        Assert.Contains("'ERROR'", log);
    }

    [Fact]
    public void EnabledAgainItHandsOverToMain()
    {
        Start("{'Disabled':true}");
        File.WriteAllText("server/appinfo.json", "{}");
        // The served AppInfo is no longer disabled, so restarting DisabledAppActivity is expected
        // to resume MainActivity and then destroy itself.
        Assert.Matches("MainActivity.OnResume\n.*DisabledAppActivity.OnDestroy", Run("back", "start DisabledAppActivity"));
    }

    [Fact]
    public void NetworkChangesReachItOnlyWhileResumed()
    {
        Start("{'Disabled':true}");
        Assert.Contains("available: False", Run("network off"));
        // After back the activity is no longer resumed, so the network broadcast must not be
        // logged.
        Assert.DoesNotContain("available", Run("back", "network on"));
    }

    [Fact]
    public void PageIsCachedOnlineAndServedOfflineWhileCachingIsOn()
    {
        // The ?1 and ?2 queries give distinct URLs for the same served file. The second URL is
        // never cached because caching is off, so offline shows the bundled page.
        Start($"{{'Disabled':true,'CacheEnabledAndroid':true,'DisabledUri':'{Url}/disabled.html?1'}}");
        Assert.Contains("'Notice'", Run("back", "network off", "start DisabledAppActivity"));
        Run("back", "network on");
        Start($"{{'Disabled':true,'DisabledUri':'{Url}/disabled.html?2'}}");
        Assert.Contains("'Disabled'", Run("back", "network off", "start DisabledAppActivity"));
    }

    [Fact]
    public void BackGoesBackInTheWebViewFirst()
    {
        Start("{'Disabled':true,'DisabledUri':'http://127.0.0.1:9/'}");
        Assert.Contains("failed to load", Run("back"));
    }

    [Fact]
    public void ChangedAppInfoIsAppliedOnceAndOnlyWhenSignedIn()
    {
        Assert.DoesNotContain("appinfo", Run("start MainActivity"));
        Assert.Contains("Caching disabled", Start("{'GATrackingIDAndroid':'UA-2'}"));
        Assert.Equal("UA-2", AppCore.Analytics.TrackerId);
        // The same AppInfo is served again, so nothing is re-applied.
        Assert.DoesNotContain("Caching", Run("start MainActivity"));
    }

    [Fact]
    public void CacheFollowsTheUserAndPreviewAndSplashTheTenant()
    {
        // The trailing }} closes both Tenant and the outer object that the callers open.
        const string splash = "'Tenant':{'SplashUrl':'" + Url + "/splash.png'}}";
        Assert.Matches("Caching enabled(.|\n)*Splash", Start("{'CacheEnabledAndroid':true," + splash));
        PersistentLayer.Instance["cache.user.enabled"] = false;
        // With the user setting off, even a truthy CacheEnabledAndroid of 1 must not enable
        // caching or fetch the splash.
        Assert.DoesNotMatch("Caching|Splash", Start("{'CacheEnabledAndroid':1," + splash));
        AppCore.BundleAppInfo.IsPreview = true;
        Assert.DoesNotContain("Caching", Start("{'Tenant':{'SplashUrl':''}}"));
        Assert.DoesNotContain(PersistentLayer.Instance.Keys, key => key.Contains("splash"));
    }

    [Fact]
    public void PreviewOpensTheFeaturesDemoAndUpReturns()
    {
        AppCore.BundleAppInfo.IsPreview = true;
        Assert.Contains("'Features'", Run("start MainActivity", "click preview_features_button"));
        Assert.Contains("ChoosePreviewActivity.OnResume", Run("up"));
    }

    [Fact]
    public void SignInRegistersWithGcmThenTheHubOnceAWeek()
    {
        Assert.Contains("viewer: registered", Start("{}"));
        // A second start within the week must not register again.
        Assert.DoesNotContain("Registering", Run("start MainActivity"));
    }

    [Fact]
    public void NothingIsRegisteredUnlessSignedInAndSetUpAndTagsAreKept()
    {
        Assert.DoesNotContain("Registering", Run("start MainActivity"));
        AppCore.BundleAppInfo.AzureConnectionString = "";
        Assert.Contains("not setup for Push", Start("{}"));
        AppCore.BundleAppInfo.AzureConnectionString = "Endpoint=sb://x/";
        // This connection string lacks SharedAccessKey, so the NotificationHub stub throws and the
        // error is logged instead of registering.
        Assert.Contains("error: ArgumentException", Run("start MainActivity"));
        Assert.False(GcmClient.IsRegisteredOnServer(null));
        // This call is made while the connection string is still bad; its tags, with the duplicate
        // dropped, must still be used by the later call that has no tags.
        GcmService.RegisterAzure(Application.Context, new[] { "a", "b", "a" });
        AppCore.BundleAppInfo.AzureConnectionString += ";SharedAccessKey=k";
        GcmService.RegisterAzure(Application.Context);
        Assert.Contains("tags [a,b]", Run());
    }

    [Fact]
    public void MessageShowsANotification() => Assert.Matches("Refresh timeout reset(.|\n)*'TouchApp Viewer': Hi \\(ticker 'Hi'\\)", Run("push msg=Hi"));

    [Fact]
    public void MessageBranches()
    {
        // Single quotes keep the JSON, with its spaces and double quotes, as one extra in
        // Device.Run.
        const string geo = "push geo='{\"Message\":\"Near\",\"Radius\":10,\"Latitude\":52.37,\"Longitude\":4.89}'";
        Assert.Contains("'News': The quick brown fox jumps over the lazy dog (ticker 'Tick') lines [The quick brown fox jumps over the lazy |dog ]",
            Run("push title=News ticker=Tick msg='The quick brown fox jumps over the lazy dog'"));
        Assert.Contains("main_webView shows " + Url, Run("push msg=Hi url=" + Url, "tap"));
        Assert.Contains("browser opens " + Url, Run("push msg=Hi exturl=True url=" + Url, "tap"));
        Assert.Contains("not well formed", Run("push msg=Hi url=nowhere"));
        Assert.Matches("badge 1(.|\n)*'Welcome: Your first notification'(.|\n)*badge 0", Run("push id=1 msg=Hi", "tap", "push msg=Hi"));
        // The device at 52.4, 4.9 is expected to fall inside the 10 radius around 52.37, 4.89, so
        // the geo message shows.
        Assert.Contains("'Near'", Run("location 52.4 4.9", geo));
        // A far location, unparsable geo and a message without msg must each produce no
        // notification.
        Assert.DoesNotContain("NotificationManager", Run("location 48.9 2.4", geo, "push geo={", "push title=News"));
        Start("{'Disabled':true}");
        // While the app is disabled, pushes are expected not to reach the push log.
        Assert.DoesNotContain("PushLogDB", Run("push msg=Hi"));
    }
}
