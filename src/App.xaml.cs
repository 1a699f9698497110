/*
 * Runs the app as a single-instance tray program that opens its main window on demand. The
 * constructor first handles the "version" and "update" arguments, then creates the folders and a
 * named mutex. If another instance already holds the mutex, it writes a signal file and quits, and
 * the running instance polls that file once a second. Once it is the only instance, it loads
 * options, starts the web core and builds the tray icon and menu. ShowFromTray creates the window
 * lazily, exit tears everything down, and restart releases the mutex before it launches a new
 * process.
 */
namespace WPFAwesomium {
    using System;
    using System.Threading;
    using System.Windows;
    using System.IO;
    using WPFAwesomium.Properties;

    public partial class App : Application {
        public static bool WindowOpened = true;
        public static string OptionsFile;
        public static string WallpapersFolder;
        public static string DocumentFolder;
        public static string DefaultPicFolder;
        public static ClsOptions Options;
        public static string UpdatePath;
        public static string AppDataPath;
        /// <summary>
        /// Created with initiallyOwned false, so it is never acquired; its existence as a named
        /// object is what marks a running instance.
        /// </summary>
        public static Mutex mutexObj;
        public System.Windows.Forms.NotifyIcon nIcon;
        public System.Windows.Forms.ContextMenu cMenu;
        public static MainWindow mainWindow;
        public static App CurrentObject;
        /// <summary>
        /// Set by exit so that a ShowFromTray already queued, for example from the timer, returns
        /// instead of opening a window during shutdown.
        /// </summary>
        public bool isExit;
        /// <summary>
        /// Set when the process starts with the "update" argument, which is what restart passes.
        /// </summary>
        public static bool isUpdate = false;

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            MessageBox.Show(e.Exception.ToString());
        }
        public App() {
            CurrentObject = this;
            // Element 0 is the program path, so the first user argument is args[1]; it is matched
            // case-insensitively through ToLower.
            string[] args = Environment.GetCommandLineArgs();

            // Version mode shuts down before the mutex and tray icon exist, so it never counts as
            // a running instance.
            if (args.Length > 1 && args[1].ToLower() == "version") {
                Clipboard.SetDataObject(getVersion());
                MessageBox.Show(getVersion());
                Application.Current.Shutdown();
                return;
            }  

            if (args.Length > 1 && args[1].ToLower() == "update") {
                isUpdate = true;
            }
            

            // Closing windows does not end the process; the app stays in the tray until exit calls
            // Shutdown.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            string name = "WallpapersBot";

            // Grants full control to the Everyone SID so that instances running under other
            // accounts can open the same named mutex.
            var rule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            var securitySettings = new System.Security.AccessControl.MutexSecurity();
            securitySettings.AddAccessRule(rule);

            // Must run before the mutex step: it fills AppDataPath for runFile, and OptionsFile
            // and DefaultPicFolder, which readData uses.
            createFolder();
            bool createdNew;
            mutexObj = new Mutex(false, name, out createdNew, securitySettings);

            string runFile = Path.Combine(AppDataPath, "runing.txt");
            // A second instance writes exactly "run" and quits; the first instance's timer sees it
            // within about a second and shows its window.
            if (!createdNew) {
                File.WriteAllText(runFile, "run");

                Application.Current.Shutdown();
                return;
            }
            // A Forms timer raises Tick on the creating thread's message loop, so ShowFromTray
            // runs on the UI thread.
            var timer = new System.Windows.Forms.Timer { Interval = 1000 };
            timer.Tick += (sender, e) => {
                try {
                    // The file is deleted before the window is shown, so one signal opens it once.
                    // If an IOException occurs, the file stays and the next tick retries.
                    if (File.Exists(runFile) && "run" == File.ReadAllText(runFile)) {
                        File.Delete(runFile);
                        ShowFromTray(null, null);
                    }
                } catch(IOException) {
                }
            };
            timer.Start();
            
            // readData never returns null; it falls back to defaults.
            Options = ClsOptions.readData(OptionsFile);
            if (File.Exists(UpdatePath)) {
                File.Delete(UpdatePath);
            }

            Awesomium.Core.WebCore.Initialize(new Awesomium.Core.WebConfig() { UserAgent = "wallpapersbot " + getVersion() + " (" + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width.ToString() + "x" + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height.ToString() + ")" });

            nIcon = new System.Windows.Forms.NotifyIcon();
            cMenu = new System.Windows.Forms.ContextMenu();
            cMenu.MenuItems.Add("Open Wallpapers Bot", ShowFromTray).DefaultItem = true;
            cMenu.MenuItems.Add("My Favorites", (sender, e) => {
                // A fresh window gets its start address before Show, while an open one navigates
                // by setting its browser Source.
                bool isNew = mainWindow == null;
                MainWindow window = isNew ? new MainWindow() : mainWindow;
                if (isNew) {
                    window.startUrl = "http://picture-portal.example/wallpapers.php?action=favorites";
                } else {
                    window.browser.Source = new Uri("http://picture-portal.example/wallpapers.php?action=favorites");
                }
                window.WindowState = WindowState.Normal;
                window.Show();
                window.Focus();
            });
            // In a Forms ContextMenu, "-" adds a separator line.
            cMenu.MenuItems.Add("-");
            cMenu.MenuItems.Add("About", (sender, e) => {
                bool isNew = mainWindow == null;
                MainWindow window = isNew ? new MainWindow() : mainWindow;
                if (isNew) {
                    window.startUrl = "http://picture-portal.example/about.php";
                } else {
                    window.browser.Source = new Uri("http://picture-portal.example/about.php");
                }
                window.WindowState = WindowState.Normal;
                window.Show();
                window.Focus();
            });
            cMenu.MenuItems.Add("-");
            cMenu.MenuItems.Add("Exit", (sender, e) => { exit(); });
            // Only a left click opens the window; a right click shows the context menu attached
            // below.
            nIcon.MouseClick += (sender, e) => {
                if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                    ShowFromTray(sender, e);
                }
            };
            nIcon.ContextMenu = cMenu;
            nIcon.Visible = true;
            nIcon.Icon = global::WPFAwesomium.Properties.Resources.Icon1;
        }

        /// <summary>
        /// The mutex handle is closed first so that the new process, started with "update", can
        /// create the mutex instead of exiting as a second instance.
        /// </summary>
        public void restart() {
            mutexObj.Dispose();

            string appPath = System.Windows.Forms.Application.ExecutablePath;
            System.Diagnostics.Process.Start(appPath, "update");
            exit();
        }
        /// <summary>
        /// isExit is set before teardown so pending ShowFromTray calls bail out, and the icon is
        /// disposed so it does not linger in the notification area.
        /// </summary>
        public void exit() {
            isExit = true;
            nIcon.Dispose();
            Awesomium.Core.WebCore.Shutdown();
            Application.Current.Shutdown();
        }

        private static void createFolder() {
            // Personal is the user's Documents folder; CreateDirectory does nothing if the folder
            // already exists.
            DocumentFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Wallpapers Bot");

            DefaultPicFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Wallpapers Bot");
            System.IO.Directory.CreateDirectory(DocumentFolder);
            System.IO.Directory.CreateDirectory(DefaultPicFolder);

            WallpapersFolder = System.IO.Path.Combine(DocumentFolder, "Wallpapers");
            System.IO.Directory.CreateDirectory(WallpapersFolder);

            AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppDataPath = Path.Combine(AppDataPath, "Wallpapers Bot");
            System.IO.Directory.CreateDirectory(AppDataPath);

            OptionsFile = Path.Combine(AppDataPath, "options.bin");
            // Only a path in the temp folder; the constructor deletes any file found there at
            // startup.
            UpdatePath = Path.Combine(Path.GetTempPath(), "WallpapersBot Update.exe");
        }
        public static string getVersion() {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void ShowFromTray(object sender, EventArgs e) {
            // Lets queued Forms messages run first, so an Exit chosen meanwhile has set isExit
            // before the check.
            System.Windows.Forms.Application.DoEvents();
            if (isExit) {
                return;
            }

            // The window is created once and reused; startUrl is set only at creation, and later
            // calls just restore and show it.
            if (mainWindow == null) {
                mainWindow = new MainWindow();
                mainWindow.startUrl = "http://picture-portal.example/wallpapers.php";
            }

            mainWindow.WindowState = WindowState.Normal;
            mainWindow.Show();
        }
    }
}
