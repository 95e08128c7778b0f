// Stand-in for the WebView2 control and its Edge runtime (a renderer, not rebuilt here), with only
// the members DesktopContext uses. It shows the address it is at; an address typed in navigates on
// Enter as a click in the page would, and on Shift+Enter asks for a new window.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Environment
    {
        // The stand-in is always installed.
        public static string GetAvailableBrowserVersionString() => "stand-in";
    }

    public sealed class CoreWebView2NavigationStartingEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Cancel { get; set; }
    }

    public sealed class CoreWebView2NewWindowRequestedEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Handled { get; set; }
    }

    public sealed class CoreWebView2(Microsoft.Web.WebView2.WinForms.WebView2 view)
    {
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;

        public void Navigate(string uri) => view.Go(uri);

        internal void OpenWindow(string uri) => NewWindowRequested?.Invoke(this, new(uri));
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : TextBox
    {
        private Uri? source;
        public CoreWebView2? CoreWebView2 { get; private set; }
        public event EventHandler? CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;

        public Uri? Source
        {
            get => source;
            set => Go(value!.ToString());
        }

        internal void Go(string uri)
        {
            // The first navigation starts the runtime, as the real control does.
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new(this);
                CoreWebView2InitializationCompleted?.Invoke(this, EventArgs.Empty);
            }
            var args = new CoreWebView2NavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, args);
            if (!args.Cancel) source = new Uri(uri);
            Text = source?.ToString();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode != Keys.Enter) return;
            e.SuppressKeyPress = true;
            if (e.Shift) CoreWebView2?.OpenWindow(Text);
            else Go(Text);
        }
    }
}
