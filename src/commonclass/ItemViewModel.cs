using System.ComponentModel;

namespace mibeRio.commonClass
{
    /// <summary>
    /// One row of a list page: six text lines that the row templates bind to. It is also kept in
    /// Settings.updateNode, so it stays a plain serializable object.
    /// </summary>
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _lineOne, _lineTwo, _lineThree, _lineFour, _lineFive, _lineSix;

        public string LineOne { get { return _lineOne; } set { _lineOne = value; NotifyPropertyChanged("LineOne"); } }
        public string LineTwo { get { return _lineTwo; } set { _lineTwo = value; NotifyPropertyChanged("LineTwo"); } }
        public string LineThree { get { return _lineThree; } set { _lineThree = value; NotifyPropertyChanged("LineThree"); } }
        public string LineFour { get { return _lineFour; } set { _lineFour = value; NotifyPropertyChanged("LineFour"); } }
        public string LineFive { get { return _lineFive; } set { _lineFive = value; NotifyPropertyChanged("LineFive"); } }
        public string LineSix { get { return _lineSix; } set { _lineSix = value; NotifyPropertyChanged("LineSix"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A row of the query list: the six lines, LineSeven and LineEight ("Visible"/"Collapsed") for
    /// its two pictures, LineNight the path of the type icon and LineImg the record's photo.
    /// </summary>
    public class ItemViewImageModel : ItemViewModel
    {
        private string _lineSeven, _lineEight, _lineNight;
        private System.Windows.Media.Imaging.BitmapImage _lineImg;

        public string LineSeven { get { return _lineSeven; } set { _lineSeven = value; NotifyPropertyChanged("LineSeven"); } }
        public string LineEight { get { return _lineEight; } set { _lineEight = value; NotifyPropertyChanged("LineEight"); } }
        public string LineNight { get { return _lineNight; } set { _lineNight = value; NotifyPropertyChanged("LineNight"); } }
        public System.Windows.Media.Imaging.BitmapImage LineImg { get { return _lineImg; } set { _lineImg = value; NotifyPropertyChanged("LineImg"); } }
    }
}
