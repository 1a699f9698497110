namespace WPFAwesomium.Properties {
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Art embedded in the program. Icon1.ico, the tray icon, is a blank placeholder.
    /// </summary>
    internal static class Resources {
        internal static Icon Icon1 {
            get {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("WPFAwesomium.Properties.Icon1.ico")) {
                    return new Icon(stream);
                }
            }
        }
    }
}
