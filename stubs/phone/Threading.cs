// Stand-in of the phone's UI thread: System.Windows.Threading.Dispatcher, DispatcherTimer and the
// SynchronizationContext that posts WebClient completions back to the UI queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        internal Thread thread;
        internal int pendingOperations;
        internal readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

        public bool CheckAccess() { return thread == null || Thread.CurrentThread == thread; }

        public void BeginInvoke(Action a) { Post(a); }

        internal void Post(Action a)
        {
            lock (gate) { queue.Enqueue(a); Monitor.PulseAll(gate); }
        }

        /// <summary>A new start: no queued work, no timers, no outstanding operations.</summary>
        internal void Clear()
        {
            lock (gate) { queue.Clear(); pendingOperations = 0; timers.Clear(); }
        }

        internal void OperationChanged(int delta)
        {
            lock (gate) { pendingOperations += delta; Monitor.PulseAll(gate); }
        }

        /// <summary>Runs queued work and due timers once; returns false when nothing ran.</summary>
        internal bool RunOne()
        {
            Action a = null;
            lock (gate) { if (queue.Count > 0) a = queue.Dequeue(); }
            if (a == null)
            {
                foreach (var t in timers.ToArray())
                    if (t.IsEnabled && DateTime.UtcNow >= t.due) { t.due = DateTime.UtcNow + t.Interval; a = t.Fire; break; }
            }
            if (a == null) return false;
            a();
            return true;
        }

        /// <summary>True while work is queued, a web request is outstanding or a timer is running.</summary>
        internal bool Busy
        {
            get { lock (gate) return queue.Count > 0 || pendingOperations > 0 || timers.Exists(t => t.IsEnabled); }
        }

        internal void WaitForWork(int ms)
        {
            lock (gate) { if (queue.Count == 0) Monitor.Wait(gate, ms); }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            var d = Deployment.Current.Dispatcher;
            if (!d.timers.Contains(this)) d.timers.Add(this);
            due = DateTime.UtcNow + Interval;
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
            Deployment.Current.Dispatcher.timers.Remove(this);
        }

        internal void Fire() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }

    /// <summary>Counts each HTTP request in flight as an operation of the dispatcher: HttpWebRequest's Begin/End calls,
    /// unlike WebClient, start no operation on the SynchronizationContext.</summary>
    internal sealed class HttpRequestWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly Dispatcher dispatcher;
        HttpRequestWatch(Dispatcher d) { dispatcher = d; }
        internal static void Start(Dispatcher d) { DiagnosticListener.AllListeners.Subscribe(new HttpRequestWatch(d)); }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key.EndsWith(".Start", StringComparison.Ordinal)) dispatcher.OperationChanged(1);
            else if (e.Key.EndsWith(".Stop", StringComparison.Ordinal)) dispatcher.OperationChanged(-1);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>Posts to the UI queue and counts asynchronous operations (WebClient starts one per call).</summary>
    public class PhoneSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;
        public PhoneSynchronizationContext(Dispatcher d) { dispatcher = d; }
        public override void Post(SendOrPostCallback d, object state) { dispatcher.Post(() => d(state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess()) d(state);
            else { var done = new ManualResetEventSlim(); dispatcher.Post(() => { d(state); done.Set(); }); done.Wait(); }
        }
        public override void OperationStarted() { dispatcher.OperationChanged(1); }
        public override void OperationCompleted() { dispatcher.OperationChanged(-1); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
