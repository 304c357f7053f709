// Test helper: starts the app on a clean phone (empty isolated store, fresh settings) the way the host does,
// answers its dialogs from a queue, and drives its pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Controls;
using Microsoft.AspNetCore.Builder;
using Microsoft.Phone.Controls;
using MibeRio.StubServer;
using PhoneStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mibeRio.Tests
{
    public class AppDriver
    {
        static WebApplication server;
        public const string User = "demo", Password = "demo1234";

        /// <summary>The server, started once in this process; HTTP_PROXY points the app's URLs at it.</summary>
        public static Store Server
        {
            get
            {
                if (server == null)
                {
                    server = ServerHost.Start("http://127.0.0.1:0");
                    Environment.SetEnvironmentVariable("HTTP_PROXY", ServerHost.Address(server));
                }
                return ServerHost.StoreOf(server);
            }
        }

        /// <summary>The server's data as seeded.</summary>
        public static void ResetServer()
        {
            var store = Server;
            var fresh = Store.Load();
            lock (store.Sync)
            {
                store.users = fresh.users;
                store.sysLocs = fresh.sysLocs;
                store.nextUid = fresh.nextUid;
            }
        }

        /// <summary>Runs <paramref name="action"/> with the server stopped, as on a phone with no network; the same
        /// server, with the same store, answers again afterwards.</summary>
        public static void Offline(Action action)
        {
            var store = Server;
            var address = ServerHost.Address(server);
            // Off the UI thread: the phone's synchronization context would hold the server's continuations.
            var running = server;
            System.Threading.Tasks.Task.Run(() => running.StopAsync()).GetAwaiter().GetResult();
            try { action(); }
            finally
            {
                server = ServerHost.Build(new[] { "--urls", address }, store);
                System.Threading.Tasks.Task.Run(() => server.StartAsync()).GetAwaiter().GetResult();
            }
        }

        public readonly Queue<string> Answers = new Queue<string>();
        public readonly List<string> Output = new List<string>();

        /// <summary>A clean phone: no files, no settings, the app's statics as at launch.</summary>
        public static void CleanPhone()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var f in store.GetFileNames()) store.DeleteFile(f);
                foreach (var d in store.GetDirectoryNames())
                {
                    foreach (var f in store.GetFileNames(d + "/*")) store.DeleteFile(d + "/" + f);
                    store.DeleteDirectory(d);
                }
            }
            IsolatedStorageSettings.Reset();
            foreach (var f in typeof(commonClass.Settings).GetFields(BindingFlags.Static | BindingFlags.Public))
                f.FieldType.GetMethod("ForceRefresh")?.Invoke(f.GetValue(null), null);
            App.appLoaded = false;
            App.needAutoDownload = false;
            App.appLogin = "";
        }

        /// <summary>Launches the app from its manifest, as the phone does, and runs it until it is idle.</summary>
        public AppDriver Launch()
        {
            Handset.Print = Output.Add;
            Handset.ReadAnswer = () => Answers.Count > 0 ? Answers.Dequeue() : null;
            Handset.Launch(typeof(App).Assembly);
            Handset.Pump();
            return this;
        }

        /// <summary>A clean phone and a freshly seeded server, the app launched, logged in with the seed's user and
        /// downloaded: the app ends on the accounting page, as after a first login. A grade is set by the
        /// test's own call on the server's store.</summary>
        public static AppDriver LoggedIn(string grade = null)
        {
            CleanPhone();
            ResetServer();
            if (grade != null) Server.SetGrade(User, grade);
            var app = new AppDriver().Launch();
            app.Type("account", User);
            app.Type("password", Password);
            app.Tap("loginButton");
            Assert.Equal("accounting", app.Page.GetType().Name);
            return app;
        }

        /// <summary>Logged in, on the settings menu opened from the main page.</summary>
        public static AppDriver OpenSettings()
        {
            var app = LoggedIn();
            app.Back();
            app.Tap("設定");
            Assert.Equal("mibeRioSetting", app.Page.GetType().Name);
            return app;
        }

        public PhoneApplicationPage Page { get { return Handset.Page; } }
        public T Find<T>(string name) where T : class { return Screen.Find(name) as T; }
        public string ScreenText { get { return Screen.Render(); } }

        public void Tap(string target) { Assert.True(Screen.Tap(target), "nothing to tap: " + target); Handset.Pump(); }
        public void Type(string name, string text)
        {
            var e = Screen.Find(name);
            if (e is PasswordBox p) p.Password = text; else ((TextBox)e).Text = text;
            Handset.Pump();
        }
        public void Pick(string name, int index) { ((Selector)Screen.Find(name)).SelectedIndex = index; Handset.Pump(); }
        public void Back() { Handset.BackKey(); Handset.Pump(); }
        public bool Said(string text) { return Output.Any(o => o.Contains(text)); }

        public static string ReadFile(string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(name)) return null;
                using (var r = new StreamReader(store.OpenFile(name, FileMode.Open))) return r.ReadToEnd();
            }
        }

        public static T ReadJson<T>(string name)
        {
            var text = ReadFile(name);
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }
    }
}
