// Stand-in of Silverlight's System.Windows element tree: DependencyObject, UIElement, FrameworkElement
// (names, DataContext inheritance and {Binding}), Application, Deployment, MessageBox. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;
using PhoneStub;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum TextWrapping { NoWrap, Wrap }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { public object OriginalSource { get; set; } }

    public class DependencyObject
    {
    }

    public partial class UIElement : DependencyObject
    {
        Visibility visibility;
        public Visibility Visibility { get { return visibility; } set { visibility = value; } }
        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;
        internal bool HasTap { get { return Tap != null; } }
        internal bool RaiseTap()
        {
            if (Tap == null) return false;
            Tap(this, new System.Windows.Input.GestureEventArgs());
            return true;
        }
    }

    public partial class FrameworkElement : UIElement
    {
        internal readonly List<KeyValuePair<PropertyInfo, string>> bindings = new List<KeyValuePair<PropertyInfo, string>>();
        internal Dictionary<string, object> names;
        object dataContext;
        bool hasDataContext;

        public string Name { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public object Tag { get; set; }
        public double Height { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        public FrameworkElement() { Height = double.NaN; }

        public object DataContext
        {
            get { return hasDataContext ? dataContext : (Parent != null ? Parent.DataContext : null); }
            // Bindings here are worked out once, when a DataContext is set or an element is
            // adopted; unlike Silverlight's one-way bindings, a later PropertyChanged on the
            // source does not update the target.
            set { dataContext = value; hasDataContext = true; ApplyBindings(); }
        }

        /// <summary>Works out every {Binding} of this element and its descendants from the inherited DataContext.</summary>
        internal void ApplyBindings()
        {
            var dc = DataContext;
            foreach (var b in bindings)
                b.Key.SetValue(this, Xaml.Convert(Binding.Eval(dc, b.Value), b.Key.PropertyType));
            foreach (var c in AllChildren())
                if (c is FrameworkElement fe && !fe.hasDataContext) fe.ApplyBindings();
        }

        internal virtual IEnumerable<object> LogicalChildren() { yield break; }
        /// <summary>Elements hung on this one from outside its content, such as a context menu.</summary>
        internal readonly List<object> extra = new List<object>();
        internal IEnumerable<object> AllChildren() { return System.Linq.Enumerable.Concat(LogicalChildren(), extra); }

        internal void Adopt(object child)
        {
            if (child is FrameworkElement fe) { fe.Parent = this; fe.ApplyBindings(); }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
                if (e.names != null) return e.names.TryGetValue(name, out var o) ? o : null;
            return null;
        }

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs()); }

        /// <summary>The value the text screen shows for this element, or null.</summary>
        internal virtual string Show() { return null; }
    }

    public class Binding
    {
        internal static object Eval(object source, string path)
        {
            if (string.IsNullOrEmpty(path) || path == ".") return source;
            foreach (var part in path.Split('.'))
            {
                if (source == null) return null;
                var p = source.GetType().GetProperty(part);
                if (p != null) { source = p.GetValue(source); continue; }
                // Falling back to a public field goes beyond Silverlight bindings, which read only
                // properties; a part matching neither gives null rather than a binding error.
                var f = source.GetType().GetField(part);
                source = f != null ? f.GetValue(source) : null;
            }
            return source;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Application
    {
        public static Application Current { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public Application() { Current = this; }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.LoadComponent(component, resourceLocator);
        }

        /// <summary>Hands an exception that escaped a handler to the app, as the phone does; unhandled, it ends the app.</summary>
        internal bool Report(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        static readonly Deployment current = new Deployment();
        public static Deployment Current { get { return current; } }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string text) { return Show(text, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            // No dialog is shown: the text is printed and an answer is read, and with OKCancel
            // only a reply of ok, in any case and with spaces trimmed, gives OK, while anything
            // else gives Cancel.
            Handset.Print("[MessageBox] " + caption + (string.IsNullOrEmpty(caption) ? "" : ": ") + text + (button == MessageBoxButton.OKCancel ? "  (OK / Cancel)" : "  (OK)"));
            var answer = Handset.Answer("ok");
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return answer.Trim().Equals("ok", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}
