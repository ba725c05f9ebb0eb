namespace GaldaLin.TouchApp.Viewer.Android;

public class TenantDB
{
    private const string TAG = "TenantDB";

    public Tenant CurrentTenant => AppCore.CurrentAppInfo.Tenant;

    // The splash keys are stored once the image is saved.
    public async void ScheduleDownloadSplash(Tenant tenant)
    {
        try
        {
            byte[] data = await AppCore.Http.GetByteArrayAsync(tenant.SplashUrl);
            string path = Path.Combine(Application.Context.FilesDir.AbsolutePath, "tenant_splash" + Path.GetExtension(tenant.SplashUrl));
            await File.WriteAllBytesAsync(path, data);
            PersistentLayer.Instance.Edit().PutString("current_splash_url", tenant.SplashUrl).PutString("tenant_splash_Location", path).Commit();
            TraceLog.Info(TAG, "Splash {0} saved to {1}", tenant.SplashUrl, path);
        }
        catch (Exception ex)
        {
            TraceLog.Error(TAG, "Exception downloading the splash: {0} - {1}", ex.GetType().Name, ex.Message);
        }
    }
}
