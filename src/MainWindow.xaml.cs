/*
 * Hosts an embedded web page in a WPF window and bridges it to desktop actions: wallpaper
 * download, setting the desktop background, a favorites list, choosing a download folder and
 * installing an update. Page buttons are wired to C# handlers when each document becomes ready,
 * and a global netObject exposes favorites functions to page script. A wallpaper request reads
 * crop values from page script variables, then fetches, crops and saves the image on a
 * BackgroundWorker, and signals the page when done. Update downloads go to App.UpdatePath, block
 * window closing while in progress, and open the file and exit the app when complete.
 */
using Awesomium.Core;
using Awesomium.Windows.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace WPFAwesomium
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the browser control in code rather than XAML, gives it a session stored under
        /// App.AppDataPath with the cache cleared, and subscribes every browser, download and
        /// window event before the window loads.
        /// </summary>
        public MainWindow()
        {
            App.mainWindow = this;
            InitializeComponent();
            browser = new WebControl();
            mainGrid.Children.Add(browser);
            browser.WebSession = WebCore.CreateWebSession(App.AppDataPath, WebPreferences.Default);            
            browser.WebSession.ClearCache();
            browser.DocumentReady += browser_DocumentReady;
            browser.ContextMenuOpening+=browser_ContextMenuOpening;
            browser.ShowContextMenu+=browser_ShowContextMenu;
            browser.ShowCreatedWebView += browser_ShowCreatedWebView;
            browser.Crashed += browser_Crashed;

            // The page handlers are created once here and reused on every DocumentReady, so each
            // page load attaches the same delegate instances.
            _onSetBackground = onSetBackground;
            _onChangeDownloadPath = onChangeDownloadPath;
            _onDownload = onDownload;
            Closed += MainWindow_Closed;
            WebCore.Download+=WebCore_Download;
            WebCore.DownloadBegin += WebCore_DownloadBegin;
            Loaded += MainWindow_Loaded;
            Closing+=MainWindow_Closing;
            browser.Disposed += browser_Disposed;

            // When no shortcut file is found, the exception is swallowed and settings_path keeps
            // its empty default, which later hides the open_settings element on the page.
            try
            {
                settings_path = getControlPanelShortcutPath();
            }
            catch (DirectoryNotFoundException)
            {}

        }

        private void browser_Crashed(object sender, CrashedEventArgs e)
        {
            
        }

        private void browser_Disposed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Copies a WPF BitmapSource into a new GDI+ bitmap through unmanaged memory, treating the
        /// pixels as 32-bit premultiplied ARGB.
        /// </summary>
        public static System.Drawing.Bitmap BitmapSourceToBitmap(System.Windows.Media.Imaging.BitmapSource srs)
        {
            int width = srs.PixelWidth;
            int height = srs.PixelHeight;
            // Bytes per row: a 1920-pixel-wide, 32 bits-per-pixel source gives (32 + 7) / 8 = 4
            // bytes per pixel and a stride of 7680, so the buffer holds height * 7680 bytes.
            int stride = width * ((srs.Format.BitsPerPixel + 7) / 8);
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(height * stride);
                srs.CopyPixels(new Int32Rect(0, 0, width, height), ptr, height * stride, stride);
                using (System.Drawing.Bitmap btm = new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, ptr))
                {
                    // The bitmap built over ptr does not own that memory, so it is copied into a
                    // second Bitmap before the finally block frees ptr; the copy stays valid after
                    // the free.
                    return new System.Drawing.Bitmap(btm);
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        /// <summary>
        /// New windows requested by the page are opened through the shell, that is, in the system
        /// default browser, and never inside the app.
        /// </summary>
        void browser_ShowCreatedWebView(object sender, ShowCreatedWebViewEventArgs e)
        {
            try
            {
                // Only http and https targets are passed on; any other scheme is ignored, and a
                // failure to start the process is swallowed.
                if (e.TargetURL.Scheme != Uri.UriSchemeHttp && e.TargetURL.Scheme != Uri.UriSchemeHttps)
                {
                    return;
                }
                Process newWindowProcess = new Process
                    {
                        StartInfo =
                        {
                            FileName = e.TargetURL.ToString(), UseShellExecute = true
                        }
                    };
                newWindowProcess.Start();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Marking the event handled stops the browser's own context menu from appearing.
        /// </summary>
        void browser_ShowContextMenu(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Also blocks the WPF-level context menu, so right-clicking the page shows no menu at all.
        /// </summary>
        private void browser_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Closing is cancelled while an update download is in progress; updateDownloading is set
        /// in WebCore_DownloadBegin.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = updateDownloading ;
        }
        /// <summary>
        /// A hidden window reloads its page, ignoring the cache, before it is restored and shown
        /// again.
        /// </summary>
        private void ShowFromTray(object sender, EventArgs e)
        {
            if (Visibility == Visibility.Hidden)
            {
                browser.Reload(true);
            }
            WindowState = WindowState.Normal;
            Show();
        }

        /// <summary>
        /// Handles downloads started by the page, which are treated as the app update. If the
        /// browser has already been disposed, the app restarts instead.
        /// </summary>
        private void WebCore_Download(object sender, DownloadEventArgs e)
        {
            if (browser.IsDisposed)
            {
                App.CurrentObject.restart();
                return;
            }
            // Handling the event and setting SelectedFile saves the download to App.UpdatePath
            // without showing a save dialog.
            e.Handled = true;
            e.SelectedFile = App.UpdatePath;

            // Swaps the new_version element for the downloading element, so the page shows
            // download progress in place of the update notice.
            JSObject window = (JSObject)browser.ExecuteJavascriptWithResult("window");
            dynamic document = (JSObject)window["document"];

            var version_span = document.getElementById("new_version");
            var down_span = document.getElementById("downloading");

            version_span.style.display = "none";
            down_span.style.display = "block";
        }

        private int eCount;
        private JSFunctionAsyncHandler _onSetBackground;
        private JSFunctionAsyncHandler _onChangeDownloadPath;
        private JSFunctionAsyncHandler _onDownload;

        private NotifyIcon nIcon;
        
        private ContextMenu cMenu;
        private bool TrueExit = false;
        /// <summary>
        /// Set to true only in WebCore_DownloadBegin; MainWindow_Closing reads it to stop the
        /// window from closing.
        /// </summary>
        public bool updateDownloading = false;
        // Awesomium Control on Window
        public WebControl browser;

        private void onDownload(JSValue[] arguments)
        {
            prepareForDownload(setWallOption.actionType.download);
        }
        private void onSetBackground(JSValue[] arguments)
        {
            prepareForDownload(setWallOption.actionType.set);
        }
        /// <summary>
        /// Reads the page's image size, visible display size and pan offsets from global script
        /// variables and turns them into fractions of the full image. The selected id goes with
        /// them to a BackgroundWorker, which keeps the HTTP fetch and image work off the UI thread.
        /// </summary>
        private void prepareForDownload(setWallOption.actionType actionType){
            int bg_width = (int)browser.ExecuteJavascriptWithResult("bg_width");
            int bg_height = (int)browser.ExecuteJavascriptWithResult("bg_height");
            int display_width = (int)browser.ExecuteJavascriptWithResult("display_width");
            int display_height = (int)browser.ExecuteJavascriptWithResult("display_height");
            int difX = (int)browser.ExecuteJavascriptWithResult("difX");
            int difY = (int)browser.ExecuteJavascriptWithResult("difY");
            // Fractions of the image: bg_width 2000 with difX -200 gives offx 0.1, and
            // display_width 1500 gives width 0.75. The absolute value makes the offset positive
            // whichever way the page reports the pan.
            float offx = (float)Math.Abs(difX) / bg_width;
            float offy = (float)Math.Abs(difY) / bg_height;
            float width = (float)display_width / bg_width;
            float height = (float)display_height / bg_height;
            string id = (string)browser.ExecuteJavascriptWithResult("selectedWallid");

            BackgroundWorker BW = new BackgroundWorker();
            BW.DoWork+=BW_DoWork;
            BW.RunWorkerCompleted+=BW_RunWorkerCompleted;
            BW.RunWorkerAsync(new setWallOption()
                {
                    action = actionType,
                    id = id,
                    xOffset = offx,
                    yOffset = offy,
                    Width = width,
                    Height = height
                });
        }

        /// <summary>
        /// appDone is set before the error check, so the page is released even when the work
        /// failed. clearScreen runs only on success, with the argument 1 for a plain download.
        /// </summary>
        private void BW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            browser.ExecuteJavascript("appDone=true");
            if (e.Error != null)
            {
                return;
            }
            setWallOption.actionType action = (e.Result as setWallOption).action;
            if (action == setWallOption.actionType.set)
            {
                browser.ExecuteJavascript("clearScreen()");
            }
            else
            {
                browser.ExecuteJavascript("clearScreen(1)");
            }
        }

        /// <summary>
        /// Passes the option object through as the result so that RunWorkerCompleted can tell which
        /// action finished.
        /// </summary>
        private void BW_DoWork(object sender, DoWorkEventArgs e)
        {
            DownloadWallpaper(e.Argument);
            e.Result = e.Argument;
        }


        /// <summary>
        /// Runs on the worker thread. Any exception thrown here reaches RunWorkerCompleted as
        /// e.Error.
        /// </summary>
        private void DownloadWallpaper(object objOption)
        {
            setWallOption option = objOption as setWallOption;
            var id = option.id;
            HttpWebRequest myReq = WebRequest.Create(@"http://gallery-host.example/downloadimage.php?id=" + id) as HttpWebRequest;
            WebResponse myResp = myReq.GetResponse();
            // The file is named after the wallpaper id: set actions write into
            // App.WallpapersFolder, downloads into the user's chosen download path.
            string fileName = Path.Combine(App.WallpapersFolder, (id+".jpg"));
            if (option.action == setWallOption.actionType.download)
            {
                fileName = Path.Combine(App.Options.DownloadPath, (id+".jpg"));
            }
            try
            {
                resizeWallpaper(myResp.GetResponseStream(), fileName, option.xOffset, option.yOffset, option.Width, option.Height);
            }
            finally
            {
                myResp.Close();
            }
            // For set actions, every other file in the wallpapers folder is deleted, comparing
            // paths case-insensitively, so only the current wallpaper stays on disk before it is
            // applied.
            if(option.action == setWallOption.actionType.set)
            {
                string[] files = Directory.GetFiles(App.WallpapersFolder);
                foreach (string file in files)
                {
                    if (file.ToLower() != fileName.ToLower())
                    {
                        File.Delete(file);
                    }
                }
                setDesktop(fileName);
            }

        }

        /// <summary>
        /// Crops the region given by the fractional offsets and sizes, stretches it to the primary
        /// screen's pixel size and saves it as a JPEG at quality 95.
        /// </summary>
        private void resizeWallpaper(Stream inputStream, string fileName, float xOffset, float yOffset, float width, float height)
        {
            System.Drawing.Image b = System.Drawing.Image.FromStream(inputStream);
            System.Drawing.Bitmap dest;
            System.Drawing.Graphics gra;
            System.Drawing.Rectangle fromCrop;
            System.Drawing.Imaging.Encoder myEncoder;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters;
            System.Drawing.Imaging.EncoderParameter myEncoderParameter;

            System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            dest = new System.Drawing.Bitmap(rect.Width, rect.Height);
            gra = System.Drawing.Graphics.FromImage(dest);
            // Fractions become pixels: on a 4000×3000 image, xOffset 0.1 and width 0.75 give a
            // crop starting at x 400 that is 3000 pixels wide.
            fromCrop = new System.Drawing.Rectangle((int)(b.Width * xOffset), (int)(b.Height * yOffset), (int)(b.Width * width), (int)(b.Height * height));
            gra.DrawImage(b, new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), fromCrop, System.Drawing.GraphicsUnit.Pixel);
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 95L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            // GetEncoder returns null when no codec matches, and that value is passed straight to
            // Save.
            dest.Save(fileName, GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg), myEncoderParameters);
            gra.Dispose();
            dest.Dispose();
            b.Dispose();
        }

        /// <summary>
        /// Scans the installed GDI+ codecs for the first one whose FormatID matches the format's
        /// Guid.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }


        /// <summary>
        /// Registers the running executable under the current user's Run key, in quotes, so it
        /// starts at logon. Any failure is ignored.
        /// </summary>
        private void setAutorun()
        {
            try
            {
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // CodeBase is a file URI, so the path is unescaped and its forward slashes are
                // turned into backslashes to form a Windows file path.
                string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                System.UriBuilder uri = new System.UriBuilder(path);
                path = System.Uri.UnescapeDataString(uri.Path);
                path = path.Replace("/", "\\");
                key.SetValue("Wallpapers Bot", "\"" + path + "\"");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the wallpaper style values under the user's desktop registry key and closes it
        /// before making the user32 call with the image path.
        /// </summary>
        private void setDesktop(string path)
        {
            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", true);
            key.SetValue(@"WallpaperStyle", 1.ToString());
            key.SetValue(@"TileWallpaper", 0.ToString());
            key.Close();
            // The flags combined here are passed as fuWinIni.
            SystemParametersInfo(20, 0, path, 0x01 | 0x02);
        }

        private string settings_path = "";

        public string startUrl = "http://gallery-host.example/wallpapers.php?action=start";
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// Bound to the set_download_path button. When the folder dialog returns OK, the new path
        /// is stored in App.Options, shown in the page's download_path field, and saved to
        /// App.OptionsFile; cancelling changes nothing.
        /// </summary>
        private void onChangeDownloadPath(JSValue[] arguments)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = App.Options.DownloadPath;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                App.Options.DownloadPath = dialog.SelectedPath;

                JSObject window = (JSObject)browser.ExecuteJavascriptWithResult("window");
                dynamic document = (JSObject)window["document"];

                var em = document.getElementById("download_path");
                em.value = App.Options.DownloadPath;

                ClsOptions.saveData(App.Options, App.OptionsFile);
            }
        }

        /// <summary>
        /// Navigation starts only once the window is loaded. The window is then sized to the
        /// primary screen's working area, with a 20-pixel margin on every side.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            browser.Source = new Uri(startUrl);
            Left = Screen.PrimaryScreen.WorkingArea.Left + 20;
            Top = Screen.PrimaryScreen.WorkingArea.Top + 20;
            Width = Screen.PrimaryScreen.WorkingArea.Width - 40;
            Height = Screen.PrimaryScreen.WorkingArea.Height - 40;
        }

        /// <summary>
        /// Runs the wiring only when the document reaches Ready. Every page lookup and binding sits
        /// inside one try block, so a missing element or script error silently stops the remaining
        /// setup.
        /// </summary>
        private void browser_DocumentReady(object sender, DocumentReadyEventArgs e)
        {
            switch (e.ReadyState)
            {
                case DocumentReadyState.Loading:
                    break;
                case DocumentReadyState.Ready:
                    //document is ready.

                    //display version
                    try
                    {
                        JSObject window = (JSObject)browser.ExecuteJavascriptWithResult("window");
                        dynamic document = (JSObject)window["document"];

                        var version_span = document.getElementById("version_span");
                        if (version_span != null)
                        {
                            version_span.innerHTML = App.getVersion();
                        }

                        // When the app is flagged for update, clicking the page's download link
                        // starts the download that WebCore_Download and WebCore_DownloadBegin then
                        // handle.
                        var d_link = document.getElementById("download_link");
                        if (d_link != null && App.isUpdate)
                            d_link.click();

                        //ADD EVENT LISTENER FOR SET AS BACKGROUND BUTTON
                        var set_as_background = document.getElementById("set_as_background");
                        // Pages without a set_as_background element return here, so they get no
                        // handlers, no download path, no settings link and no netObject.
                        if (set_as_background == null) return;
                        set_as_background.addEventListener("click", _onSetBackground);

                        //ADD EVENT LISTENER FOR DOWNLOAD WALLPAPERS
                        var download_wallpaper = document.getElementById("download_wallpaper");
                        download_wallpaper.addEventListener("click", _onDownload);

                        var down_path = document.getElementById("download_path");
                        down_path.value = App.Options.DownloadPath;

                        //ADD EVENT LISTENER FOR DOWNLOAD DIALOG BTN
                        var par_down_dialog = document.getElementById("set_download_path");
                        par_down_dialog.addEventListener("click", _onChangeDownloadPath);

                        var open_settings = document.getElementById("open_settings");
                        // The settings link is hidden when no control panel shortcut was found at
                        // startup.
                        if (settings_path == "")
                        {
                            open_settings.style.display = "none";
                        }
                        else
                        {
                            open_settings.addEventListener("click", new JSFunctionAsyncHandler(onOpenSettings));
                        }

                        // netObject is the global script object the page calls into; which
                        // functions it gets depends on whether the favorites page is loaded.
                        var obj = browser.CreateGlobalJavascriptObject("netObject") as JSObject;

                        // The favorites page is detected by an exact query match, so any extra
                        // query parameter sends it down the other branch.
                        if (browser.Source.Query == "?action=favorites")
                        {
                            var em = document.getElementById("empty_favorites");
                            var wallpapers = document.getElementById("wallpapers");
                            string wallpapersList = "";
                            // Walks the list backwards. addToFavorites appends, so the most
                            // recently added wallpaper is listed first.
                            for (int i = App.Options.wallpapers.Count - 1; i >= 0; i--)
                            {
                                string id = App.Options.wallpapers[i];
                                wallpapersList +=
                                    "<li wallid=\"" + id + "\" class=\"thumb\"><div class=\"top_gradient\"></div><a class=\"remove_from_fav\" ></a><div class=\"overlay_bar\"></div><ul class=\"actions\"><li class=\"set_as_background\">Set as background</li><li class=\"download\">Download</li></ul><img src=\"/get_small_img.php?wid=" + id + "\" data-wallpaper-original=\"\" ></li>";
                            }
                            if (App.Options.wallpapers.Count == 0)
                            {
                                em.style.display = "block";
                            }
                            else
                            {
                                em.style.display = "none";
                            }

                            wallpapers.innerHTML = wallpapersList;
                            // Removes the id from favorites and saves. When the list becomes empty
                            // it shows the empty message through jQuery; removing the thumbnail
                            // itself is left to the page.
                            JSFunctionHandler onRemoveFromFavorites = (JSValue[] arguments) =>
                                {
                                    string id = (string)arguments[0];
                                    App.Options.wallpapers.Remove(id);
                                    ClsOptions.saveData(App.Options, null);
                                    if (App.Options.wallpapers.Count == 0)
                                    {
                                        browser.ExecuteJavascript("$(\"#empty_favorites\").show();");
                                    }
                                    return new JSValue(true);
                                };
                            obj.Bind("removeFromFavorites", onRemoveFromFavorites);
                        }
                        else
                        {
                            // Pages other than favorites get functions to add an id and to ask
                            // whether an id is already a favorite.
                            JSFunctionHandler onAddToFavorites = addToFavorites;
                            obj.Bind("addToFavorites", onAddToFavorites);
                            JSFunctionHandler isInFavorites = (JSValue[] arguments) =>
                                {
                                    string id = (string)arguments[0];
                                    return new JSValue(App.Options.wallpapers.Contains(id));
                                };
                            obj.Bind("isInFavorites", isInFavorites);
                        }
                    }
                    catch { }

                    break;
            }
        }
        /// <summary>
        /// Adding an id that is already present does nothing and skips the save, so the list holds
        /// no duplicates; it always returns true to the page.
        /// </summary>
        private JSValue addToFavorites(JSValue[] arguments)
        {
            string id = (string)arguments[0];
            if (!App.Options.wallpapers.Contains(id))
            {
                App.Options.wallpapers.Add(id);
                ClsOptions.saveData(App.Options, null);
            }
            return new JSValue(true);
        }

        void onOpenSettings(JSValue[] arguments)
        {
            Process newWindowProcess = new Process
                {
                    StartInfo =
                        {
                            UseShellExecute = true,
                            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
                            Arguments = settings_path
                        }
                };
            newWindowProcess.Start();
        }

        /// <summary>
        /// Marks an update download as running, which stops the window from closing, and subscribes
        /// to the item's progress and completion.
        /// </summary>
        void WebCore_DownloadBegin(object sender, DownloadBeginEventArgs e)
        {
            updateDownloading = true;
            var item = e.Info;
            item.Completed += downloadItem_Completed;
            item.ProgressChanged += downloadItem_ProgressChanged;
        }
        /// <summary>
        /// Shows the page's .progress element and sets its CSS width to the progress percentage,
        /// for example 42 becomes "42%". It is skipped after the browser is disposed.
        /// </summary>
        void downloadItem_ProgressChanged(object sender, CancelEventArgs e)
        {
            if (browser.IsDisposed)
            {
                return;
            }
            var item = sender as DownloadItem;
            JSObject window = (JSObject)browser.ExecuteJavascriptWithResult("window");
            dynamic document = (JSObject)window["document"];

            var em = document.querySelector(".progress");
            em.style.display = "block";
            em.style.width = item.Progress.ToString() + "%";
        }
        /// <summary>
        /// When the update finishes downloading, the file is opened and the app exits.
        /// </summary>
        void downloadItem_Completed(object sender, EventArgs e)
        {
            var item = sender as DownloadItem;
            item.OpenDownloadedFile();
            TrueExit = true;
            App.CurrentObject.exit();
        }

        /// <summary>
        /// Disposes the browser and releases WebCore memory once the window has closed, then clears
        /// the App's reference to this window.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            browser.Dispose();
            Awesomium.Core.WebCore.ReleaseMemory();
            App.mainWindow = null;
        }
        /// <summary>
        /// Looks in the user's local app data for the control panel's settings folder and returns
        /// the first subfolder path that holds the shortcut file.
        /// </summary>
        private string getControlPanelShortcutPath()
        {
            string settingsFolder = Environment.GetEnvironmentVariable("localappdata");
            settingsFolder = Path.Combine(settingsFolder, "Packages\\windows.immersivecontrolpanel_cw5n1h2txyewy\\LocalState\\Indexed\\Settings");
            if (Directory.Exists(settingsFolder))
            {
                var dirs = Directory.GetDirectories(settingsFolder);
                foreach (var dir in dirs)
                {
                    string path = Path.Combine(settingsFolder, dir);
                    path = Path.Combine(path, "AAA_SettingsGroupLockScreenPreview.settingcontent-ms");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            // Thrown when either the folder or the file is missing; the constructor catches it.
            throw new DirectoryNotFoundException();
         
        }


        /// <summary>
        /// Carries one wallpaper request from prepareForDownload to the worker. Offsets and sizes
        /// are fractions of the full image, and action picks between saving and setting the
        /// wallpaper or only downloading it.
        /// </summary>
        private class setWallOption
        {
            public string id;
            public float xOffset;
            public float yOffset;
            public float Width;
            public float Height;
            public actionType action;

            public enum actionType
            {
                set,
                download
            }
        }
    }
}
