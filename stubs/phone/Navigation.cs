// Stand-in of the phone's page navigation: PhoneApplicationFrame with its back stack, PhoneApplicationPage,
// NavigationService and NavigationContext. Navigate completes on the UI queue, as on the phone; a second
// Navigate before the first completes replaces it. It renders nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStub;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; }
        public object Content { get; }
        public NavigationMode NavigationMode { get; }
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode) { Uri = uri; Content = content; NavigationMode = mode; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame f) { frame = f; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public string Title { get; set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }

    public class Frame : ContentControl { }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>
    /// The back stack is private here: there is no BackStack property or RemoveBackEntry, as the
    /// phone's frame has.
    /// </summary>
    public class PhoneApplicationFrame : Frame
    {
        readonly Stack<Tuple<PhoneApplicationPage, Uri>> backStack = new Stack<Tuple<PhoneApplicationPage, Uri>>();
        Uri current;
        Uri pending;
        bool backPending;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>
        /// Always returns true and raises no Navigating event, so nothing can cancel a navigation,
        /// unlike the phone's frame, whose Navigating handlers can cancel it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            bool first = pending == null && !backPending;
            pending = source; backPending = false;
            if (first) Deployment.Current.Dispatcher.Post(Complete);
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in back stack");
            bool first = pending == null && !backPending;
            pending = null; backPending = true;
            if (first) Deployment.Current.Dispatcher.Post(Complete);
        }

        void Complete()
        {
            var old = Content as PhoneApplicationPage;
            if (backPending)
            {
                backPending = false;
                var entry = backStack.Pop();
                var e = new NavigationEventArgs(entry.Item2, entry.Item1, NavigationMode.Back);
                if (old != null) old.NavigatedFrom(e);
                Show(entry.Item1, entry.Item2, e);
                return;
            }
            var uri = pending;
            pending = null;
            if (uri == null) return;
            PhoneApplicationPage page;
            try
            {
                page = Xaml.CreatePage(uri.OriginalString.Split('?')[0]);
            }
            catch (Exception ex)
            {
                var f = new NavigationFailedEventArgs { Uri = uri, Exception = ex };
                if (NavigationFailed != null) NavigationFailed(this, f);
                // Rethrows whether or not a handler set Handled, unlike the phone, where a handled
                // NavigationFailed stops the exception.
                throw;
            }
            page.NavigationContext = new NavigationContext();
            var q = uri.OriginalString.Split(new[] { '?' }, 2);
            if (q.Length > 1)
                foreach (var kv in q[1].Split('&'))
                {
                    var p = kv.Split(new[] { '=' }, 2);
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(p[0])] = p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "";
                }
            var args = new NavigationEventArgs(uri, page, NavigationMode.New);
            if (old != null) { old.NavigatedFrom(args); backStack.Push(Tuple.Create(old, current)); }
            Show(page, uri, args);
        }

        void Show(PhoneApplicationPage page, Uri uri, NavigationEventArgs e)
        {
            page.NavigationService = new NavigationService(this);
            current = uri;
            Content = page;
            if (Navigated != null) Navigated(this, e);
            page.NavigatedTo(e);
            Screen.RaiseLoaded(page);
        }

        /// <summary>The hardware Back key: the page may cancel; on the first page the app closes.</summary>
        internal void BackKey()
        {
            var page = Content as PhoneApplicationPage;
            var e = new CancelEventArgs();
            if (page != null) page.BackKeyPress(e);
            if (e.Cancel) return;
            if (CanGoBack) GoBack(); else Handset.Exit();
        }
    }
}
