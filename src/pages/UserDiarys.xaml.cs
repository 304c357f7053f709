/*
 * Windows Phone page that lists diary definitions held by ClassUserDiary, with one ItemViewModel
 * row per definition, bound to MainListBox. Each navigation to the page clears and rebuilds the
 * rows. Tapping a row opens UserDiarysRecord with that row's uid, the add button opens it with an
 * empty uid, and the update button opens dataDownload.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    //日記表設定頁面
    public partial class UserDiarys : PhoneApplicationPage
    {
        //View Model物件
        private MainVM viewModel = new MainVM();
        private IApplicationBarIconButton btnAdd;

        private ClassUserDiary oud = new ClassUserDiary(); 

        public UserDiarys()
        {
            InitializeComponent();
        }

        // When page is navigated to set data context to data from view model
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Rebuilding here, not in the constructor, means returning from another page shows
            // current definitions.
            initListContent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        private void initListContent()
        {
            btnAdd = this.ApplicationBar.Buttons[0] as IApplicationBarIconButton;    //新增btn
            //設定內容
            viewModel.Items.Clear();
            // Runs before the loop reads oud.jItems, so the rows reflect the definitions after
            // this call.
            oud.ReadDefinition();
            foreach (ClassDiaryNode cDiaryNode in oud.jItems)
	        {
		        ItemViewModel aGroup = new ItemViewModel();
                aGroup.LineOne = cDiaryNode.ztitle;
                // Only a status of exactly "P" shows as private; any other value, null included,
                // shows as public.
                if (cDiaryNode.zstatus == "P")
                {
                    aGroup.LineTwo = "私密";
                }
                else
                {
                    aGroup.LineTwo = "公開";
                }
                aGroup.LineThree = cDiaryNode.ztype;
                // A zinlist of "0" shows as listed in the dropdown; every other value shows as not
                // listed.
                if (cDiaryNode.zinlist == "0")
                {
                    aGroup.LineFour = "下拉顯示";
                }
                else 
                {
                    aGroup.LineFour = "下拉不顯示";
                }

                // LineFive holds the uid that the selection handler reads back to build the
                // navigation query.
                aGroup.LineFive = cDiaryNode.uid;
                aGroup.LineSix = cDiaryNode.zinlist;
                viewModel.Items.Add(aGroup);
            }
            //指定給呈現view
            this.MainListBox.DataContext = viewModel;
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this event again; this check ends that
            // second call.
            if (this.MainListBox.SelectedIndex == -1)
            {
                return;
            }
            ItemViewModel obj = e.AddedItems[0] as ItemViewModel;
            string uid = obj.LineFive;
            this.NavigationService.Navigate(new Uri("/pages/UserDiarysRecord.xaml?uid=" + uid, UriKind.Relative));
            // Clearing the selection lets the same row be tapped again later.
            this.MainListBox.SelectedIndex = -1;
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/UserDiarysRecord.xaml?uid=", UriKind.Relative));
        }

        private void ApplicationBarIconButtonUpdate_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }
    }
}
