using Gcm.Client;
using Xunit;

namespace GaldaLin.TouchApp.Viewer.Android.Tests;

public class StartTests : AppTest
{
    [Fact]
    public void StartShowsTheStartPageWithOrWithoutTheServer()
    {
        Assert.Contains("main_webView shows file:///android_asset/index.html 'Start'", Run("signin", "start MainActivity"));
        AppCore.BundleAppInfo.ServerUrl = "http://127.0.0.1:9";
        var log = Run("start MainActivity");
        Assert.Contains("Exception updating AppInfo: HttpRequestException", log);
        Assert.Contains("main_webView shows file:///android_asset/index.html", log);
    }
}

public class DisabledScreenTests : AppTest
{
    [Theory]
    [InlineData(Url + "/disabled.html", "disabled.html 'Disabled by the server'")]
    [InlineData("", "baseFiles/disabled.html 'Disabled'")]
    [InlineData("disabled.html", "baseFiles/disabled.html 'Disabled'")]
    [InlineData("http://127.0.0.1:9/", "baseFiles/disabled.html 'Disabled'")]
    public void NoticePageFallsBackToTheBundledOne(string disabledUri, string shown)
    {
        Serve(new { Disabled = true, DisabledUri = disabledUri });
        Assert.Contains(shown, Run("signin", "start MainActivity"));
    }

    [Fact]
    public void MissingBundledPageFallsBackToInlineHtml()
    {
        var page = AppContext.BaseDirectory + "Assets/baseFiles/disabled.html";
        Serve(new { Disabled = true });
        File.Move(page, page + "~");
        try
        {
            Assert.Contains("disabled_webView shows data 'ERROR'", Run("signin", "start MainActivity"));
        }
        finally
        {
            File.Move(page + "~", page);
        }
    }

    [Fact]
    public void EnabledAgainItHandsOverToMain()
    {
        Serve(new { Disabled = true });
        Run("signin", "start MainActivity", "back");
        Serve(new { });
        Assert.Contains("DisabledAppActivity.OnDestroy", Run("start DisabledAppActivity"));
        Assert.IsType<MainActivity>(Activity.Top);
    }

    [Fact]
    public void NetworkChangesReachItOnlyWhileResumed()
    {
        Serve(new { Disabled = true });
        var log = Run("signin", "start MainActivity", "network off", "network on");
        Assert.Contains("Network available: False\nI/WebView: disabled_webView network available: False", log);
        Assert.Contains("Network available: True\nI/WebView: disabled_webView network available: True", log);
        Assert.DoesNotContain("Network", Run("back", "network off"));
    }

    [Fact]
    public void PageIsCachedOnlineAndServedOfflineWhileCachingIsOn()
    {
        Serve(new { Disabled = true, CacheEnabledAndroid = true, DisabledUri = Url + "/disabled.html?1" });
        Assert.Contains("Adding/Updating 1 cache entries", Run("signin", "start MainActivity"));
        var log = Run("back", "network off", "start DisabledAppActivity");
        Assert.Contains("?1 'Disabled by the server'", log);
        Assert.DoesNotContain("Adding", log);
        Serve(new { Disabled = true, DisabledUri = Url + "/disabled.html?2" });
        Run("back", "network on", "start DisabledAppActivity", "back", "network off");
        Assert.Contains("baseFiles/disabled.html", Run("start DisabledAppActivity"));
    }

    [Fact]
    public void BackGoesBackInTheWebViewFirst()
    {
        Serve(new { Disabled = true, DisabledUri = "http://127.0.0.1:9/" });
        Assert.Contains("disabled_webView goes back", Run("signin", "start MainActivity", "back"));
        Assert.IsType<DisabledAppActivity>(Activity.Top);
    }
}

public class AppInfoRefreshTests : AppTest
{
    [Fact]
    public void ChangedAppInfoIsAppliedOnceAndOnlyWhenSignedIn()
    {
        Assert.DoesNotContain("appinfo.json", Run("start MainActivity"));
        Serve(new { GATrackingIDAndroid = "UA-2" });
        Assert.Contains("Caching disabled", Run("signin", "start MainActivity"));
        Assert.Equal("UA-2", AppCore.Analytics.TrackerId);
        Assert.DoesNotContain("Caching", Run("start MainActivity"));
    }

    [Fact]
    public void CacheFollowsTheServerUnlessTheUserOrAPreviewSaysOtherwise()
    {
        PersistentLayer.Instance.Values["cache.user.enabled"] = false;
        Assert.DoesNotContain("Caching", Run("signin", "start MainActivity"));
        PersistentLayer.Instance.RemoveKey("cache.user.enabled");
        Serve(new { CacheEnabledAndroid = true, Disabled = false });
        Assert.Contains("Caching enabled", Run("start MainActivity"));
        AppCore.BundleAppInfo.IsPreview = true;
        Serve(new { });
        Assert.DoesNotContain("Caching", Run("start MainActivity"));
    }

    [Fact]
    public void SplashFollowsTheTenant()
    {
        Serve(new { Tenant = new { SplashUrl = Url + "/splash.png" } });
        Assert.Contains("Splash " + Url + "/splash.png saved", Run("signin", "start MainActivity"));
        Assert.Equal(2, PersistentLayer.Instance.Values.Keys.Count(key => key.Contains("splash")));
        Serve(new { Tenant = new { SplashUrl = Url + "/splash.png" }, Disabled = false });
        Assert.DoesNotContain("Splash", Run("start MainActivity"));
        Serve(new { Tenant = new { SplashUrl = "" } });
        Run("start MainActivity");
        Assert.DoesNotContain(PersistentLayer.Instance.Values.Keys, key => key.Contains("splash"));
    }
}

public class FeaturesTests : AppTest
{
    [Fact]
    public void PreviewOpensTheFeaturesDemoAndUpReturns()
    {
        AppCore.BundleAppInfo.IsPreview = true;
        Assert.Contains("features_webView shows file:///android_asset/Demo/home.html", Run("start MainActivity", "click preview_features_button"));
        Run("up");
        Assert.IsType<ChoosePreviewActivity>(Activity.Top);
    }
}

public class PushRegistrationTests : AppTest
{
    [Fact]
    public void SignInRegistersWithGcmThenTheHubOnceAWeek()
    {
        Assert.Contains("NotificationHub: viewer: registered", Run("signin", "start MainActivity"));
        Assert.True(GcmClient.IsRegisteredOnServer(null));
        Assert.InRange(PersistentLayer.Instance.GetDateTime("next_registration", default), DateTime.UtcNow.AddDays(6.9), DateTime.UtcNow.AddDays(7));
        Assert.DoesNotContain("Registering", Run("start MainActivity"));
    }

    [Fact]
    public void NothingIsRegisteredUnlessSignedInAndSetUp()
    {
        Assert.DoesNotContain("Registering", Run("start MainActivity"));
        AppCore.BundleAppInfo.AzureConnectionString = " ";
        Assert.Contains("App is not setup for Push Notifications", Run("signin", "start MainActivity"));
    }

    [Fact]
    public void HubErrorGoesToAnalyticsAndLeavesTheAppUnregistered()
    {
        AppCore.BundleAppInfo.AzureConnectionString = "Endpoint=sb://127.0.0.1/";
        Assert.Contains("error Azure Push Notification registration error: ArgumentException", Run("signin", "start MainActivity"));
        Assert.False(GcmClient.IsRegisteredOnServer(null));
    }

    [Fact]
    public void TagsAreStoredDistinctAndReused()
    {
        Run("signin", "start MainActivity");
        GcmService.RegisterAzure(Application.Context, new[] { "a", "b", "a" });
        GcmService.RegisterAzure(Application.Context);
        Assert.Equal(2, Run().Split("tags [a,b]").Length - 1);
    }
}

public class PushMessageTests : AppTest
{
    [Fact]
    public void MessageShowsANotificationWithDefaultsOrItsOwnTitleAndTicker()
    {
        var log = Run("push msg=Hi");
        Assert.Contains("Refresh timeout reset", log);
        Assert.Contains("'TouchApp Viewer': Hi (ticker 'Hi') lines [Hi ] opens MainActivity", log);
        Assert.Contains("'News': The quick brown fox jumps over the lazy dog (ticker 'Tick') lines [The quick brown fox jumps over the lazy |dog ]",
            Run("push title=News ticker=Tick msg='The quick brown fox jumps over the lazy dog'"));
        Assert.DoesNotContain("NotificationManager", Run("push title=News"));
    }

    [Fact]
    public void TapOpensThePushedUrlInTheAppOrTheBrowser()
    {
        Run("push msg=Hi url=" + Url + "/disabled.html");
        Assert.Contains($"main_webView shows {Url}/disabled.html", Run("tap"));
        Run("push msg=Hi exturl=True url=" + Url);
        Assert.Contains("browser opens " + Url, Run("tap"));
        Assert.Contains("is not well formed", Run("push msg=Hi url=nowhere"));
        Assert.Contains("main_webView shows file:///android_asset/index.html", Run("tap"));
    }

    [Fact]
    public void PushLogEntryIsFetchedCountedShownAndRead()
    {
        Assert.Contains("badge 1", Run("push id=1 msg=Hi"));
        Assert.Contains("pushlog_text shows 'Welcome: Your first notification'", Run("tap"));
        Assert.IsType<MainActivity>(Activity.Stack[0]);
        Assert.Contains("badge 0", Run("push msg=Hi"));
        var log = Run("push id=9 msg=Hi");
        Assert.Contains("ERROR fetching the notification log", log);
        Assert.DoesNotContain("NotificationManager", log);
    }

    [Fact]
    public void GeoMessageShowsOnlyWithinItsRadius()
    {
        const string geo = "push geo='{\"Message\":\"Near\",\"Radius\":10,\"Latitude\":52.37,\"Longitude\":4.89}'";
        Assert.Contains("'TouchApp Viewer': Near", Run("location 52.4 4.9", geo));
        Assert.DoesNotContain("NotificationManager", Run("location 48.9 2.4", geo));
        Assert.Contains("Error deserializing GeoPush data", Run("push geo={"));
    }

    [Fact]
    public void DisabledAppIgnoresMessages()
    {
        Serve(new { Disabled = true });
        Run("signin", "start MainActivity");
        Assert.DoesNotContain("PushLogDB", Run("push msg=Hi"));
    }
}
