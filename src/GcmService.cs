using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Support.V4.Content;
using WindowsAzure.Messaging;
using Gcm.Client;
using Newtonsoft.Json;
using ME.Leolin.Shortcutbadger;

namespace GaldaLin.TouchApp.Viewer.Android
{
    [Service] // Must use the service tag
    public class GcmService : Gcm.Client.GcmServiceBase
    {
        private const string TAG = "GCMService";
        private static readonly TimeSpan GCM_REGISTRATION_LENGTH = TimeSpan.FromDays(7); // https://developers.google.com/cloud-messaging/gcm#gcm-reg
        public const string PREF_FILE = "gcm_azure";

        const string KEY_TAGS = "tags";
        const string KEY_NEXT_REGISTRATION = "next_registration";

        public GcmService()
        {
            AppInfo app = AppCore.BundleAppInfo;
            if (app == null)
                return;
            if (string.IsNullOrWhiteSpace(app.GProjectNumber) || string.IsNullOrWhiteSpace(app.AzureConnectionString))
                return;
            SenderIds = new string[] { app.GProjectNumber };
        }

        #region Registration

        internal static Task RegisterGCMAsync(Context context)
        {
            return Task.Run(() => RegisterGCM(context));
        }

        internal static void RegisterGCM(Context context)
        {
            if (!GDHelper.IsAuthorized)
                return;

            AppInfo app = AppCore.BundleAppInfo;
            if (app == null)
            {
                TraceLog.Warn(TAG, "Could not retrieve APK AppInfo, not registering");
                return;
            }
            if (string.IsNullOrWhiteSpace(app.GProjectNumber)
                || string.IsNullOrWhiteSpace(app.AzureConnectionString))
            {
                TraceLog.Verbose(TAG, "App is not setup for Push Notifications");
                return;
            }
            DateTime expires = PersistentLayer.Instance.GetDateTime(KEY_NEXT_REGISTRATION, DateTime.MinValue);
            bool expired = expires < DateTime.UtcNow;
            if (!expired
                && GcmClient.IsRegistered(context)
                && GcmClient.IsRegisteredOnServer(context))
            {
                return;
            }
            try
            {
                GcmClient.CheckDevice(context);
                GcmClient.CheckManifest(context);
            }
            catch
            {
                TraceLog.Warn(TAG, "Device or manifest not setup for push notifications, not registering with Azure");
                return;
            }
            TraceLog.Debug(TAG, "Registering with GCM");
            GcmClient.Register(context, new string[] { app.GProjectNumber });
        }

        internal static Task RegisterAzureAsync(Context context, IEnumerable<string> tags = null)
        {
            return Task.Run(() => RegisterAzure(context, tags));
        }

        internal static void RegisterAzure(Context context, IEnumerable<string> tags = null)
        {
            if (!GDHelper.IsAuthorized)
                return;

            AppInfo app = AppCore.BundleAppInfo;
            if (app == null)
                return;
            if (string.IsNullOrWhiteSpace(app.GProjectNumber)
                || string.IsNullOrWhiteSpace(app.AzureConnectionString))
            {
                return;
            }
            string[] tagsOut = null;
            if (tags != null)
            {
                PersistentLayer.Instance.Edit().PutStringSet(KEY_TAGS, tags.Distinct().ToList()).Commit();
                tagsOut = tags.Distinct().ToArray();
            }
            else
            {
                var prevTags = PersistentLayer.Instance.GetStringSet(KEY_TAGS, null);
                if (prevTags != null)
                    tagsOut = prevTags.Distinct().ToArray();
            }

            var gcmReg = GcmClient.GetRegistrationId(context);
            if (string.IsNullOrWhiteSpace(gcmReg))
                return;
            try
            {
                var hub = new NotificationHub(app.AzureHubPath, app.AzureConnectionString, context);
                if (tagsOut == null || tagsOut.Length == 0)
                    hub.Register(gcmReg, new string[0]);
                else
                    hub.Register(gcmReg, tagsOut);
                GcmClient.SetRegisteredOnServer(context, true);
            }
            catch (System.Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "RegisterAzure");
                AppCore.Analytics.SendError(string.Format("Azure Push Notification registration error: {0}", ex.GetType().Name), false);
            }
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            if (!GDHelper.IsAuthorized)
                return;

            var etaReg = DateTime.UtcNow.Add(GCM_REGISTRATION_LENGTH);
            PersistentLayer.Instance.Edit().PutDateTime(KEY_NEXT_REGISTRATION, etaReg).Commit();
            GcmClient.SetRegisteredOnServer(context, false);
            RegisterAzure(context);
        }
        #endregion

        protected override void OnMessage(Context context, Intent intent)
        {
            if (AppCore.IsDisabled)
                return;

            AppCore.PushLogDB.ResetRefreshTimeout();
            customNotification(context, intent);
        }

        async void customNotification(Context context, Intent intent)
        {
            var extras = intent.Extras;
            if (extras == null)
            {
                return;
            }
            int pid;
            int.TryParse(extras.GetString("id", "-1"), out pid);

            string message;
            string geo = extras.GetString("geo", null);
            if (geo != null)
            {
                try
                {
                    var geoData = GeoPushData.FromJson(geo);
                    if (!CheckGeo(context, geoData))
                    {
                        return;
                    }
                    AppCore.Analytics.SendEvent("Push", "Geo Radius", pid.ToString());

                    message = geoData.Message;
                }
                catch (JsonException)
                {
                    TraceLog.Warn(TAG, "Error deserializing GeoPush data, ignoring push");
                    return;
                }
            }
            else
            {
                message = extras.GetString("msg", null);
            }
            if (message == null)
            {
                return;
            }

            var extUrl = extras.GetString("exturl", null);
            if (extUrl != null)
            {
                extUrl = extUrl.ToLowerInvariant();
            }
            var title = extras.GetString("title", null);
            if (title == null)
                title = context.GetString(Resource.String.app_name);
            var ticker = extras.GetString("ticker", message);

            PendingIntent pendingIntent;
            Intent myIntent;
            if (pid > 0)
            {
                var taskStackBuilder = TaskStackBuilder.Create(context);
                myIntent = new Intent(context, typeof(PushLogDetailsActivity));
                myIntent.PutExtra("id", pid);
                taskStackBuilder.AddNextIntentWithParentStack(myIntent);
                var intents = taskStackBuilder.GetIntents();
                intents[0].SetFlags(ActivityFlags.TaskOnHome | ActivityFlags.ClearTop | ActivityFlags.NewTask);
                pendingIntent = PendingIntent.GetActivities(context, 0, intents, PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                string msgUrl = extras.GetString("url", null);
                myIntent = new Intent(context, typeof(MainActivity));
                if (msgUrl != null)
                {
                    if (!System.Uri.IsWellFormedUriString(msgUrl, UriKind.Absolute))
                    {
                        TraceLog.Warn(TAG, "Push notification url '{0}' is not well formed, notification will only open the application", msgUrl);
                    }
                    else
                    {
                        myIntent.PutExtra("url", msgUrl);
                        if(extUrl == "true")
                        {
                            myIntent.PutExtra("exturl", true);
                        }
                    }

                }
                myIntent.SetFlags(ActivityFlags.TaskOnHome | ActivityFlags.ClearTop | ActivityFlags.NewTask);
                pendingIntent = PendingIntent.GetActivity(context, 0, myIntent, PendingIntentFlags.CancelCurrent);
            }

            var builder = new global::Android.App.Notification.Builder(context)
                .SetSmallIcon(global::Android.Resource.Drawable.StatNotifyChat)
#if FLAG_ASSET
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ic_launcher))
#else
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon))
#endif
                .SetContentTitle(title)
                .SetContentText(message)
                .SetTicker(ticker)
                .SetAutoCancel(true)
                .SetDefaults(global::Android.App.NotificationDefaults.Sound)
                .SetContentIntent(pendingIntent);

            var style = new global::Android.App.Notification.InboxStyle();
            style.SetBigContentTitle(title);
            const int lineChars = 40;
            var words = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            foreach (var word in words)
            {
                if (sb.Length + word.Length > lineChars)
                {
                    style.AddLine(sb.ToString());
                    sb.Clear();
                }
                sb.Append(word).Append(' ');
            }
            if (sb.Length > 0)
                style.AddLine(sb.ToString());

            builder.SetStyle(style);
            var notification = builder.Build();

            try
            {
                if (pid > 0)
                {
                    await AppCore.PushLogDB.FetchLogAsync(pid);
                }
            }
            catch (System.Exception ex)
            {
                TraceLog.Error(TAG, "ERROR fetching the notification log from the server - {0} {1}", ex.GetType().Name, ex.Message);
            }

            var count = AppCore.PushLogDB.GetNewLogCount();

            TraceLog.Debug(TAG, "Setting Badge Number {0}", count);
            ShortcutBadger.ApplyCount(context, count);

            var nm = context.GetSystemService(NotificationService) as NotificationManager;
            nm.Notify(1, notification);
            AppCore.Analytics.SendEvent("Push", "Recieved Push", pid.ToString());
        }

        protected override void OnError(Context context, string errorId)
        {
            TraceLog.Warn(TAG, "Error: {0}", errorId);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
 
        }

        private static bool CheckGeo(Context context, GeoPushData geo)
        {
            if (string.IsNullOrWhiteSpace(geo.Message))
                return false;
            double lat1 = geo.Latitude;
            double lon1 = geo.Longitude;

            const double Re = 6371;      // earth's mean radius in km
            const double torad = 0.01745329251;    // convert to radians
            if (ContextCompat.CheckSelfPermission(context, global::Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted
                && ContextCompat.CheckSelfPermission(context, global::Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                TraceLog.Info(TAG, "Location permissions are not enabled, ignoring geo push");
                return false;
            }
            var locMan = (LocationManager)context.GetSystemService(Context.LocationService);
            var bestProvider = locMan.GetBestProvider(new Criteria(), true);
            if (bestProvider == null)
                return false;
            global::Android.Locations.Location loc = locMan.GetLastKnownLocation(bestProvider);
            if (loc == null)
                return false;
            var lat2 = loc.Latitude;
            var lon2 = loc.Longitude;
            double radDist = geo.Radius / Re;
            double reachLimit = System.Math.Cos(radDist);
            double value = System.Math.Sin(lat1 * torad) * System.Math.Sin(lat2 * torad)
                    + System.Math.Cos(lat1 * torad) * System.Math.Cos(lat2 * torad) * System.Math.Cos((lon2 - lon1) * torad);

            return reachLimit < value;
        }
    }
}
