/*
 * Launch flow: MainActivity first awaits DisabledAppActivity.UpdateAppInfo, logging any exception
 * and carrying on. It then sends a disabled app to DisabledAppActivity or a preview build to
 * ChoosePreviewActivity and closes itself; otherwise it shows the url extra or the bundled index
 * page and registers for push messages. PushLogDetailsActivity shows one push log picked by its id
 * extra.
 */
using Android.Widget;
using Gcm.Client;

namespace GaldaLin.TouchApp.Viewer.Android;

[Activity(MainLauncher = true)]
public class MainActivity : Activity
{
    private const string TAG = "MainActivity";

    protected override async void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);
        SetContentView(Resource.Layout.Main);
        try
        {
            await DisabledAppActivity.UpdateAppInfo(this);
        }
        catch (Exception ex)
        {
            TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", ex.GetType().Name, ex.Message);
        }
        // Disabled takes precedence: a preview build whose current info is disabled still goes to
        // DisabledAppActivity.
        if (AppCore.IsDisabled || AppCore.IsPreviewApp)
        {
            StartActivity(AppCore.IsDisabled ? typeof(DisabledAppActivity) : typeof(ChoosePreviewActivity));
            Finish();
            return;
        }
        string url = Intent.GetStringExtra("url");
        // With exturl set, the link opens in the browser and the WebView falls back to the index
        // page.
        if (url != null && Intent.GetBooleanExtra("exturl", false))
        {
            StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
            url = null;
        }
        FindViewById<WebView>(Resource.Id.main_webView).LoadUrl(url ?? "file:///android_asset/index.html");
        await GcmService.RegisterGCMAsync(this);
    }
}

[Activity]
public class ChoosePreviewActivity : Activity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.ChoosePreview);
        FindViewById<Button>(Resource.Id.preview_features_button).Click += (sender, e) => StartActivity(typeof(FeaturesActivity));
    }
}

[Activity(ParentActivity = typeof(MainActivity))]
public class PushLogDetailsActivity : Activity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.PushLogDetails);
        // A missing extra gives id -1 and an unfetched id gives an empty log, so the text then
        // reads ": ".
        var log = AppCore.PushLogDB.ReadLog(Intent.GetIntExtra("id", -1));
        FindViewById<TextView>(Resource.Id.pushlog_text).Text = log.Title + ": " + log.Message;
    }
}

[IntentFilter(new[] { GcmClient.ActionRegistration, GcmClient.ActionReceive })]
public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
{
}
