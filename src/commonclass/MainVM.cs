/*
 * A bindable view model that exposes an ObservableCollection of ItemViewModel rows and one text
 * property that raises PropertyChanged. Pages fill Items and bind list boxes to it. The collection
 * raises its own change events, so only SampleProperty goes through NotifyPropertyChanged.
 * LoadData appends four fixed sample rows and sets IsDataLoaded.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace mibeRio.commonClass
{
    public class MainVM : INotifyPropertyChanged
    {
        public MainVM()
        {
            this.Items = new ObservableCollection<ItemViewModel>();
        }

        public ObservableCollection<ItemViewModel> Items
        {
            get;
            // The private setter fixes the collection instance at construction, so callers can
            // only clear and refill it, never swap it.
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
                // The inequality check skips the event when the same value is assigned again.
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

        /// <summary>
        /// 建立和新增一些 ItemViewModel 物件到 Items 集合的範例資料。
        /// </summary>
        public void LoadData()
        {

            // Items is not cleared first, so a second LoadData call leaves eight rows.
            this.Items.Add(new ItemViewModel() { LineOne = "執行階段一1", LineTwo = "Maecenas praesent accumsan bibendum" });
            this.Items.Add(new ItemViewModel() { LineOne = "執行階段一2", LineTwo = "bibendum" });
            this.Items.Add(new ItemViewModel() { LineOne = "執行階段一3", LineTwo = "Maecenas praesent accumsan bibendum" });
            this.Items.Add(new ItemViewModel() { LineOne = "執行階段一4", LineTwo = "Maecenas praesent accumsan bibendum" });

            this.IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // The null check covers the case where no handler has subscribed.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
