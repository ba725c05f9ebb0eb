// Stand-in for the device's shell: the host's commands, one a line, each run on the app's main thread.
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Locations;
using Android.Support.V7.App;
using Gcm.Client;
using SecureContainer;

namespace Android.App;

public static class Device
{
    public static void Run(string line)
    {
        Log.Info("Device", line);
        var words = line.Split(' ');
        var extras = Regex.Matches(line, @"(\w+)=(?:""([^""]*)""|'([^']*)'|(\S*))").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value);
        Looper.MainLooper.Run(() => Do(words[0], words.ElementAtOrDefault(1), words.ElementAtOrDefault(2), extras));
    }

    // Clears what the device keeps between runs: screens, receivers, network, location, sign-in, GCM.
    public static void Reset()
    {
        Activity.Stack.Clear();
        Context.Receivers.Clear();
        NotificationManager.Last = null;
        ConnectivityManager.Online = true;
        LocationManager.Last = null;
        Session.IsAuthorized = false;
        GcmClient.Reset();
    }

    static void Do(string command, string arg1, string arg2, Dictionary<string, string> extras)
    {
        var context = Application.Context;
        switch (command)
        {
            case "signin":
                Session.IsAuthorized = true;
                break;
            case "start":
                var intent = new Intent(context, Application.App.GetTypes().First(t => t.Name == arg1));
                foreach (var pair in extras)
                    intent.PutExtra(pair.Key, int.TryParse(pair.Value, out var i) ? i : bool.TryParse(pair.Value, out var b) ? b : pair.Value);
                context.StartActivity(intent);
                break;
            case "push":
                GcmClient.Deliver(context, extras);
                break;
            case "network":
                ConnectivityManager.Online = arg1 == "on";
                context.SendBroadcast(new Intent(ConnectivityManager.ConnectivityAction));
                break;
            case "location":
                LocationManager.Last = new Location { Latitude = double.Parse(arg1, CultureInfo.InvariantCulture), Longitude = double.Parse(arg2, CultureInfo.InvariantCulture) };
                break;
            case "back":
                Activity.Top?.OnBackPressed();
                break;
            case "up":
                (Activity.Top as AppCompatActivity)?.OnSupportNavigateUp();
                break;
            case "tap":
                NotificationManager.Last?.Intent.Send();
                break;
            case "click":
                Activity.Top.Views[arg1].PerformClick();
                break;
            default:
                throw new ArgumentException("unknown command: " + command);
        }
    }
}
