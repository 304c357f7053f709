/*
 * Gives list pages rows of text that stay in step with what is shown. Every setter compares the
 * new value with the stored field and, only when they differ, stores it and calls
 * NotifyPropertyChanged with the property's own name. NotifyPropertyChanged raises PropertyChanged
 * for whatever bindings have subscribed, and does nothing when none has. ItemViewImageModel builds
 * on this with three more strings and a BitmapImage. Their setters follow the same compare, store
 * and notify order and reuse the base class's notification method.
 */
using System.ComponentModel;

namespace mibeRio.commonClass
{
    /// <summary>
    /// One row of a list page: six text lines that the row templates bind to. It is also kept in
    /// Settings.updateNode, so it stays a plain serializable object.
    /// </summary>
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _lineOne;
        private string _lineTwo;
        private string _lineThree;
        private string _lineFour;
        private string _lineFive;
        private string _lineSix;

        public string LineOne
        {
            get
            {
                return _lineOne;
            }
            set
            {
                // String inequality compares contents, so setting the same text again raises no
                // event, while null and an empty string count as different values and do notify.
                if (value != _lineOne)
                {
                    _lineOne = value;
                    // The name passed has to match the property exactly, because bindings pick out
                    // their change by name, and a wrong string would leave the row showing the old
                    // text. The field is written first so that a handler reading LineOne already
                    // sees the new value.
                    NotifyPropertyChanged("LineOne");
                }
            }
        }

        public string LineTwo
        {
            get
            {
                return _lineTwo;
            }
            set
            {
                if (value != _lineTwo)
                {
                    _lineTwo = value;
                    NotifyPropertyChanged("LineTwo");
                }
            }
        }

        public string LineThree
        {
            get
            {
                return _lineThree;
            }
            set
            {
                if (value != _lineThree)
                {
                    _lineThree = value;
                    NotifyPropertyChanged("LineThree");
                }
            }
        }

        public string LineFour
        {
            get
            {
                return _lineFour;
            }
            set
            {
                if (value != _lineFour)
                {
                    _lineFour = value;
                    NotifyPropertyChanged("LineFour");
                }
            }
        }

        public string LineFive
        {
            get
            {
                return _lineFive;
            }
            set
            {
                if (value != _lineFive)
                {
                    _lineFive = value;
                    NotifyPropertyChanged("LineFive");
                }
            }
        }

        public string LineSix
        {
            get
            {
                return _lineSix;
            }
            set
            {
                if (value != _lineSix)
                {
                    _lineSix = value;
                    NotifyPropertyChanged("LineSix");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected so that setters in derived classes such as ItemViewImageModel can raise the
        /// event under their own property names.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so one that is unsubscribed
            // on another thread between the check and the call cannot leave a null to invoke.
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
        private string _lineSeven;
        private string _lineEight;
        private string _lineNight;
        private System.Windows.Media.Imaging.BitmapImage _lineImg;

        public string LineSeven
        {
            get
            {
                return _lineSeven;
            }
            set
            {
                if (value != _lineSeven)
                {
                    _lineSeven = value;
                    NotifyPropertyChanged("LineSeven");
                }
            }
        }

        public string LineEight
        {
            get
            {
                return _lineEight;
            }
            set
            {
                if (value != _lineEight)
                {
                    _lineEight = value;
                    NotifyPropertyChanged("LineEight");
                }
            }
        }

        public string LineNight
        {
            get
            {
                return _lineNight;
            }
            set
            {
                if (value != _lineNight)
                {
                    _lineNight = value;
                    NotifyPropertyChanged("LineNight");
                }
            }
        }

        public System.Windows.Media.Imaging.BitmapImage LineImg
        {
            get
            {
                return _lineImg;
            }
            set
            {
                // BitmapImage is compared by reference, so assigning a different BitmapImage
                // object notifies even when it holds the same picture, and assigning the same
                // object again does not.
                if (value != _lineImg)
                {
                    _lineImg = value;
                    NotifyPropertyChanged("LineImg");
                }
            }
        }
    }
}
