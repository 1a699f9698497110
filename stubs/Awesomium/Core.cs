// Stand-in for the Awesomium browser engine, which the program uses on Windows.
// It has no script engine and no network: it only lets the program's own code build and run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace Awesomium.Core
{
    public static class WebCore
    {
        public static event EventHandler<DownloadEventArgs> Download;
        public static event EventHandler<DownloadBeginEventArgs> DownloadBegin;

        /// <summary>
        /// Ignores the config, so its UserAgent has no effect, unlike Awesomium, which starts its
        /// core with these settings.
        /// </summary>
        public static void Initialize(WebConfig config)
        {
        }

        public static void Shutdown()
        {
        }

        public static void ReleaseMemory()
        {
        }

        /// <summary>
        /// Both arguments are ignored and each call gives a new empty session, whereas Awesomium
        /// keeps a session's data under dataPath.
        /// </summary>
        public static WebSession CreateWebSession(string dataPath, WebPreferences preferences)
        {
            return new WebSession();
        }
    }

    public class WebConfig
    {
        public string UserAgent { get; set; }
    }

    public class WebPreferences
    {
        public static readonly WebPreferences Default = new WebPreferences();
    }

    public class WebSession
    {
        public void ClearCache()
        {
        }
    }

    public delegate JSValue JSFunctionHandler(JSValue[] arguments);

    public delegate void JSFunctionAsyncHandler(JSValue[] arguments);

    public struct JSValue
    {
        private readonly object value;

        public JSValue(bool value)
        {
            this.value = value;
        }

        internal JSValue(object value)
        {
            this.value = value;
        }

        public static explicit operator int(JSValue jsValue)
        {
            return Convert.ToInt32(jsValue.value);
        }

        public static explicit operator string(JSValue jsValue)
        {
            return jsValue.value as string;
        }

        public static explicit operator JSObject(JSValue jsValue)
        {
            return jsValue.value as JSObject;
        }
    }

    /// <summary>
    /// A script object as a map of names to values; the page's DOM is reached through dynamic.
    /// </summary>
    public class JSObject : DynamicObject
    {
        /// <summary>
        /// No DynamicObject member is overridden, so dynamic member access throws
        /// RuntimeBinderException, unlike Awesomium's script lookup.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public JSValue this[string name]
        {
            get
            {
                object value;
                properties.TryGetValue(name, out value);
                return new JSValue(value);
            }
        }

        public void Bind(string name, JSFunctionHandler handler)
        {
            properties[name] = handler;
        }
    }

    public enum DocumentReadyState
    {
        Loading,
        Ready
    }

    public class DocumentReadyEventArgs : EventArgs
    {
        public DocumentReadyState ReadyState { get; set; }
    }

    public class ShowCreatedWebViewEventArgs : EventArgs
    {
        public Uri TargetURL { get; set; }
    }

    public class CrashedEventArgs : EventArgs
    {
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DownloadEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public string SelectedFile { get; set; }
    }

    public class DownloadBeginEventArgs : EventArgs
    {
        public DownloadItem Info { get; set; }
    }

    public class DownloadItem
    {
        public event EventHandler Completed;
        public event CancelEventHandler ProgressChanged;

        public int Progress { get; set; }

        /// <summary>
        /// Nothing is downloaded without a network, so there is no file to open.
        /// </summary>
        public void OpenDownloadedFile()
        {
        }
    }
}
