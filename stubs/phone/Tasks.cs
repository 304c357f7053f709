// Stand-in of Microsoft.Phone.Tasks: the choosers and launchers. The host prints what the phone would show;
// a photo chooser or the camera takes the path of a photo file from the host's next line (empty = cancel).
using System;
using System.IO;
using PhoneStub;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
    }

    public abstract class PhotoTask
    {
        public event EventHandler<PhotoResult> Completed;
        protected abstract string What { get; }

        /// <summary>Asks the host for a photo file; the result arrives on the UI queue, as the page returns.</summary>
        public void Show()
        {
            Handset.Print("[" + What + "] photo file path (empty to cancel):");
            var path = (Handset.Answer("") ?? "").Trim();
            var result = new PhotoResult { TaskResult = TaskResult.Cancel };
            if (path.Length > 0 && File.Exists(path))
                result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)) };
            else if (path.Length > 0)
                Handset.Print("[" + What + "] no such file: " + path);
            Handset.Dispatcher.Post(() => { if (Completed != null) Completed(this, result); });
        }
    }

    public class PhotoChooserTask : PhotoTask
    {
        protected override string What { get { return "PhotoChooserTask"; } }
    }

    public class CameraCaptureTask : PhotoTask
    {
        protected override string What { get { return "CameraCaptureTask"; } }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { Handset.Print("[EmailComposeTask] to " + To + ", subject \"" + Subject + "\", body \"" + Body + "\""); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Handset.Print("[MarketplaceReviewTask] the store's review page for this app"); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { Handset.Print("[WebBrowserTask] opens the browser at " + Uri); }
    }
}
