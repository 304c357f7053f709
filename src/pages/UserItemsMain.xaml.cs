/*
 * A phone page that lists user-defined items in three pivot lists and sends taps to detail or
 * record pages. Each time the page is shown, initListContent rereads the definitions held by ouim
 * and sorts each entry by ptopid into the expense, income or transfer view model. Selecting a row
 * stores the matching entry in Settings.userItemsMainNode and opens the sub page. The menu item
 * and the add button build a query string for the record page, taking kind from the pivot's
 * selected index. All handlers share ouim.jItems, so it must be loaded before any row or menu
 * handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonclass;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class UserItemsMain : PhoneApplicationPage
    {
        /// <summary>
        /// There is one view model per pivot list; each is created once per page instance and
        /// refilled on every navigation.
        /// </summary>
        MainVM ExpenseviewModel = new MainVM();
        MainVM TransferviewModel = new MainVM();
        MainVM IncomeviewModel = new MainVM();
        /// <summary>
        /// ouim is reread in initListContent and searched by uid in every handler below.
        /// </summary>
        ClassUserItemsMain ouim = new ClassUserItemsMain();

        public UserItemsMain()
        {
            InitializeComponent();

        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Rebuilding here rather than in the constructor reloads the lists every time the page
            // is navigated to, including on return from the pages it opens.
            initListContent();
        }

        void initListContent()
        {

            // Clearing first keeps repeated navigations from appending duplicate rows.
            ExpenseviewModel.Items.Clear();
            TransferviewModel.Items.Clear();
            IncomeviewModel.Items.Clear();

            ouim.ReadDefinition();

            foreach (var item in ouim.jItems)
            {
                ItemViewModel itemModel = new ItemViewModel();

                string xx = "";
           
                // Only the exact value "Y" gets the shown label; any other value, null or
                // lowercase included, is labelled closed.
                if (item.zenable == "Y")
                {
                    xx = "顯示";
                }
                else 
                {
                    xx = "關閉";
                }

                // Example: ztypename "Food" with zenable "Y" gives "Food (顯示)".
                string yy = string.Format("{0} ({1})", item.ztypename, xx);

                
                itemModel.LineOne = yy;
                itemModel.LineTwo = item.zenable;
                // LineThree carries the uid the selection handlers use to find the entry again;
                // LineFour packs "ptopid,uid", the shape MenuItem_Click expects in a menu item's
                // Tag.
                itemModel.LineThree = item.uid;
                itemModel.LineFour = string.Format("{0},{1}", item.ptopid, item.uid);
                // ptopid "1" goes to the expense list and "2" to income; any other value,
                // including "23" or null, lands in the transfer list.
                if (item.ptopid == "1") {
                    ExpenseviewModel.Items.Add(itemModel);
                }   else if (item.ptopid == "2") {
                    IncomeviewModel.Items.Add(itemModel);
                }    else {
                    TransferviewModel.Items.Add(itemModel);
                }

            }

            this.ExpenseMainListBox.DataContext = ExpenseviewModel;
            this.IncomeMainListBox.DataContext = IncomeviewModel;
            this.TransferMainListBox.DataContext = TransferviewModel;
        }

        private void ExpenseMainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 at the end of this handler raises SelectionChanged
            // again, and this check makes that second call return at once.
            if (ExpenseMainListBox.SelectedIndex == -1)
            {
                return;
            }

            ItemViewModel itemViewModel = (ItemViewModel)e.AddedItems[0];

            string uid = itemViewModel.LineThree;

            // If no entry matches the uid, Settings.userItemsMainNode keeps its previous value and
            // the page still navigates.
            foreach (var item in ouim.jItems)
            {
                if (item.uid == uid)
                {
                    Settings.userItemsMainNode.Value = item;
                    break;
                }
            }

            NavigationService.Navigate(new Uri("/pages/UserItemsSub.xaml", UriKind.Relative));

            // Clearing the selection lets the same row be tapped again later.
            ExpenseMainListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Same flow as the expense handler, applied to the income list.
        /// </summary>
        private void IncomeMainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IncomeMainListBox.SelectedIndex == -1)
            {
                return;
            }

            ItemViewModel itemViewModel = (ItemViewModel)e.AddedItems[0];

            string uid = itemViewModel.LineThree;

            foreach (var item in ouim.jItems)
            {
                if (item.uid == uid)
                {
                    Settings.userItemsMainNode.Value = item;
                    break;
                }
            }

            NavigationService.Navigate(new Uri("/pages/UserItemsSub.xaml", UriKind.Relative));

            IncomeMainListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Same flow as the expense handler, applied to the transfer list.
        /// </summary>
        private void TransferMainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TransferMainListBox.SelectedIndex == -1)
            {
                return;
            }

            ItemViewModel itemViewModel = (ItemViewModel)e.AddedItems[0];

            string uid = itemViewModel.LineThree;

            foreach (var item in ouim.jItems)
            {
                if (item.uid == uid)
                {
                    Settings.userItemsMainNode.Value = item;
                    break;
                }
            }

            NavigationService.Navigate(new Uri("/pages/UserItemsSub.xaml", UriKind.Relative));

            TransferMainListBox.SelectedIndex = -1;
        }

        private void Rectangle_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            MenuItem tmpMnu = (MenuItem)sender;

            string tagStr = tmpMnu.Tag.ToString();

            // A Tag without a comma splits into one part, and the length check below makes the
            // handler do nothing.
            string[] tmpArr = tagStr.Split(',');

            if (tmpArr.Length >= 2)
            {
                string kind = tmpArr[0];
                string uid = tmpArr[1];

                string ztypename = "";
                string zenable = "";
                string zorder = "";
                string ptopid = "";
                string zcomuse = "";

                // If the uid is not found, every detail field goes into the URL as an empty
                // string.
                foreach (var item in ouim.jItems)
                {
                    if (uid == item.uid)
                    {
                        ztypename = item.ztypename;
                        zenable = item.zenable;
                        zorder = item.zorder;
                        ptopid = item.ptopid;
                        zcomuse = item.zcomuse;
                        break;
                    }
                }

                int selectedIndex = mainPivot.SelectedIndex;
                // The pivot index replaces the Tag's first part: 0 gives "1", 1 gives "2", 2 gives
                // "23"; any other index keeps the Tag's ptopid as kind.
                switch (selectedIndex)
                {
                    case 0:
                        kind = "1";
                        break;
                    case 1:
                        kind = "2";
                        break;
                    case 2:
                        kind = "23";
                        break;
                }

                // The type name is escaped, so a name containing & or = stays one value.
                string NewURL = string.Format("/pages/UserItemsRecord.xaml?uid={0}&kind={1}&ztypename={2}&zorder={3}&zenable={4}&ptopid={5}&zcomuse={6}",
                                uid
                                , kind
                                , Uri.EscapeDataString(ztypename)
                                , zorder
                                , zenable
                                , ptopid
                                , zcomuse
                                );

                NavigationService.Navigate(new Uri(NewURL, UriKind.Relative));
            
            }

        }

        /// <summary>
        /// Builds a new-record URL with an empty uid and type name, zorder "1", zcomuse "Y", and
        /// kind and ptopid both taken from the pivot; at pivot index 1 the query is
        /// uid=&amp;kind=2&amp;ztypename=&amp;zorder=1&amp;zenable=&amp;ptopid=2&amp;zcomuse=Y.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {

            string kind = "";
            string uid = "";
            string ztypename = "";
            string zenable = "";
            string zorder = "1";
            string ptopid = "";
            string zcomuse = "Y";


            int selectedIndex = mainPivot.SelectedIndex;
            switch (selectedIndex)
            {
                case 0:
                    kind = "1";
                    ptopid = "1";
                    break;
                case 1:
                    kind = "2";
                    ptopid = "2";
                    break;
                case 2:
                    kind = "23";
                    ptopid = "23";
                    break;
            }

            string NewURL = string.Format("/pages/UserItemsRecord.xaml?uid={0}&kind={1}&ztypename={2}&zorder={3}&zenable={4}&ptopid={5}&zcomuse={6}",
                                uid
                                , kind
                                , ztypename
                                , zorder
                                , zenable
                                , ptopid
                                , zcomuse
                                );

            NavigationService.Navigate(new Uri(NewURL, UriKind.Relative));
        }

        private void ApplicationBarIconButtonupdate_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }


    }
}
