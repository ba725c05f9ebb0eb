// Stand-in for Android, part 1: the small namespaces.

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => AbsolutePath = path;
        public string AbsolutePath { get; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }

        internal static bool Declares(string permission) => File.ReadAllText(Application.Path("Properties/AndroidManifest.xml")).Contains($"\"{permission}\"");
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int StatNotifyChat = 17301648;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Verbose(string tag, string msg) => Console.WriteLine($"V/{tag}: {msg}");
        public static void Debug(string tag, string msg) => Console.WriteLine($"D/{tag}: {msg}");
        public static void Info(string tag, string msg) => Console.WriteLine($"I/{tag}: {msg}");
        public static void Warn(string tag, string msg) => Console.WriteLine($"W/{tag}: {msg}");
        public static void Error(string tag, string msg) => Console.WriteLine($"E/{tag}: {msg}");
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new();
        public string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v as string : defaultValue;
    }

    // The main thread: runs posted work until the app's async void work ends.
    public class Looper : SynchronizationContext
    {
        public static readonly Looper MainLooper = new();
        readonly BlockingCollection<Action> queue = new();
        int pending;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref pending);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref pending);
            queue.Add(() => { });
        }

        internal void Run(Action work)
        {
            SetSynchronizationContext(this);
            work();
            while (pending > 0 || queue.Count > 0)
                queue.Take()();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) => this.text = text;
        public static Uri Parse(string uriString) => new(uriString);
        public override string ToString() => text;
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Always true in this stub; connectivity is switched only through
        /// ConnectivityManager.Online, which decides whether ActiveNetworkInfo is null.
        /// </summary>
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        internal static bool Online = true;
        public NetworkInfo ActiveNetworkInfo => Online ? new() : null;
    }
}

namespace Android.Locations
{
    public class Criteria
    {
    }

    public class Location
    {
        public double Latitude, Longitude;
    }

    public class LocationManager
    {
        internal static Location Last;
        /// <summary>
        /// Always "gps", whatever the criteria or enabledOnly; Android picks among the providers
        /// present and may return null.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";
        public Location GetLastKnownLocation(string provider) => Last;
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id) => new();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Views
{
    public class View
    {
        internal string Id;
        public event EventHandler Click;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        /// <summary>
        /// Text can only be set here, and setting it only logs the value; Android's TextView also
        /// lets it be read and draws it.
        /// </summary>
        public string Text { set => Log.Info("View", $"{Id} shows '{value}'"); }
    }

    public class Button : TextView
    {
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Granted whenever the manifest declares the permission; on Android 6 and later, a
        /// dangerous permission such as location also needs the user's runtime grant.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Manifest.Declares(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : View
    {
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar
    {
        internal bool HomeAsUp;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Log.Info("ActionBar", $"home as up: {HomeAsUp = showHomeAsUp}");
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Widget.Toolbar toolbar) => SupportActionBar = new();

        // Up finishes this one and returns to its [Activity]'s ParentActivity.
        public virtual bool OnSupportNavigateUp()
        {
            var parent = Parent(GetType());
            if (parent == null || SupportActionBar?.HomeAsUp != true)
                return false;
            Finish();
            if (Top?.GetType() != parent)
                StartActivity(parent);
            return true;
        }
    }
}
