/*
 * Shows a "this app is disabled" page in a WebView, and switches to MainActivity once refreshed
 * app info says the app is no longer disabled. OnCreate reads the current network state into
 * _isOnline and builds the web client from it. It passes both the state and the client to a
 * ConnectivityReceiver, with this activity as its IConnectivityListener, and then loads the
 * disabled page. OnStart refreshes app info and checks the disabled flag, while OnResume and
 * OnPause register and unregister the receiver. A failed load falls back from the remote page to
 * the bundled asset page, and then to inline HTML.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// SingleTask keeps a single instance of this activity in its task. Declaring the orientation,
    /// screen size and keyboard changes means the activity is not recreated for them, so the loaded
    /// page survives a rotation.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, HardwareAccelerated = true, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DisabledAppActivity : Activity, IConnectivityListener
    {
        private const string TAG = "DisabledApp";
        private const string APK_DISABLED_PAGE = "file:///android_asset/baseFiles/disabled.html";

        private WebView webView;
        private InterceptingWebClient webViewClient;
        private ConnectivityReceiver connReceiver;
        /// <summary>
        /// OnCreate overwrites this before anything reads it. ConnectivityChanged later updates it,
        /// and PageLoaded checks it before touching the cache.
        /// </summary>
        private bool _isOnline = true;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Disabled);
            webView = FindViewById<WebView>(Resource.Id.disabled_webView);

            var connMan = (ConnectivityManager)GetSystemService(ConnectivityService);
            // A null ActiveNetworkInfo means there is no active network, so the app counts as
            // offline.
            var activeInfo = connMan.ActiveNetworkInfo;
            if (activeInfo != null)
                _isOnline = activeInfo.IsConnectedOrConnecting;
            else
                _isOnline = false;

            // SetupWebview must run first, because it creates the webViewClient that the receiver
            // is given.
            SetupWebview();
            connReceiver = new ConnectivityReceiver(_isOnline, this, webViewClient);


            LoadDisabledPage();
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removing the handlers means the client no longer calls PageLoaded or PageError on
            // this destroyed activity.
            if (webViewClient != null)
            {
                webViewClient.PageFinished -= PageLoaded;
                webViewClient.ReceivedError -= PageError;
                webViewClient = null;
            }
            webView.SetWebViewClient(null);
            connReceiver = null;
            webView = null;
        }

        /// <summary>
        /// Because this is async void, nothing awaits it. Failures from the app info update and the
        /// enabled check are only logged here.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            AppCore.Analytics.SendScreenView("Disabled");

            try
            {
                await UpdateAppInfo(this);

                // this checks to see if we are no longer disabled
                // if we are not, jump to MainActivity
                CheckIfEnabled();
            }
            catch (Exception ex)
            {
                TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", ex.GetType().Name, ex.Message);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The network state is read again on every resume, because the receiver was
            // unregistered while paused and may have missed changes.
            if (connReceiver != null)
            {
                bool isNetworkAvailable = false;
                var connMan = (ConnectivityManager)GetSystemService(ConnectivityService);
                var activeInfo = connMan.ActiveNetworkInfo;
                if (activeInfo != null)
                {
                    isNetworkAvailable = activeInfo.IsConnectedOrConnecting;
                }
                connReceiver.SetNetworkAvailability(isNetworkAvailable);
                connReceiver.RegisterSelf(this);
            }

            webView.OnResume();
            webView.ResumeTimers();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (connReceiver != null)
            {
                connReceiver.UnregisterSelf(this);
            }

            webView.OnPause();
            webView.PauseTimers();
        }

        public override void OnBackPressed()
        {
            // Back first steps through the WebView's history, and only leaves the activity when
            // there is no page to go back to.
            if (webView != null && webView.CanGoBack())
            {
                webView.GoBack();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void CheckIfEnabled()
        {
            if (!AppCore.IsDisabled)
            {
                var intent = new Intent(this, typeof(MainActivity));
                // NoUserAction tells Android that this switch is not a user action. Finish then
                // removes the disabled screen, so Back cannot return to it.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.NoUserAction);
                StartActivity(intent);

                Finish();
            }
        }

        #region app info related

        /// <summary>
        /// Returns early when GDHelper.IsAuthorized is false or when the cache reports no change,
        /// so settings are applied only after an actual change. Errors while applying the settings
        /// are logged here, but errors from the cache update itself reach the caller.
        /// </summary>
        public static async Task UpdateAppInfo(Context ctx, CancellationToken cancelToken = default(CancellationToken))
        {
            if (!GDHelper.IsAuthorized)
                return;

            bool changed = await AppInfoCache.UpdateAppInfo(cancelToken);

            if (!changed)
                return;

            try
            {
                AppCore.Analytics.TrackerId = AppCore.CurrentAppInfo.GATrackingIDAndroid;
                CheckCacheDisabled();
                if (AppCore.IsMulti)
                    CheckSplashChanged();
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "UpdateAppInfo");
            }
        }

        /// <summary>
        /// Preview apps leave caching as it is. When the server turns caching off, it is disabled.
        /// When the server turns it on, caching is enabled only if the user preference
        /// "cache.user.enabled" (default true) is true, and otherwise left unchanged.
        /// </summary>
        private static void CheckCacheDisabled()
        {
            if (AppCore.IsPreviewApp)
            {
                return;
            }

            if (!AppCore.CurrentAppInfo.CacheEnabledAndroid)
            {
                Cache.Instance.DisableCaching();
            }
            else
            {
                if (PersistentLayer.Instance.GetBool("cache.user.enabled", true))
                {
                    Cache.Instance.EnableCaching();
                }
            }
        }

        /// <summary>
        /// A blank tenant splash URL removes both stored splash keys. Any other URL that differs
        /// from the stored one, including when none is stored yet, schedules a splash download for
        /// the tenant.
        /// </summary>
        private static void CheckSplashChanged()
        {
            var tenant = AppCore.TenantDB.CurrentTenant;
            if (tenant == null)
                return;
            if (string.IsNullOrWhiteSpace(tenant.SplashUrl))
            {
                PersistentLayer.Instance.Edit().RemoveKey("current_splash_url").RemoveKey("tenant_splash_Location").Commit();
                return;
            }
            string current = PersistentLayer.Instance.GetString("current_splash_url", null);
            if (current != tenant.SplashUrl)
                AppCore.TenantDB.ScheduleDownloadSplash(tenant);
        }

        #endregion

        /// <summary>
        /// Pinch zoom is enabled but the on-screen zoom buttons are hidden. The client and the
        /// WebView start from the network state read in OnCreate.
        /// </summary>
        private void SetupWebview()
        {
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.UseWideViewPort = true;
            webView.Settings.SetGeolocationEnabled(false);
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;

            webViewClient = new InterceptingWebClient(_isOnline);
            webViewClient.PageFinished += PageLoaded;
            webViewClient.ReceivedError += PageError;
            webView.SetWebViewClient(webViewClient);
            webView.SetNetworkAvailable(_isOnline);
        }

        private void LoadDisabledPage()
        {
            if (webView == null)
                return;

            var appInfo = AppCore.CurrentAppInfo;
            // A missing DisabledUri, or one that is not absolute (for example a relative path like
            // "disabled.html"), falls back to the page bundled in the APK.
            if (string.IsNullOrWhiteSpace(appInfo.DisabledUri) || !System.Uri.IsWellFormedUriString(appInfo.DisabledUri, UriKind.Absolute))
            {
                LoadAPKDisabledPage();
                return;
            }
            webView.LoadUrl(appInfo.DisabledUri);
        }

        private void LoadAPKDisabledPage()
        {
            webView.LoadUrl(APK_DISABLED_PAGE);
        }

        /// <summary>
        /// If any page other than the bundled one fails, the bundled page is tried next. If the
        /// bundled page itself fails, inline HTML is shown instead of loading another URL.
        /// </summary>
        private void PageError(object sender, WebViewErrorEventArgs e)
        {
            if (e.FailingUrl != APK_DISABLED_PAGE)
            {
                LoadAPKDisabledPage();
                return;
            }
            webView.LoadData("<!DOCTYPE html><html><head><title>ERROR</title></head><body><h2>Disabled</h2>This app has been disabled. Please contact support for more information.<br/>There was an error loading the normal disabled message.</body></html>", "text/html", "utf-8");
        }

        private async void PageLoaded(object sender, WebViewLoadedEventArgs e)
        {
            // Nothing happens when offline or when the load produced no cache requests.
            if (!_isOnline || e.CacheRequest == null || e.CacheRequest.Count == 0)
                return;

            try
            {
                TraceLog.Verbose(TAG, "Adding/Updating {0} cache entries", e.CacheRequest.Count);

                // ConfigureAwait(false) lets the rest of the method run off the UI thread, which
                // is fine because only logging follows.
                await Cache.Instance.ExecuteUpdates(e.CacheRequest).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                //assume this is intentional.
            }
            catch (AggregateException)
            {
                TraceLog.Error(TAG, "Errors occurred updating the cache");

            }
            catch (Exception ex)
            {
                TraceLog.Error(TAG, "Exception updating cache: {0} - {1}", ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// This is the IConnectivityListener callback. The null check covers calls that arrive
        /// after OnDestroy has cleared webView.
        /// </summary>
        public void ConnectivityChanged(bool isAvailable)
        {
            _isOnline = isAvailable;
            if (webView != null)
            {
                webView.SetNetworkAvailable(isAvailable);
            }
        }
    }
}
