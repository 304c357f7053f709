// Stand-in of the phone's WebBrowser control: it renders nothing and fetches nothing. It keeps the address it
// was sent to and raises Navigating, then LoadCompleted, on the UI queue.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PhoneStub;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : EventArgs
    {
        public Uri Uri { get; }
        public bool Cancel { get; set; }
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
    }

    public class WebBrowser : Control
    {
        readonly List<Uri> history = new List<Uri>();
        public Uri Source { get; set; }
        public bool IsScriptEnabled { get; set; }
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;

        public void Navigate(Uri uri)
        {
            Handset.Dispatcher.Post(() =>
            {
                var e = new NavigatingEventArgs(uri);
                if (Navigating != null) Navigating(this, e);
                if (e.Cancel) return;
                Source = uri;
                history.Add(uri);
                Handset.Print("[WebBrowser] " + uri);
                var done = new NavigationEventArgs(uri, null, NavigationMode.New);
                if (LoadCompleted != null) LoadCompleted(this, done);
            });
        }

        /// <summary>Only the page scripts the app sends, history.go(-1) and history.go(), have an effect.</summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            var script = args.Length > 0 ? args[0].Replace(" ", "") : "";
            if (script == "history.go(-1)" && history.Count > 1) { history.RemoveAt(history.Count - 1); var back = history[history.Count - 1]; history.RemoveAt(history.Count - 1); Navigate(back); }
            else if (script == "history.go()" && Source != null) { history.RemoveAt(history.Count - 1); Navigate(Source); }
            return null;
        }

        internal override string Show() { return Source == null ? "" : Source.ToString(); }
    }
}
