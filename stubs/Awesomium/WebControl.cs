// Stand-in for the Awesomium browser engine, which the program uses on Windows.
// The view draws nothing and loads no page; a property keeps what is set.
using System;
using System.Windows;
using Awesomium.Core;

namespace Awesomium.Windows.Controls
{
    public class WebControl : FrameworkElement, IDisposable
    {
        public event EventHandler<DocumentReadyEventArgs> DocumentReady;
        public event EventHandler<ContextMenuEventArgs> ShowContextMenu;
        public event EventHandler<ShowCreatedWebViewEventArgs> ShowCreatedWebView;
        public event EventHandler<CrashedEventArgs> Crashed;
        public event EventHandler Disposed;

        public WebSession WebSession { get; set; }
        public Uri Source { get; set; }
        public bool IsDisposed { get; private set; }

        public void Reload(bool ignoreCache)
        {
        }

        public void ExecuteJavascript(string script)
        {
        }

        public JSValue ExecuteJavascriptWithResult(string script)
        {
            return new JSValue();
        }

        public JSObject CreateGlobalJavascriptObject(string name)
        {
            return new JSObject();
        }

        public void Dispose()
        {
            IsDisposed = true;
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }
    }
}
