/*
 * A phone page that lists bank accounts and opens the account record page to add or edit one.
 * initListContent runs on each navigation here, rereads the account and currency definitions and
 * turns each account into a row holding the name with its currency name, a status label, the
 * initial amount, the balance, an icon path and the id. Adding or selecting fills an
 * updateUserAccount object, stores it in Settings.updateUserAccount and also passes its fields in
 * the record page's query string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonclass;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class bankAccount : PhoneApplicationPage
    {
        MainVM viewModel = new MainVM();
        ClassUserAccount oua = new ClassUserAccount();
        ClassUserCurrency ouc = new ClassUserCurrency();
        /// <summary>
        /// ouua is replaced with a fresh object by each add or select action before it is used.
        /// </summary>
        updateUserAccount ouua = new updateUserAccount();    

        public bankAccount()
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

            initListContent();
        }

        void initListContent()
        {

            viewModel.Items.Clear();

            oua.ReadDefinition();
            // Currencies are read so findName can turn each account's pgcurrency code into a
            // display name.
            ouc.ReadDefinition();

            string tmpStr = "";
            foreach (var item in oua.jItems)
            {
                ItemViewModel itemModel = new ItemViewModel();
                tmpStr = string.Format("{0} ({1})", item.zaccname, ouc.findName(item.pgcurrency));
                itemModel.LineOne = tmpStr; 
                // "OPEN" gets the open label and "HIDE" the hidden label; any other value, null
                // included, gets the closed label.
                if (item.zstatus == "OPEN")
                {
                    tmpStr = "開啟";
                }
                else if (item.zstatus == "HIDE")
                {
                    tmpStr = "隱藏";
                }
                else 
                {
                    tmpStr = "關閉";
                }
                itemModel.LineTwo = tmpStr;
                // Example: zdefmoney "500" gives "初始金額:$500".
                tmpStr = string.Format("初始金額:${0}", item.zdefmoney);
                itemModel.LineThree = tmpStr;
                tmpStr = string.Format("餘額:${0}", item.zbalance);
                itemModel.LineFour = tmpStr;
                // The icon path is built from pgbaccid, so each account type needs a matching
                // AccountType image; for pgbaccid "2" this gives
                // /mibeRio;component/Images/AccountType2.png.
                itemModel.LineFive = string.Format("/mibeRio;component/Images/AccountType{0}.png", item.pgbaccid);
                // LineSix keeps the account id that the selection handler matches against jItems.
                itemModel.LineSix = item.id;
                viewModel.Items.Add(itemModel);
            
            }

            this.MainListBox.DataContext = viewModel;
        
        }


        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // A new account uses urAction "NEW", uid "-1", wid "12" and a zero starting amount;
            // pgbaccid, pgcurrency and zstatus keep whatever values a new updateUserAccount starts
            // with.
            ouua = new updateUserAccount();
            ouua.urAction = "NEW";
            ouua.wid = "12";
            ouua.uid = "-1";
            ouua.zdefmoney = "0";
            ouua.zaccname = "";
            Settings.updateUserAccount.Value = ouua;

            // zaccname is empty here, so the name is inserted without escaping.
            string NewURL = string.Format("/pages/bankAccountRecord.xaml?urAction={0}&uid={1}&wid={2}&pgbaccid={3}&pgcurrency={4}&zaccname={5}&zdefmoney={6}&zstatus={7}", 
                                             ouua.urAction
                                            , ouua.uid
                                            , ouua.wid 
                                            , ouua.pgbaccid
                                            , ouua.pgcurrency
                                            , ouua.zaccname
                                            , ouua.zdefmoney
                                            , ouua.zstatus
                                        );

            NavigationService.Navigate(new Uri(NewURL, UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Setting SelectedIndex to -1 at the end re-raises this event, and this check ends
            // that second call.
            if (MainListBox.SelectedIndex == -1)
            {
                return;
            }

            ItemViewModel itemViewModel = (ItemViewModel)e.AddedItems[0];

            string uid = itemViewModel.LineSix;

            ouua = new updateUserAccount();
            // If no account matches the id, there is no navigation and Settings.updateUserAccount
            // is left unchanged, but the selection is still cleared.
            foreach (var item in oua.jItems)
            {
                if (item.id == uid)
                {
                    ouua.urAction = "EDIT";
                    ouua.uid = item.id;
                    ouua.wid = "12";
                    ouua.pgbaccid = item.pgbaccid;
                    ouua.pgcurrency = item.pgcurrency;
                    ouua.zaccname = item.zaccname;
                    ouua.zdefmoney = item.zdefmoney;
                    ouua.zstatus = item.zstatus;
                    Settings.updateUserAccount.Value = ouua;

                    // The account name is escaped so a name holding & or = stays one query value;
                    // the other fields go in as stored.
                    string NewURL = string.Format("/pages/bankAccountRecord.xaml?urAction={0}&uid={1}&wid={2}&pgbaccid={3}&pgcurrency={4}&zaccname={5}&zdefmoney={6}&zstatus={7}",
                                    ouua.urAction
                                    , ouua.uid
                                    , ouua.wid
                                    , ouua.pgbaccid
                                    , ouua.pgcurrency
                                    , Uri.EscapeDataString(ouua.zaccname)
                                    , ouua.zdefmoney
                                    , ouua.zstatus
                                    );

                    NavigationService.Navigate(new Uri(NewURL, UriKind.Relative));

                    // break stops at the first match, so if ids repeat, the first such account
                    // opens.
                    break;
                }
            }

            MainListBox.SelectedIndex = -1;


        }







    }
}
