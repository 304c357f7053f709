// Stand-in of Microsoft.Phone.Shell: the page's application bar and the app's lifetime service. It renders
// nothing; the host lists the bar's buttons and menu items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    /// <summary>
    /// Has no IconUri here, unlike the phone's icon button interface.
    /// </summary>
    public interface IApplicationBarIconButton : IApplicationBarMenuItem { }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        internal void RaiseClick() { if (IsEnabled && Click != null) Click(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton { }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public ApplicationBarMode Mode { get; set; }
        /// <summary>
        /// No limit here; the phone's bar throws when a fifth button is added.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised here; the phone raises them on resume and
        /// deactivation.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        public PhoneApplicationService() { Current = this; }
        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }
}
