// Stand-ins for the Azure notification hub, ShortcutBadger, analytics and the secure container's sign-in.
namespace WindowsAzure.Messaging
{
    public class NotificationHub
    {
        readonly string path;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (!connectionString.Contains("Endpoint=") || !connectionString.Contains("SharedAccessKey="))
                throw new ArgumentException("bad connection string");
            path = notificationHubPath;
        }

        /// <summary>
        /// Only logs in this stub; the Azure hub client sends the registration to the hub.
        /// </summary>
        public void Register(string gcmRegistrationId, params string[] tags) => Log.Info("NotificationHub", $"{path}: registered {gcmRegistrationId} with tags [{string.Join(",", tags)}]");
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        /// <summary>
        /// Only logs here; the library sets the launcher badge.
        /// </summary>
        public static void ApplyCount(Context context, int badgeCount) => Log.Info("ShortcutBadger", $"badge {badgeCount}");
    }
}

namespace Analytics
{
    public class Tracker
    {
        public string TrackerId;
        public void SendScreenView(string screenName) => Hit("screen " + screenName);
        public void SendEvent(string category, string action, string label) => Hit($"event {category}/{action}/{label}");
        public void SendError(string description, bool fatal) => Hit("error " + description);
        void Hit(string hit) => Log.Info("Analytics", $"[{TrackerId}] {hit}");
    }
}

namespace SecureContainer
{
    public static class Session
    {
        public static bool IsAuthorized { get; internal set; }
    }
}
