// Stand-in for Gcm.Client and Google's GCM service.
using Android;

namespace Gcm.Client;

public abstract class GcmServiceBase : Context
{
    protected string[] SenderIds;

    internal void Handle(Intent intent)
    {
        if (intent.Action == GcmClient.ActionRegistration)
            OnRegistered(this, intent.GetStringExtra("registration_id"));
        else
            OnMessage(this, intent);
    }

    protected abstract void OnMessage(Context context, Intent intent);
    protected abstract void OnRegistered(Context context, string registrationId);
    protected abstract void OnUnRegistered(Context context, string registrationId);
    protected abstract void OnError(Context context, string errorId);
}

public abstract class GcmBroadcastReceiverBase<T> : BroadcastReceiver where T : GcmServiceBase, new()
{
    public override void OnReceive(Context context, Intent intent) => new T().Handle(intent);
}

public static class GcmClient
{
    public const string ActionRegistration = "com.google.android.c2dm.intent.REGISTRATION", ActionReceive = "com.google.android.c2dm.intent.RECEIVE";
    static string registrationId = "";
    static bool registeredOnServer;

    /// <summary>
    /// Does nothing in this stub, whereas Gcm.Client throws when the device cannot use GCM.
    /// </summary>
    public static void CheckDevice(Context context) { }

    public static void CheckManifest(Context context)
    {
        if (!Manifest.Declares("com.google.android.c2dm.permission.RECEIVE") || !Application.App.GetTypes().Any(t => t.BaseType?.Name == "GcmBroadcastReceiverBase`1"))
            throw new InvalidOperationException("no GCM receive permission or receiver");
    }

    public static void Register(Context context, params string[] senderIds)
    {
        // Makes up a random ID and broadcasts it locally at once; the real client asks Google's
        // service, which sends the ID back later.
        registrationId = Guid.NewGuid().ToString("N");
        context.SendBroadcast(new Intent(ActionRegistration).PutExtra("registration_id", registrationId));
    }

    public static string GetRegistrationId(Context context) => registrationId;
    public static bool IsRegistered(Context context) => registrationId != "";
    public static bool IsRegisteredOnServer(Context context) => registeredOnServer;
    public static void SetRegisteredOnServer(Context context, bool registered) => registeredOnServer = registered;

    internal static void Deliver(Context context, Dictionary<string, string> data)
    {
        var intent = new Intent(ActionReceive);
        foreach (var pair in data)
            intent.PutExtra(pair.Key, pair.Value);
        context.SendBroadcast(intent);
    }
}
