// Stand-in of System.Device.Location: GeoCoordinateWatcher reports the position that the host's `gps LAT LNG`
// command gives, on the UI queue.
using System;
using PhoneStub;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public override string ToString() { return Latitude + "," + Longitude; }
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPosition<T> Position { get; }
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatus Status { get; }
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public GeoPositionStatus Status { get; private set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; }

        /// <summary>
        /// The accuracy argument is ignored and positions come only from the host's gps command,
        /// whereas the real watcher takes it as the accuracy it should aim for.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy accuracy) { Status = GeoPositionStatus.Disabled; }

        public void Start()
        {
            Handset.PositionFix -= Fix;
            Handset.PositionFix += Fix;
            SetStatus(GeoPositionStatus.Initializing);
        }

        public void Stop()
        {
            Handset.PositionFix -= Fix;
            SetStatus(GeoPositionStatus.Disabled);
        }

        void SetStatus(GeoPositionStatus s)
        {
            if (Status == s) return;
            Status = s;
            var h = StatusChanged;
            if (h != null) Handset.Dispatcher.Post(() => h(this, new GeoPositionStatusChangedEventArgs(s)));
        }

        void Fix(double lat, double lng)
        {
            SetStatus(GeoPositionStatus.Ready);
            Position = new GeoPosition<GeoCoordinate> { Location = new GeoCoordinate(lat, lng) };
            var p = Position;
            Handset.Dispatcher.Post(() => { if (PositionChanged != null) PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(p)); });
        }

        public void Dispose() { Stop(); }
    }
}
