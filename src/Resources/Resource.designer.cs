// Written by hand, as the Android build makes it from Resources/.
namespace GaldaLin.TouchApp.Viewer.Android
{
    public class Resource
    {
        public class Drawable
        {
            public const int icon = 0x7f020000;
        }

        public class Id
        {
            public const int disabled_webView = 0x7f050000;
            public const int features_toolbar = 0x7f050001;
            public const int features_webView = 0x7f050002;
            public const int main_webView = 0x7f050003;
            public const int preview_features_button = 0x7f050004;
            public const int pushlog_text = 0x7f050005;
        }

        public class Layout
        {
            public const int ChoosePreview = 0x7f030000;
            public const int Disabled = 0x7f030001;
            public const int Features = 0x7f030002;
            public const int Main = 0x7f030003;
            public const int PushLogDetails = 0x7f030004;
        }

        public class String
        {
            public const int app_name = 0x7f040000;
        }
    }
}
