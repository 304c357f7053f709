/*
 * Builds the settings menu from fixed labels and icon names and routes each selection to another
 * page by its label text. initListContent runs on every arrival, reads the stored profile and
 * skips 常用地點 for grade E members. MainListBox_SelectionChanged passes the chosen label to
 * switchChoiceItem and then clears the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using mibeRio.commonClass;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class mibeRioSetting : PhoneApplicationPage
    {
        // 建構函式
        // Constructor
        public mibeRioSetting()
        {
            InitializeComponent();
        } 

        // 用來公開 CLR 物件，讓這個網頁能夠繫結。
        // Used to expose the CLR object so that this page can data bind.
        MainVM viewModel = new MainVM();

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        // 當使用者瀏覽至這一頁時執行。
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Rebuilt on every visit, so a change of grade shows when the user comes back to this
            // page.
            initListContent();
        }

        private void initListContent()
        {
            // 讀取會員權限
            ClassUserProfile userProfile = new ClassUserProfile();
            // jItems is null when no profile file exists, and the grade test below then throws;
            // the profile must be saved before this page opens.
            userProfile.ReadDefinition();

            string[] choiceItemlist = { "帳號資訊", "功能設定", "科目清單", "事件日記清單", "幣別資訊", "常用地點"};
            string[] choiceImglist = { "memberInformation.png", "setting.png", "subjectsList.png", "message.png", "currencyInformation.png", "location.png" };

            // Cleared before refilling; otherwise returning to the page would list every entry
            // twice.
            if (viewModel.Items.Count > 0)
            {
                viewModel.Items.Clear();
            }

            int i = 0;
            ItemViewModel it;
            foreach (string dd in choiceItemlist)
            {
                // Because of &&, grade is read only for the 常用地點 label.
                if (dd == "常用地點" && userProfile.jItems.grade == "E")
                {
                    // E 級會員不顯示常用地點
                    continue;
                }
                it = new ItemViewModel();
                it.LineOne = dd;
                // Builds the icon's pack path, e.g. /mibeRio;component/Images/setting.png for
                // 功能設定.
                it.LineTwo = String.Format("/mibeRio;component/Images/{0}", choiceImglist[i]);
                viewModel.Items.Add(it);
                // i counts added items, not labels. It matches the label's index only because the
                // one skippable label is last; placing a skippable label earlier would shift the
                // icons of the labels after it.
                i++;
                
            }
            this.MainListBox.DataContext = viewModel;  
        }


        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this event again, and this guard ends that
            // second call.
            if (MainListBox.SelectedIndex == -1)
                return;

            // AddedItems[0] is the newly selected row, and its label text picks the route.
            ItemViewModel ss = (ItemViewModel)e.AddedItems[0];
            string choiceItem = ss.LineOne;
            switchChoiceItem(choiceItem);
            MainListBox.SelectedIndex = -1;
        }

        private void switchChoiceItem(string choiceItem)
        {
            // Matches on the displayed label, so renaming a label in choiceItemlist needs the same
            // change here.
            switch (choiceItem)
            {
                case "帳號資訊":
                    NavigationService.Navigate(new Uri("/pages/accountInformation.xaml", UriKind.Relative));
                    break;

                case "功能設定":
                    NavigationService.Navigate(new Uri("/pages/operationConfigure.xaml", UriKind.Relative));
                    break;

                case "常用地點":
                    // 先清除所有暫存的 sysLocs 檔
                    Settings.lastLocOP.Value = "0";
                    ClassSysLocs locs;
                    locs = new ClassSysLocs();
                    locs.writeFile();
                    NavigationService.Navigate(new Uri("/pages/UserLocs.xaml", UriKind.Relative));
                    break;

                case "科目清單":
                    NavigationService.Navigate(new Uri("/pages/UserItemsMain.xaml", UriKind.Relative));
                    break;

                case "事件日記清單":
                    NavigationService.Navigate(new Uri("/pages/UserDiarys.xaml", UriKind.Relative));
                    break;

                case "幣別資訊":
                    NavigationService.Navigate(new Uri("/pages/UserCurrency.xaml", UriKind.Relative));
                    break;

                case "關於":
                    NavigationService.Navigate(new Uri("/pages/softwareInformation.xaml", UriKind.Relative));
                    break;

                case "網站功能":
                    Settings.openURL.Value = ClassMainData.miberioWebUrl;
                    NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
                    break;


                case "全部更新":
                    NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
                    break;

                default:
                    break;
            }   
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Same destination as the 全部更新 case in switchChoiceItem.
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }
    }
}
