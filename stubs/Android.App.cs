// Stand-in for Android, part 4: activities and notifications.
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Graphics;

namespace Android.App;

public class ActivityAttribute : Attribute
{
    public string Label;
    public bool MainLauncher, HardwareAccelerated;
    public LaunchMode LaunchMode;
    public ConfigChanges ConfigurationChanges;
    public Type ParentActivity;
}

public class ServiceAttribute : Attribute
{
}

public class IntentFilterAttribute : Attribute
{
    public IntentFilterAttribute(string[] actions) => Actions = actions;
    public string[] Actions;
}

public class Application : Context
{
    public static Context Context { get; } = new Application();
    // The installed app: the host sets it.
    public static Assembly App;

    internal static string Path(string file) => AppContext.BaseDirectory + file;
    internal static string ResourceName(string kind, int id) => App.GetTypes().First(t => t.Name == "Resource").GetNestedType(kind)
        .GetFields().First(f => (int)f.GetValue(null) == id).Name;
}

public class Activity : Context
{
    const string TAG = "ActivityManager";
    internal static readonly List<Activity> Stack = new();
    internal static Activity Top => Stack.LastOrDefault();
    internal readonly Dictionary<string, View> Views = new();
    string layout;

    public Intent Intent { get; private set; }

    // An intent without an activity is the browser's (ACTION_VIEW).
    internal static void Launch(Intent intent)
    {
        if (intent.Component == null)
        {
            Log.Info(TAG, $"browser opens {intent.Data}");
            return;
        }
        // Here OnCreate, OnStart and OnResume run at once on the calling thread; Android runs them
        // later on the main thread and also calls OnStop on the covered activity, which this stub
        // never does.
        var activity = (Activity)Activator.CreateInstance(intent.Component);
        activity.Intent = intent;
        Top?.OnPause();
        Stack.Add(activity);
        activity.OnCreate(null);
        if (!Stack.Contains(activity))
            return;
        activity.OnStart();
        activity.OnResume();
    }

    internal static Type Parent(Type activity) => activity.GetCustomAttribute<ActivityAttribute>()?.ParentActivity;

    protected virtual void OnCreate(Bundle savedInstanceState) => Trace();
    protected virtual void OnStart() => Trace();
    protected virtual void OnResume() => Trace();
    protected virtual void OnPause() => Trace();
    protected virtual void OnDestroy() => Trace();
    void Trace([CallerMemberName] string method = null) => Log.Info(TAG, $"{GetType().Name}.{method}");
    public virtual void OnBackPressed() => Finish();

    public void Finish()
    {
        bool top = this == Top;
        if (!Stack.Remove(this))
            return;
        if (top)
            OnPause();
        OnDestroy();
        if (top)
            Top?.OnResume();
    }

    public void SetContentView(int layoutResID) => layout = File.ReadAllText(Application.Path($"Resources/layout/{Application.ResourceName("Layout", layoutResID)}.axml"));

    // Only the views whose android:id the layout holds.
    public T FindViewById<T>(int id) where T : View, new()
    {
        var name = Application.ResourceName("Id", id);
        if (!Views.ContainsKey(name) && layout.Contains($"\"@+id/{name}\""))
            Views[name] = new T { Id = name };
        return Views.GetValueOrDefault(name) as T;
    }
}

public class TaskStackBuilder
{
    readonly List<Intent> intents = new();
    public static TaskStackBuilder Create(Context context) => new();
    public Intent[] GetIntents() => intents.ToArray();

    public TaskStackBuilder AddNextIntentWithParentStack(Intent nextIntent)
    {
        intents.Add(nextIntent);
        for (var parent = Activity.Parent(nextIntent.Component); parent != null; parent = Activity.Parent(parent))
            intents.Insert(0, new Intent(null, parent));
        return this;
    }
}

[Flags]
public enum PendingIntentFlags
{
    UpdateCurrent = 0x8000000,
    CancelCurrent = 0x10000000
}

public class PendingIntent
{
    readonly Intent[] intents;
    PendingIntent(Intent[] intents) => this.intents = intents;
    /// <summary>
    /// The request code and flags are ignored here; on Android they decide whether an existing
    /// PendingIntent is matched and updated.
    /// </summary>
    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(new[] { intent });
    public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) => new(intents);
    public override string ToString() => string.Join(" > ", intents.Select(i => i.Component.Name));

    public void Send()
    {
        // Send starts every intent in turn, so each one's OnCreate runs; Android's GetActivities
        // creates only the last one at once.
        foreach (var intent in intents)
            Application.Context.StartActivity(intent);
    }
}

[Flags]
public enum NotificationDefaults
{
    Sound = 1
}

public class Notification
{
    internal string Title, Text, Ticker;
    internal PendingIntent Intent;
    internal InboxStyle Style;

    public class Builder : Notification
    {
        public Builder(Context context) { }
        /// <summary>
        /// The icon, auto-cancel and defaults are dropped in this stub; only the title, text,
        /// ticker, intent and style are kept, for the log.
        /// </summary>
        public Builder SetSmallIcon(int icon) => this;
        public Builder SetLargeIcon(Bitmap icon) => this;
        public Builder SetAutoCancel(bool autoCancel) => this;
        public Builder SetDefaults(NotificationDefaults defaults) => this;
        public Builder SetContentTitle(string title) => With(Title = title);
        public Builder SetContentText(string text) => With(Text = text);
        public Builder SetTicker(string tickerText) => With(Ticker = tickerText);
        public Builder SetContentIntent(PendingIntent intent) => With(Intent = intent);
        public Builder SetStyle(InboxStyle style) => With(Style = style);
        Builder With(object _) => this;
        public Notification Build() => this;
    }

    public class InboxStyle
    {
        internal readonly List<string> Lines = new();
        public InboxStyle SetBigContentTitle(string title) => this;

        public InboxStyle AddLine(string cs)
        {
            Lines.Add(cs);
            return this;
        }
    }
}

public class NotificationManager
{
    internal static Notification Last;

    public void Notify(int id, Notification n)
    {
        Last = n;
        Log.Info("NotificationManager", $"#{id} '{n.Title}': {n.Text} (ticker '{n.Ticker}') lines [{string.Join("|", n.Style.Lines)}] opens {n.Intent}");
    }
}
