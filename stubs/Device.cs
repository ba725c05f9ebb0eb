// Stand-in for the device's shell: runs each host command on the app's main thread.
using Android.Locations;
using Android.Support.V7.App;
using Gcm.Client;
using SecureContainer;

namespace Android.App;

public static class Device
{
    // Extras are key=value words; a value may be quoted with " or '.
    public static void Run(string line)
    {
        Log.Info("Device", line);
        var words = line.Split(' ');
        var extras = Regex.Matches(line, @"(\w+)=(?:""([^""]*)""|'([^']*)'|(\S*))").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value);
        Action command = words[0] switch
        {
            "signin" => () => Session.IsAuthorized = true,
            "start" => () => Start(words[1], extras),
            "push" => () => GcmClient.Deliver(Application.Context, extras),
            "network" => () => Network(words[1] == "on"),
            "location" => () => LocationManager.Last = new Location { Latitude = double.Parse(words[1]), Longitude = double.Parse(words[2]) },
            "back" => () => Activity.Top?.OnBackPressed(),
            "up" => () => (Activity.Top as AppCompatActivity)?.OnSupportNavigateUp(),
            "tap" => () => NotificationManager.Last?.Intent.Send(),
            "click" => () => Activity.Top.Views[words[1]].PerformClick(),
            _ => throw new ArgumentException(line)
        };
        Looper.MainLooper.Run(command);
    }

    static void Start(string activity, Dictionary<string, string> extras)
    {
        var intent = new Intent(null, Application.App.GetTypes().First(t => t.Name == activity));
        foreach (var pair in extras)
            intent.PutExtra(pair.Key, int.TryParse(pair.Value, out var i) ? i : bool.TryParse(pair.Value, out var b) ? b : pair.Value);
        Application.Context.StartActivity(intent);
    }

    static void Network(bool on)
    {
        ConnectivityManager.Online = on;
        Application.Context.SendBroadcast(new Intent(ConnectivityManager.ConnectivityAction));
    }

    // Clears what the device keeps between runs.
    public static void Reset()
    {
        Activity.Stack.Clear();
        Context.Receivers.Clear();
        ConnectivityManager.Online = true;
        Session.IsAuthorized = false;
    }
}
