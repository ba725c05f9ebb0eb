// Stand-in for Android, part 2: contexts, intents, broadcasts.
using System.Reflection;

namespace Android.Content;

[Flags]
public enum ActivityFlags
{
    TaskOnHome = 0x4000,
    NoUserAction = 0x40000,
    ClearTop = 0x4000000,
    NewTask = 0x10000000
}

public class Context
{
    public const string ConnectivityService = "connectivity", LocationService = "location", NotificationService = "notification";
    internal static readonly List<(BroadcastReceiver Receiver, string Action)> Receivers = new();

    public Resources Resources { get; } = new();
    public AssetManager Assets { get; } = new();
    public Java.IO.File FilesDir => new(Directory.CreateDirectory(Application.Path("files")).FullName);
    public string GetString(int resId) => Regex.Match(File.ReadAllText(Application.Path("Resources/values/Strings.xml")), $"\"{Application.ResourceName("String", resId)}\">(.*)<").Groups[1].Value;
    public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    public void StartActivity(Intent intent) => Activity.Launch(intent);

    /// <summary>
    /// Any name other than connectivity or location gives a NotificationManager here; Android gives
    /// null for an unknown service name.
    /// </summary>
    public object GetSystemService(string name) => name switch
    {
        ConnectivityService => new ConnectivityManager(),
        LocationService => new Android.Locations.LocationManager(),
        _ => new NotificationManager()
    };

    public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
    {
        Receivers.Add((receiver, filter.Action));
        Log.Info("ActivityManager", "registered " + receiver.GetType().Name);
    }

    public void UnregisterReceiver(BroadcastReceiver receiver)
    {
        Receivers.RemoveAll(r => r.Receiver == receiver);
        Log.Info("ActivityManager", "unregistered " + receiver.GetType().Name);
    }

    // Registered receivers first, then the app's whose [IntentFilter] names the action.
    public void SendBroadcast(Intent intent)
    {
        // Receivers run on the caller's thread before SendBroadcast returns; Android delivers
        // broadcasts later, on the main thread.
        var targets = Receivers.Where(r => r.Action == intent.Action).Select(r => r.Receiver).Concat(Application.App.GetTypes()
            .Where(t => t.GetCustomAttribute<IntentFilterAttribute>()?.Actions.Contains(intent.Action) == true)
            .Select(t => (BroadcastReceiver)Activator.CreateInstance(t))).ToList();
        foreach (var receiver in targets)
            receiver.OnReceive(this, intent);
    }
}

public class Resources
{
}

public class AssetManager
{
    public Stream Open(string fileName) => File.OpenRead(Application.Path("Assets/" + fileName));
}

public class Intent
{
    public const string ActionView = "android.intent.action.VIEW";
    public Intent(string action, Android.Net.Uri uri = null) => (Action, Data) = (action, uri);
    public Intent(Context context, Type type) => Component = type;

    public string Action { get; }
    public Android.Net.Uri Data { get; }
    public Type Component { get; }
    public ActivityFlags Flags { get; private set; }
    public Bundle Extras { get; } = new();

    public Intent AddFlags(ActivityFlags flags) => SetFlags(Flags | flags);
    public Intent SetFlags(ActivityFlags flags) => With(Flags = flags);
    public Intent PutExtra(string name, object value) => With(Extras.Values[name] = value);
    Intent With(object _) => this;
    public string GetStringExtra(string name) => Extras.GetString(name, null);
    public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
    public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
    T Get<T>(string name, T defaultValue) => Extras.Values.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
}

public class IntentFilter
{
    public IntentFilter(string action) => Action = action;
    internal string Action { get; }
}

public abstract class BroadcastReceiver
{
    public abstract void OnReceive(Context context, Intent intent);
}
