/*
 * Follows network availability and, only when it flips, passes the new state to the listener and
 * to the InterceptingWebClient, which then either serves from Cache or records requests. Changes
 * arrive from the connectivity broadcast after RegisterSelf, or through a direct call to
 * SetNetworkAvailability.
 */
using Android.Net;

namespace GaldaLin.TouchApp.Viewer.Android;

public interface IConnectivityListener
{
    void ConnectivityChanged(bool isAvailable);
}

public class ConnectivityReceiver : BroadcastReceiver
{
    private readonly IConnectivityListener listener;
    private readonly InterceptingWebClient client;
    private bool isOnline;

    public ConnectivityReceiver(bool isOnline, IConnectivityListener listener, InterceptingWebClient client)
        => (this.isOnline, this.listener, this.client) = (isOnline, listener, client);

    public override void OnReceive(Context context, Intent intent)
    {
        var activeInfo = ((ConnectivityManager)context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
        SetNetworkAvailability(activeInfo != null && activeInfo.IsConnectedOrConnecting);
    }

    public void SetNetworkAvailability(bool isAvailable)
    {
        // The constructor's isOnline is the starting point, so a broadcast that repeats the
        // current state does nothing.
        if (isAvailable == isOnline)
            return;
        isOnline = isAvailable;
        client.IsOnline = isAvailable;
        listener.ConnectivityChanged(isAvailable);
    }

    public void RegisterSelf(Context context) => context.RegisterReceiver(this, new(ConnectivityManager.ConnectivityAction));
    public void UnregisterSelf(Context context) => context.UnregisterReceiver(this);
}
