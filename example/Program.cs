// The Android host: one command a line from standard input, as from a device's shell.
using Android.App;

Application.App = typeof(GaldaLin.TouchApp.Viewer.Android.MainActivity).Assembly;
for (string line; (line = Console.ReadLine()) != null && line != "quit";)
{
    try
    {
        Device.Run(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("E/AndroidRuntime: " + e.GetBaseException().Message);
    }
}
