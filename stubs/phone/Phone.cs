// Stand-in of the phone itself: it starts the app on its UI thread, pumps the UI queue, closes the app,
// and hands dialogs to the host (text out, the user's answer in). Tests set the same hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStub
{
    public static class Handset
    {
        /// <summary>Where the phone's screen and dialogs are written.</summary>
        public static Action<string> Print = Console.WriteLine;
        /// <summary>The user's next answer to a dialog or chooser; null when there is none.</summary>
        public static Func<string> ReadAnswer = () => null;
        public static bool Closed { get; private set; }
        static bool watchingHttp;

        public static Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public static string Answer(string fallback)
        {
            var a = ReadAnswer();
            if (a != null) Print("> " + a);
            return a ?? fallback;
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        public static void Init()
        {
            Dispatcher.Clear();
            PositionFix = null;
            Dispatcher.thread = Thread.CurrentThread;
            if (!watchingHttp) { watchingHttp = true; HttpRequestWatch.Start(Dispatcher); }
            SynchronizationContext.SetSynchronizationContext(new PhoneSynchronizationContext(Dispatcher));
            Closed = false;
        }

        /// <summary>What the phone does at launch: reads the manifest's start page, creates App and navigates there.</summary>
        public static Application Launch(Assembly app)
        {
            Init();
            Xaml.AppAssembly = app;
            var application = (Application)Activator.CreateInstance(app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)));
            string start;
            using (var s = app.GetManifestResourceStream("WMAppManifest.xml"))
                start = XDocument.Load(s).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            foreach (var o in application.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) o.RaiseLaunching();
            Frame.Navigate(new Uri("/" + start, UriKind.Relative));
            return application;
        }

        public static PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)Application.Current.GetType().GetProperty("RootFrame").GetValue(Application.Current); }
        }

        public static PhoneApplicationPage Page { get { return Frame.Content as PhoneApplicationPage; } }

        /// <summary>Runs the UI queue until it has been idle for a moment (no work, no web request, no timer) or the time is up.</summary>
        public static void Pump(double maxSeconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quietSince = DateTime.UtcNow;
            while (!Closed && DateTime.UtcNow < end)
            {
                bool ran;
                try { ran = Dispatcher.RunOne(); }
                catch (Exception e) { Crash(e); throw; }
                if (ran || Dispatcher.Busy) { quietSince = DateTime.UtcNow; if (!ran) Dispatcher.WaitForWork(20); continue; }
                if ((DateTime.UtcNow - quietSince).TotalMilliseconds > 150) return;
                Dispatcher.WaitForWork(20);
            }
        }

        /// <summary>Runs the UI queue for this long, whatever happens.</summary>
        public static void Wait(double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Closed && DateTime.UtcNow < end)
                if (!Dispatcher.RunOne()) Dispatcher.WaitForWork(20);
        }

        static void Crash(Exception e)
        {
            var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            if (Application.Current != null && Application.Current.Report(inner)) return;
            Print("[the app closed: unhandled " + inner.GetType().Name + ": " + inner.Message + "]");
            Closed = true;
        }

        /// <summary>Closing the app: the lifetime service's Closing, then the settings are saved.</summary>
        public static void Exit()
        {
            if (Closed) return;
            if (Application.Current != null)
                foreach (var o in Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) o.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Closed = true;
            Print("[the app closed]");
        }

        /// <summary>The hardware Back key.</summary>
        public static void BackKey() { Frame.BackKey(); }

        /// <summary>The host's gps command: a position fix for every location watcher that is started.</summary>
        public static event Action<double, double> PositionFix;
        public static void Gps(double lat, double lng) { if (PositionFix != null) PositionFix(lat, lng); }
    }
}
