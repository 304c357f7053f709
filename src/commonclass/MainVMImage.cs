/*
 * A bindable view model holding ItemViewImageModel rows: an ObservableCollection fixed at
 * construction and a SampleProperty that raises PropertyChanged only when its value actually
 * changes. Unlike MainVM, its LoadData adds no rows and only sets IsDataLoaded to true.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace mibeRio.commonClass
{
    public class MainVMImage : INotifyPropertyChanged
    {
        public MainVMImage()
        {
            this.Items = new ObservableCollection<ItemViewImageModel>();
        }

        public ObservableCollection<ItemViewImageModel> Items
        {
            get;
            private set;
        }

        private string _sampleProperty = "範例執行階段屬性值";
        /// <summary>
        /// 範例 ViewModel 屬性; 此屬性會用來在 UI 中顯示文字。
        /// </summary>
        public string SampleProperty
        {
            get
            {
                return _sampleProperty;
            }
            set
            {
                if (value != _sampleProperty)
                {
                    _sampleProperty = value;
                    NotifyPropertyChanged("SampleProperty");
                }
            }
        }

        /// <summary>
        /// 指出 ViewModel 是否已經有所初始化的傳回值
        /// </summary>
        public bool IsDataLoaded
        {
            get;
            private set;
        }

        public void LoadData()
        {

            // Items is left as it is, so callers add the rows themselves.
            this.IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the change is simply not announced.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
