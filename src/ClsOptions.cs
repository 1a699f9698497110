/*
 * Holds the user's settings, the download folder and a list of wallpaper strings, and stores them
 * as XML through XmlSerializer. saveData replaces the whole file, and readData rebuilds the object
 * from it. Both use App.OptionsFile when no path is given, so App's folder setup must run first.
 * readData never fails to the caller: any error yields defaults pointing at App.DefaultPicFolder
 * with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.IO;

namespace WPFAwesomium {
    [Serializable]
    public class ClsOptions {
        public string DownloadPath;
        public List<string> wallpapers;

        public static void saveData(ClsOptions options, string path = null) {
            if (path == null) {
                path = App.OptionsFile;
            }
            // FileMode.Create truncates an existing file, so each save fully replaces the previous
            // contents.
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                XmlSerializer serializer = new XmlSerializer(typeof(ClsOptions));
                serializer.Serialize(file, options);
            }
        }
        public static ClsOptions readData(string path = null) {
            ClsOptions options = null;
            if (path == null) {
                path = App.OptionsFile;
            }
            try {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                    // DTDs are prohibited and no resolver is set, so the document cannot pull in
                    // external entities.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(file, settings)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(ClsOptions));
                        options = serializer.Deserialize(reader) as ClsOptions;
                    }
                }
            } catch (Exception) {
            }
            if (options == null) {
                options = new ClsOptions();
                options.DownloadPath = App.DefaultPicFolder;
                options.wallpapers = new List<string>();
            }

            return options;
        }
    }
}
