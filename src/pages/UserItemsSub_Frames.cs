/*
 * Lists the sub-items belonging to the main node held in settings, and opens the record page to
 * edit one of them or to add a new one. Each arrival at the page reloads the definitions, keeps
 * the items whose ptopid matches that node's uid, and binds them as view-model rows. The context
 * menu finds its item through a "ptopid,uid" tag. The add button reuses the node loaded on
 * arrival.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace mibeRio.pages
{
    public partial class UserItemsSub : PhoneApplicationPage
    {
        /// <summary>
        /// One instance lives for the page's lifetime, so its Items are cleared before every
        /// reload.
        /// </summary>
        commonClass.MainVM viewModel = new commonClass.MainVM();
        commonClass.ClassUserItemsSub ouis = new commonClass.ClassUserItemsSub();
        /// <summary>
        /// Set on each arrival in initListContent. The add button reads its uid, so it must be
        /// loaded before any button is used.
        /// </summary>
        commonClass.ClassUserItemsMainNode ouimn;
        public UserItemsSub()
        {
            InitializeComponent();

        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Reloading on every arrival lets the list show changes made on the record page after
            // navigating back.
            initListContent();
        }
        private void initListContent()
        {
            //清除
            ouimn = commonClass.Settings.userItemsMainNode.Value;
            
            viewModel.Items.Clear();
            // Re-reading before filtering means jItems also serves as the lookup table for
            // MenuItem_Click until the next reload.
            ouis.ReadDefinition();
            commonClass.ItemViewModel c;
            string comuse;
            string showname;
            // Only children of the current main node pass the ptopid check. With no match, the
            // list is left empty.
            foreach (commonClass.ClassUserItemsSubNode csc in ouis.jItems)
            {
                if (csc.ptopid == ouimn.uid)
                {
                    c = new commonClass.ItemViewModel();

                    comuse="";
                    if (csc.zcomuse == "Y")
                    {
                        comuse = "常用";
                    }
                    else
                    {
                        comuse="不常用";
                    }
                    // For example, ztypename "Rent" with zcomuse "Y" shows as "Rent (常用)". Any
                    // other value, including empty, gets the second label.
                    showname=string.Format("{0} ({1})",csc.ztypename,comuse);
                    c.LineOne = showname;
                    c.LineTwo = csc.zenable;
                    c.LineThree = csc.uid;
                    // For example, ptopid "3" and uid "17" give "3,17", the same comma-joined
                    // group-then-uid form MenuItem_Click splits from its Tag.
                    c.LineFour = string.Format("{0},{1}",csc.ptopid,csc.uid);
                    viewModel.Items.Add(c);

                }
            }


            // Set the data context of the listbox control to the sample data
            MainListBox.DataContext = viewModel;
            
        }
       
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem Mu = (MenuItem)sender;
                    string Mutag = Mu.Tag.ToString();
                    string[] arrTag = Mutag.Split(',');
                    // A tag with fewer than two parts does nothing, so no navigation happens.
                    if (arrTag.Length >= 2)
                    {


                        string itemsGroup = arrTag[0];
                        string itemSuid = arrTag[1];
                        string itemname = "";
                        string itemenable = "";
                        string itemorder = "";
                        // Starts as the tag's group and is replaced by the matched item's ptopid
                        // when the uid is found.
                        string itemp = arrTag[0];
                        string itemcomuse = "";
                        // If no loaded item has this uid, name, enable, order and comuse stay
                        // empty and are passed that way.
                        foreach (commonClass.ClassUserItemsSubNode cuis in ouis.jItems)
                        {
                            if (itemSuid == cuis.uid)
                            {
                                itemname = cuis.ztypename;
                                itemenable = cuis.zenable;
                                itemorder = cuis.zorder;
                                itemp = cuis.ptopid;
                                itemcomuse = cuis.zcomuse;
                                break;
                            }
                        }


                        



                        // The name is escaped, so a name containing '&', '=' or '#' stays one
                        // value on the record page.
                        string filename = string.Format(@"/pages/UserItemsRecord.xaml?uid={0}&kind={1}&ztypename={2}&zorder={3}&zenable={4}&ptopid={5}&zcomuse={6}", itemSuid, itemsGroup,Uri.EscapeDataString(itemname),itemorder,itemenable,itemp,itemcomuse);
                        NavigationService.Navigate(new Uri(filename, UriKind.Relative));
                    }
            
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {

            string itemsGroup ="";
            string itemSuid = "";
           
            string itemname = "";
            string itemenable = "";
            string itemorder = "1";
            string itemp = "";
            string itemcomuse = "Y";
            //传入上层节点项目

            itemp = ouimn.uid;

                // Empty uid and kind, order "1" and comuse "Y" are sent as the defaults. Only
                // ptopid carries data, and the name is empty, so no escaping is needed.
                string filename = string.Format(@"/pages/UserItemsRecord.xaml?uid={0}&kind={1}&ztypename={2}&zorder={3}&zenable={4}&ptopid={5}&zcomuse={6}", itemSuid, itemsGroup, itemname, itemorder, itemenable, itemp, itemcomuse);
                NavigationService.Navigate(new Uri(filename, UriKind.Relative));

        }

        private void ApplicationBarIconButtonupdate_Click(object sender, EventArgs e)
        {
            // Navigates without query parameters.
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }

        
        
    }
}
