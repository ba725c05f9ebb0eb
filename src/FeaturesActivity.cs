/*
 * Shows a demo page bundled in the app's assets in a WebView, under a toolbar whose Up button
 * returns to ChoosePreviewActivity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Android.Net;

namespace GaldaLin.TouchApp.Viewer.Android
{
    [Activity(Label = "Features", ParentActivity = typeof(ChoosePreviewActivity))]
    public class FeaturesActivity : AppCompatActivity
    {
        private const string TAG = "FeaturesActivity";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Features);

            var toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.features_toolbar);
            SetSupportActionBar(toolbar);

            // This activity handles no menu items itself, so the Up arrow relies on the
            // ParentActivity declared in the Activity attribute.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var webView = FindViewById<WebView>(Resource.Id.features_webView);
            webView.LoadUrl("file:///android_asset/Demo/home.html");
        }
    }
}
