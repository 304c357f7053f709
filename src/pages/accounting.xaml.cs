/*
 * Edits one ledger record on a three-page pivot: expense (index 0), income (1) or transfer (2),
 * each with its own draft node held in Settings. Every visit reads the definition files, fills the
 * MainVM list behind each picker, and restoreBook copies the drafts into the controls; after that,
 * each selection or text handler writes its value back into its draft. Saving checks the selected
 * draft and normalizes its amounts. It then writes the draft to the local book, or passes it to
 * prepareUpdate, which uploads a stored photo if one is set and then posts the record as JSON.
 * accountRecordMode "U" edits an existing record and pins the pivot, while "N" and "A" add
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows.Media.Imaging;
using mibeRio;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using System.Device.Location;
using System.Windows.Threading;
using mibeRio.commonClass;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class accounting : PhoneApplicationPage
    {
        /// <summary>
        /// Created anew on each tap of the expense library button, and its Completed event goes to
        /// selectphoto_Completed, which saves the chosen picture with action 0 (no copy to the
        /// media library).
        /// </summary>
        private PhotoChooserTask selectphoto;
        /// <summary>
        /// Used only by the expense camera button; the income and transfer camera buttons create
        /// their own local CameraCaptureTask instead of reusing this field.
        /// </summary>
        private CameraCaptureTask cameraCaptureTask;
        /// <summary>
        /// The definition lists below are filled by initReadData on every visit to the page; the
        /// initVM methods walk their jItems or Items, and restoreBook uses their findName lookups
        /// to turn a stored id into a display name.
        /// </summary>
        ClassUserAccount oua = new ClassUserAccount();
        ClassUserDiary oud = new ClassUserDiary();
        ClassUserItemsMain ouim = new ClassUserItemsMain();
        ClassUserItemsSub ouis = new ClassUserItemsSub();
        commonclass.ClassUserCurrency ouc = new commonclass.ClassUserCurrency();
        commonclass.ClassUserLoc oul = new commonclass.ClassUserLoc();
        /// <summary>
        /// Rebuilt and re-read from storage at the start of every saveRecord call, so a local save
        /// always edits the book as it is on disk at that moment rather than a copy kept from page
        /// load.
        /// </summary>
        ClassUserBook oub;
        /// <summary>
        /// Holds the single node being sent to the server; saveRecord clears it and adds one node,
        /// and uploadImg, updateUserBook and both response callbacks all read and modify Items[0]
        /// directly.
        /// </summary>
        ClassUserBook tmpub = new ClassUserBook();
        /// <summary>
        /// Profile definition; lockUser reads jItems.grade from it to decide which optional fields
        /// to hide.
        /// </summary>
        ClassUserProfile oup = new ClassUserProfile();
        /// <summary>
        /// Sent as the urAction form field by updateUserBook; saveRecord sets it to "EDIT" just
        /// before a remote save.
        /// </summary>
        private string updateUserBookAction = "";
        /// <summary>
        /// Image-upload request, replaced by uploadImg on each upload and passed as AsyncState to
        /// the request and response callbacks.
        /// </summary>
        private HttpWebRequest request;
        /// <summary>
        /// Holds the complete multipart body built by uploadImg; GetReqCallback copies it into the
        /// request stream, so it must stay assigned until that callback runs.
        /// </summary>
        private MemoryStream uploadMemStream = new MemoryStream();
        /// <summary>
        /// Shared by two unrelated jobs: delayInit uses it as a one-shot 33 ms timer for deferred
        /// setup, and prepareUpdate later replaces it with a one-second timer that polls
        /// doUpdateImageAfterAction.
        /// </summary>
        private DispatcherTimer dt;
        /// <summary>
        /// Counts position updates since the last StartWatchGPS call; watcher_PositionChanged stops
        /// the watcher once it passes 2.
        /// </summary>
        private int gpsRetry;


        /// <summary>
        /// Hand-off between GetRespCallback on a background thread and the timer in prepareUpdate:
        /// the callback writes "updateUserBook", "updateUserBookfailure" or "occurError", and the
        /// timer acts on those three. The initial "stop" and the empty value match no case, so the
        /// timer keeps waiting.
        /// </summary>
        private string doUpdateImageAfterAction = "stop";

        /// <summary>
        /// The watcher currently running, or null; StartWatchGPS stops any earlier one before
        /// replacing it, and watcher_PositionChanged sets it back to null after the third fix.
        /// </summary>
        private GeoCoordinateWatcher watcher;
        /// <summary>
        /// These four are fetched by position from ApplicationBar in initUI, so reordering the
        /// buttons or menu items in the page markup changes which control each field refers to.
        /// </summary>
        private IApplicationBarIconButton btnSave;
        private IApplicationBarIconButton btnClean;
        private IApplicationBarMenuItem mnItemSwitch;
        private IApplicationBarMenuItem mnItemKeepRecord;

        /// <summary>
        /// Each MainVM backs exactly one picker through bindingList. Row 0 of every list except the
        /// two type lists is a placeholder whose LineOne is a single space; LineOne holds the shown
        /// text, LineTwo usually the id, and LineThree extra data such as currency or a sub-item
        /// id.
        /// </summary>
        private MainVM vmAccount = new MainVM();
        private MainVM vmDiary = new MainVM();
        private MainVM vmItemsMain = new MainVM();
        private MainVM vmItemsSub = new MainVM();
        /// <summary>
        /// Unlike the other lists, the type lists get no placeholder row, so index 0 is already a
        /// real choice; restoreBook selects rows 0 to 2 by position from the draft's property code.
        /// </summary>
        private MainVM vmType = new MainVM();
        private MainVM vmLocation = new MainVM();
        private MainVM vmIncome_Account = new MainVM();
        private MainVM vmIncome_Diary = new MainVM();
        private MainVM vmIncome_ItemsMain = new MainVM();
        private MainVM vmIncome_ItemsSub = new MainVM();
        private MainVM vmIncome_Type = new MainVM();
        private MainVM vmIncome_Location = new MainVM();
        private MainVM vmTransfer_AccountFrom = new MainVM();
        private MainVM vmTransfer_AccountTo = new MainVM();
        private MainVM vmTransfer_Diary = new MainVM();
        private MainVM vmTransfer_ItemsMain = new MainVM();
        private MainVM vmTransfer_ItemsSub = new MainVM();

        /// <summary>
        /// Last coordinates received from the watcher, kept as strings formatted by
        /// double.ToString.
        /// </summary>
        private string _Latitude ="";
        private string _Longitude ="";

        /// <summary>
        /// The selection handlers ignore changes while this is true. bindingList clears it, so
        /// changes made while initListContent first fills the lists are ignored, but the
        /// SelectedIndex assignments in restoreBook already reach the handlers and write back into
        /// the drafts.
        /// </summary>
        private bool notBegan = true;


        /// <summary>
        /// Replaced by a new WebClient on every updateUserBook call, so the completion handler
        /// attached there is registered only once per client.
        /// </summary>
        private System.Net.WebClient webClient = new System.Net.WebClient();



        public accounting()
        {
            InitializeComponent();
        }




        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// OnNavigatedTo runs on the first visit and also on each return from the invoice, map and
        /// keep-record pages, so the full delayInit sequence, including re-reading definitions and
        /// restoring the drafts, repeats each time.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            delayInit();
        }


        /// <summary>
        /// Shows the busy indicator first and then runs the real setup from a DispatcherTimer tick,
        /// so the setup work happens on a later pass of the UI dispatcher than the navigation
        /// itself.
        /// </summary>
        private void delayInit()
        {
            performanceProgressBar1.IsIndeterminate = true;
            remoteUpdating.Visibility = System.Windows.Visibility.Visible;
            dt = new System.Windows.Threading.DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += (a, b) =>
            {
                // Stopped first so the tick fires only once; dt is later reassigned by
                // prepareUpdate, and this lambda is not reused.
                dt.Stop();
                // The order matters: initUI fills and restores the controls and may make fields
                // visible through the simple-mode switches; lockPivot then pins the pivot in
                // update mode, and lockUser hides fields by grade last so those switches cannot
                // show them again.
                initUI();
                lockPivot();
                lockUser();
                performanceProgressBar1.IsIndeterminate = false;
                remoteUpdating.Visibility = System.Windows.Visibility.Collapsed;
            };
            dt.Start();
        }


        /// <summary>
        /// Sets up the page in a fixed order: load the definitions, fill the lists, bind the
        /// pickers, restore the drafts, and finally apply the one-time interface choice.
        /// </summary>
        private void initUI()
        {
            
            // Index 0 and 1 are the save and clear buttons and menu items 0 and 1 are the mode
            // switch and keep-record entries; only btnSave, btnClean and mnItemSwitch are read
            // elsewhere in this page.
            btnSave = (this.ApplicationBar.Buttons[0]) as IApplicationBarIconButton;
            btnClean = (this.ApplicationBar.Buttons[1]) as IApplicationBarIconButton;
            mnItemSwitch = (this.ApplicationBar.MenuItems[0]) as IApplicationBarMenuItem;
            mnItemKeepRecord = (this.ApplicationBar.MenuItems[1]) as IApplicationBarMenuItem;

            // Must run before the lists are filled, because every initVM method iterates the
            // definitions loaded here.
            initReadData();


            // Lists must be filled before restoreBook, which looks up rows by name or id; a row
            // that is not present yet makes restoreBook fall back to the placeholder at index 0.
            this.initListContent();
            this.bindingList();
            this.initPickListIndex();

            // Copies the three drafts into the controls; the handlers are already active, so each
            // SelectedIndex set here also writes the matching id back into its draft.
            restoreBook();

            notBegan = false;
            refreshSimpleModeTitle();


            // initInterface works as a one-shot flag: it is switched to "No" at once, so the
            // layout for the stored simpleMode is applied only on the first visit after it was set
            // to "Yes".
            if (Settings.initInterface.Value == "Yes")
            {
                Settings.initInterface.Value = "No";
                
                

                if (Settings.simpleMode.Value == false)
                {
                    switchToNotSimpleMode();
                }
                else
                {
                    switchToSimpleMode();
                }
                
                // Both switch methods trim vmItemsMain (and switchToNotSimpleMode also vmItemsSub)
                // down to the placeholder, so the lists must be filled again in the shape that
                // matches the new mode.
                initListContent();
            }


            ClassUserAccountNode ouan = new ClassUserAccountNode();
        }


        /// <summary>
        /// Reloads every definition source on each visit, so accounts, items, diaries or locations
        /// edited on other pages appear when the user comes back; the initVM methods only pick up
        /// new entries for lists that are still empty, or for the sub-item lists that are rebuilt
        /// each time.
        /// </summary>
        private void initReadData()
        {
            oua.ReadDefinition();
            oud.ReadDefinition();

            ouim.ReadDefinition();
            ouis.ReadDefinition();
            ouc.ReadDefinition();
            oul.ReadDefinition();
            oup.ReadDefinition();
            
        }


        /// <summary>
        /// The expense main-item init also builds the expense sub-item list (or the combined list
        /// in simple mode), and the income and transfer main-item inits do the same for their sub
        /// lists. The main list of each group is therefore filled first, because the sub list is
        /// chosen by the draft's ptopid.
        /// </summary>
        private void initListContent()
        {
            //支出 Begin
            this.initVMItemsMain();
            this.initVMAccount();
            this.initVMDiary();
            this.initVMLocation();
            this.initVMType();
            //支出 End

            //收入 Begin
            this.initVMIncome_ItemsMain();
            this.initVMIncome_Account();
            this.initVMIncome_Diary();
            this.initVMIncome_Location();
            this.initVMIncome_Type();
            //收入 End

            //轉帳 Begin
            this.initVMTransfer_ItemsMain();
            this.initVMTransfer_AccountFrom();
            this.initVMTransfer_AccountTo();
            this.initVMTransfer_Diary();
            //轉帳 End

        }


        private void initPickListIndex()
        {
        }



        /// <summary>
        /// Each picker gets its own MainVM as DataContext, so changing one list refreshes only that
        /// picker; the expense, income and transfer pages share no list instance even where they
        /// show the same accounts.
        /// </summary>
        private void bindingList()
        {
            //支出 Begin
            this.expense_ptopid.DataContext = vmItemsMain;
            this.expense_pitem.DataContext = vmItemsSub;
            this.expense_dialy.DataContext = vmDiary;
            this.expense_paccid.DataContext = vmAccount;
            this.expense_type.DataContext = vmType;
            this.expense_plocation.DataContext = vmLocation;
            //支出 End

            //收入 Begin
            this.income_ptopid.DataContext = vmIncome_ItemsMain;
            this.income_pitem.DataContext = vmIncome_ItemsSub;
            this.income_dialy.DataContext = vmIncome_Diary;
            this.income_paccid.DataContext = vmIncome_Account;
            this.income_type.DataContext = vmIncome_Type;
            this.income_plocation.DataContext = vmIncome_Location;
            //收入 End

            //轉帳 Begin
            this.transfer_ptopid.DataContext = vmTransfer_ItemsMain;
            this.transfer_pitem.DataContext = vmTransfer_ItemsSub;
            this.transfer_dialy.DataContext = vmTransfer_Diary;
            this.transfer_fromaccid.DataContext = vmTransfer_AccountFrom;
            this.transfer_toaccid.DataContext = vmTransfer_AccountTo;
            //轉帳 End
            notBegan = false;

        }


        /// <summary>
        /// Fills the expense main-item list only when it holds just the placeholder, so later calls
        /// keep existing rows and only re-apply the default selection; the sub-item list is rebuilt
        /// every time in full mode.
        /// </summary>
        private void initVMItemsMain()
        {
            ItemViewModel row;

            // The placeholder added here stays at index 0 for the life of the page; later removals
            // always stop at index 1, and index 0 stands for "nothing chosen", which saveCheck
            // rejects through the empty ids.
            if (vmItemsMain.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmItemsMain.Items.Add(row);
            }


            // The sub-item placeholder is also created here, so initVMItemsSub sees a non-empty
            // list and keeps this row instead of adding a second one.
            if (vmItemsSub.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmItemsSub.Items.Add(row);
            }


            if (Settings.simpleMode.Value == false)
            {

                // A count of exactly 1 means only the placeholder is present, which is the only
                // state in which rows are added.
                if (vmItemsMain.Items.Count == 1)
                {
                    bool thisValid;
                    foreach (ClassUserItemsMainNode ouimn in ouim.jItems)
                    {
                        // Only main items whose ptopid is "1" go into the expense list; the income
                        // list uses "2" and the transfer list "23".
                        if (ouimn.ptopid == "1")
                        {
                            thisValid = true;
                            // Outside update mode only items with zenable "Y" are listed; in
                            // update mode ("U") every matching item is listed, so an edited record
                            // can still select a disabled item.
                            if (Settings.accountRecordMode.Value != "U")
                            {
                                if (ouimn.zenable !="Y") {thisValid = false;}
                            }

                            if (thisValid)
                            {
                                row = new ItemViewModel();
                                row.LineOne = ouimn.ztypename;
                                row.LineTwo = ouimn.uid;
                                row.LineThree = "";
                                vmItemsMain.Items.Add(row);
                            }
                        }
                    }

                }

                // Moves off the placeholder when real rows exist. For example, with three items
                // (four rows) and SelectedIndex 0, the picker moves to row 1; the handler then
                // writes that item's id into the draft and rebuilds the sub list for it.
                if (vmItemsMain.Items.Count > 1)
                {
                    if (expense_ptopid.SelectedIndex == 0)
                    {
                        expense_ptopid.SelectedIndex = 1;
                    }

                }


                // Rebuilds the sub-item list for the draft's current ptopid, which may differ from
                // the one the list was last built for.
                initVMItemsSub();
            }
            else
            {
                // In simple mode vmItemsMain holds combined main-and-sub rows instead, and no
                // separate sub-item list is built.
                refreshSimpleItem();
            }

        }


        /// <summary>
        /// Rebuilds the expense sub-item list for the draft's ptopid while keeping row 0 and trying
        /// to keep the selected position. If rows already exist, the current index is saved and the
        /// picker is moved to the placeholder before the other rows are removed, so it never points
        /// at a removed row.
        /// </summary>
        private void initVMItemsSub()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou=-1;
            
            if (vmItemsSub.Items.Count > 0)
            {
                ifAdd = false;
                lastSelectYou = expense_pitem.SelectedIndex;
                // This is the only sub-list rebuild that guards this assignment with a try; the
                // income and transfer versions set index 0 directly.
                try{ expense_pitem.SelectedIndex = 0; }
                catch{}
                
                
                // Removing from the end down to index 1 keeps the indices of the rows still to be
                // removed valid and leaves the placeholder in place.
                for (int i = vmItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmItemsSub.Items.RemoveAt(i);
                }
            }


            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmItemsSub.Items.Add(row);
            }


            bool thisValid;
            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {
                // Only sub items belonging to the draft's current main item are added; an empty
                // ptopid therefore gives a list holding just the placeholder.
                if (ouisn.ptopid == Settings.userBookNode_Expense.Value.ptopid)
                {
                    thisValid = true;
                    // Outside update mode only sub items with zcomuse "Y" are listed; update mode
                    // lists all of them.
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouisn.zcomuse !="Y") {thisValid = false;}
                    }

                    if (thisValid)
                    {

                        row = new ItemViewModel();
                        row.LineOne = ouisn.ztypename;
                        row.LineTwo = ouisn.uid;
                        row.LineThree = "";
                        vmItemsSub.Items.Add(row);
                    }
                }
            }



            // Restores the saved position, not the saved item. A saved 0 becomes 1 when real rows
            // exist (for example, 0 with four rows selects row 1), and any other value is
            // reapplied as is, even though the rows at that position may now belong to a different
            // main item.
            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                expense_pitem.SelectedIndex = lastSelectYou;
            }
        }


        /// <summary>
        /// Fills the expense account list once: LineTwo carries the account id written to paccid
        /// and LineThree the account's currency. Outside update mode only accounts whose zstatus is
        /// "OPEN" are listed.
        /// </summary>
        private void initVMAccount()
        {
            ItemViewModel row;

            if (vmAccount.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmAccount.Items.Add(row);
            }

            if (vmAccount.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserAccountNode ouan in oua.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouan.zstatus != "OPEN") { thisValid = false; }
                    }

                    if (thisValid)
                    {

                        row = new ItemViewModel();
                        row.LineOne = ouan.zaccname;
                        row.LineTwo = ouan.id;
                        row.LineThree = ouan.pgcurrency;
                        vmAccount.Items.Add(row);
                    }
                }
            }
            

            // Picks the first real account when the picker is still on the placeholder, so a new
            // record starts with an account already chosen.
            if (vmAccount.Items.Count > 1)
            {
                if (expense_paccid.SelectedIndex == 0)
                {
                    expense_paccid.SelectedIndex = 1;
                }
            }
        }

        
        /// <summary>
        /// The diary list is built only while it is completely empty, so the placeholder and the
        /// entries are added in one step and never refreshed later on this page. Outside update
        /// mode only diaries with zinlist "0" are listed; rows get no LineThree.
        /// </summary>
        private void initVMDiary()
        {
            if (vmDiary.Items.Count == 0)
            {
                bool thisValid;
                ItemViewModel row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmDiary.Items.Add(row);

                foreach (ClassDiaryNode oudn in oud.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (oudn.zinlist != "0") { thisValid = false; }
                    }

                    if (thisValid)
                    {

                        row = new ItemViewModel();
                        row.LineOne = oudn.ztitle;
                        row.LineTwo = oudn.uid;
                        vmDiary.Items.Add(row);
                    }
                }
            }
        }


        /// <summary>
        /// Location rows keep the location text in LineTwo and the uid in LineThree; restoreBook
        /// and the location handlers match and store LineTwo, so a location is identified by its
        /// text, not its uid. The placeholder's LineTwo is a single space.
        /// </summary>
        private void initVMLocation()
        {
            if (vmLocation.Items.Count == 0)
            {
                bool thisValid;
                ItemViewModel row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = " ";
                row.LineThree = "";
                vmLocation.Items.Add(row);

                foreach (commonclass.ClassUserLocNode onuln in oul.Items)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (onuln.ifuse != "Y") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = onuln.name;
                        row.LineTwo = onuln.location;
                        row.LineThree = onuln.uid;
                        vmLocation.Items.Add(row);
                    }
                }
            }
        }


        /// <summary>
        /// Builds the expense type list from App.mType1, with no placeholder;
        /// expense_type_SelectionChanged maps each row's LineOne text to the one-letter property
        /// code stored in the draft.
        /// </summary>
        private void initVMType()
        {
            if (vmType.Items.Count == 0)
            {
                ItemViewModel row;
                foreach (string type1 in App.mType1)
                {
                    row = new ItemViewModel();
                    row.LineOne = type1;
                    vmType.Items.Add(row);
                }
            }

        }


        /// <summary>
        /// Same flow as the expense main list but selecting main items with ptopid "2", with no
        /// simple-mode branch; it ends by rebuilding the income sub list.
        /// </summary>
        private void initVMIncome_ItemsMain()
        {
            ItemViewModel row;

            if (vmIncome_ItemsMain.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmIncome_ItemsMain.Items.Add(row);
            }

            if (vmIncome_ItemsMain.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserItemsMainNode ouimn in ouim.jItems)
                {
                    if (ouimn.ptopid == "2")
                    {
                        thisValid = true;
                        if (Settings.accountRecordMode.Value != "U")
                        {
                            if (ouimn.zenable != "Y") { thisValid = false; }
                        }

                        if (thisValid)
                        {

                            row = new ItemViewModel();
                            row.LineOne = ouimn.ztypename;
                            row.LineTwo = ouimn.uid;
                            row.LineThree = "";
                            vmIncome_ItemsMain.Items.Add(row);
                        }
                    }
                }
            }


            if (vmIncome_ItemsMain.Items.Count > 1)
            {
                if (income_ptopid.SelectedIndex == 0)
                {
                    income_ptopid.SelectedIndex = 1;
                }

            }


            initVMIncome_ItemsSub();
        }


        /// <summary>
        /// Same rebuild as initVMItemsSub, but for the income draft's ptopid and the income
        /// pickers; the index is moved to 0 before the rows are removed.
        /// </summary>
        private void initVMIncome_ItemsSub()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou = -1;
            
            if (vmIncome_ItemsSub.Items.Count > 0)
            {
                ifAdd = false;
                lastSelectYou = income_pitem.SelectedIndex;
                income_pitem.SelectedIndex = 0;

                for (int i = vmIncome_ItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmIncome_ItemsSub.Items.RemoveAt(i);
                }
            }


            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmIncome_ItemsSub.Items.Add(row);

            }


            bool thisValid;
            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {
                if (ouisn.ptopid == Settings.userBookNode_Income.Value.ptopid)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouisn.zcomuse != "Y") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = ouisn.ztypename;
                        row.LineTwo = ouisn.uid;
                        row.LineThree = "";
                        vmIncome_ItemsSub.Items.Add(row);
                    }
                }
            }

            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmIncome_ItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                income_pitem.SelectedIndex = lastSelectYou;
            }
        }
        
        
        /// <summary>
        /// Same account list as on the expense page, kept in a separate MainVM for the income
        /// picker; LineTwo is written to the income draft's paccid.
        /// </summary>
        private void initVMIncome_Account()
        {
            ItemViewModel row;

            if (vmIncome_Account.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmIncome_Account.Items.Add(row);
            }

            if (vmIncome_Account.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserAccountNode ouan in oua.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouan.zstatus != "OPEN") { thisValid = false; }
                    }

                    if (thisValid)
                    {

                        row = new ItemViewModel();
                        row.LineOne = ouan.zaccname;
                        row.LineTwo = ouan.id;
                        row.LineThree = ouan.pgcurrency;
                        vmIncome_Account.Items.Add(row);
                    }
                }
            }

            if (vmIncome_Account.Items.Count > 1)
            {
                if (income_paccid.SelectedIndex == 0)
                {
                    income_paccid.SelectedIndex = 1;
                }

            }
        }


        /// <summary>
        /// Income copy of the diary list, built once while empty with the same zinlist "0" filter
        /// outside update mode.
        /// </summary>
        private void initVMIncome_Diary()
        {
            if (vmIncome_Diary.Items.Count == 0)
            {
                bool thisValid;
                ItemViewModel row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmIncome_Diary.Items.Add(row);

                foreach (ClassDiaryNode oudn in oud.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (oudn.zinlist != "0") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = oudn.ztitle;
                        row.LineTwo = oudn.uid;
                        vmIncome_Diary.Items.Add(row);
                    }
                }
            }
        }


        /// <summary>
        /// Income copy of the location list; LineTwo again carries the location text that is stored
        /// in plocation.
        /// </summary>
        private void initVMIncome_Location()
        {
            if (vmIncome_Location.Items.Count == 0)
            {
                bool thisValid;
                ItemViewModel row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = " ";
                row.LineThree = "";
                vmIncome_Location.Items.Add(row);

                foreach (commonclass.ClassUserLocNode onuln in oul.Items)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (onuln.ifuse != "Y") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = onuln.name;
                        row.LineTwo = onuln.location;
                        row.LineThree = onuln.uid;
                        vmIncome_Location.Items.Add(row) ;
                    }
                }
            }
        }


        /// <summary>
        /// Income type rows come from App.mType2; restoreBook selects them by position for the
        /// property codes "W", "M" and "I".
        /// </summary>
        private void initVMIncome_Type()
        {
            if (vmIncome_Type.Items.Count == 0)
            {
                ItemViewModel row;
                foreach (string type2 in App.mType2)
                {
                    row = new ItemViewModel();
                    row.LineOne = type2;
                    vmIncome_Type.Items.Add(row);
                }
            }
        }

        /// <summary>
        /// Transfer main items are those with ptopid "23"; the flow otherwise matches the expense
        /// and income versions and ends by rebuilding the transfer sub list.
        /// </summary>
        private void initVMTransfer_ItemsMain()
        {
            ItemViewModel row;

            if (vmTransfer_ItemsMain.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmTransfer_ItemsMain.Items.Add(row);
            }

            if (vmTransfer_ItemsMain.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserItemsMainNode ouimn in ouim.jItems)
                {
                    if (ouimn.ptopid == "23")
                    {
                        thisValid = true;
                        if (Settings.accountRecordMode.Value != "U")
                        {
                            if (ouimn.zenable != "Y") { thisValid = false; }
                        }

                        if (thisValid)
                        {

                            row = new ItemViewModel();
                            row.LineOne = ouimn.ztypename;
                            row.LineTwo = ouimn.uid;
                            row.LineThree = "";
                            vmTransfer_ItemsMain.Items.Add(row);
                        }
                    }
                }
            }


            if (vmTransfer_ItemsMain.Items.Count > 1)
            {
                if (transfer_ptopid.SelectedIndex == 0)
                {
                    transfer_ptopid.SelectedIndex = 1;
                }

            }


            initVMTransfer_ItemsSub();
            
        }


        /// <summary>
        /// Transfer copy of the sub-item rebuild, filtered by the transfer draft's ptopid.
        /// </summary>
        private void initVMTransfer_ItemsSub()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou = -1;

            if (vmTransfer_ItemsSub.Items.Count > 0)
            {
                ifAdd = false;
                lastSelectYou = transfer_pitem.SelectedIndex;
                transfer_pitem.SelectedIndex = 0;

                for (int i = vmTransfer_ItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmTransfer_ItemsSub.Items.RemoveAt(i);
                }
            }


            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmTransfer_ItemsSub.Items.Add(row);

            }


            bool thisValid;
            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {
                if (ouisn.ptopid == Settings.userBookNode_Transfer.Value.ptopid)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouisn.zcomuse != "Y") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = ouisn.ztypename;
                        row.LineTwo = ouisn.uid;
                        row.LineThree = "";
                        vmTransfer_ItemsSub.Items.Add(row);
                    }
                }
            }

            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmTransfer_ItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                transfer_pitem.SelectedIndex = lastSelectYou;
            }
        }


        /// <summary>
        /// Both transfer account pickers are filled from the same account list, so the same account
        /// can be chosen on both sides; saveCheck rejects that case at save time.
        /// </summary>
        private void initVMTransfer_AccountFrom()
        {
            ItemViewModel row;

            if (vmTransfer_AccountFrom.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmTransfer_AccountFrom.Items.Add(row);
            }

            if (vmTransfer_AccountFrom.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserAccountNode ouan in oua.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouan.zstatus != "OPEN") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = ouan.zaccname;
                        row.LineTwo = ouan.id;
                        row.LineThree = ouan.pgcurrency;
                        vmTransfer_AccountFrom.Items.Add(row);
                    }
                }
            }

            if (vmTransfer_AccountFrom.Items.Count > 1)
            {
                if (transfer_fromaccid.SelectedIndex == 0)
                {
                    transfer_fromaccid.SelectedIndex = 1;
                }
            }
        }


        /// <summary>
        /// Destination-account list; its LineTwo is written to ptoaccid by
        /// transfer_toaccid_SelectionChanged.
        /// </summary>
        private void initVMTransfer_AccountTo()
        {
            ItemViewModel row;

            if (vmTransfer_AccountTo.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmTransfer_AccountTo.Items.Add(row);
            }

            if (vmTransfer_AccountTo.Items.Count == 1)
            {
                bool thisValid;
                foreach (ClassUserAccountNode ouan in oua.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (ouan.zstatus != "OPEN") { thisValid = false; }
                    }

                    if (thisValid)
                    {
                        row = new ItemViewModel();
                        row.LineOne = ouan.zaccname;
                        row.LineTwo = ouan.id;
                        row.LineThree = ouan.pgcurrency;
                        vmTransfer_AccountTo.Items.Add(row);
                    }
                }
            }

            if (vmTransfer_AccountTo.Items.Count > 1)
            {
                if (transfer_toaccid.SelectedIndex == 0)
                {
                    transfer_toaccid.SelectedIndex = 1;
                }

            }
        }


        
        /// <summary>
        /// Transfer copy of the diary list, built once while empty.
        /// </summary>
        private void initVMTransfer_Diary()
        {
            if (vmTransfer_Diary.Items.Count == 0)
            {
                bool thisValid;
                ItemViewModel row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmTransfer_Diary.Items.Add(row);

                foreach (ClassDiaryNode oudn in oud.jItems)
                {
                    thisValid = true;
                    if (Settings.accountRecordMode.Value != "U")
                    {
                        if (oudn.zinlist != "0") { thisValid = false; }
                    }

                    if (thisValid)
                    {

                        row = new ItemViewModel();
                        row.LineOne = oudn.ztitle;
                        row.LineTwo = oudn.uid;
                        vmTransfer_Diary.Items.Add(row);
                    }
                }
            }
        }



        

        /// <summary>
        /// Discards all three drafts: for expense and income it deletes the stored photo, clears
        /// the picture and coordinates shown, and resets the node with a new id; the transfer draft
        /// is reset the same way. restoreBook then pushes the fresh drafts into every control.
        /// </summary>
        private void resetCurrentRecord()
        {
            
            // 清空支出圖片
            string filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);
            // Isolated-storage paths here and in the photo methods take the form
            // "\UMPhoto{uid}.jpg" at the store's root.
            var fileExName = "\\" + filexName;
            Settings.userBookNode_Expense.Value.reset();
            Settings.userBookNode_Expense.Value.generateID();

            expense_image.Source = null;
            expense_LatitudeLongitude.Text = "";
            
            // FileExists is checked first so a draft that never had a photo causes no delete
            // attempt.
            using (System.IO.IsolatedStorage.IsolatedStorageFile isoFile = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.FileExists(fileExName))
                {
                    isoFile.DeleteFile(fileExName);
                }
            }


            // 清空收入圖片
            filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Income.Value.uid);
            fileExName = "\\" + filexName;
            Settings.userBookNode_Income.Value.reset();
            Settings.userBookNode_Income.Value.generateID();

            income_image.Source = null;
            income_LatitudeLongitude.Text = "";
            
            using (System.IO.IsolatedStorage.IsolatedStorageFile isoFile = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.FileExists(fileExName))
                {
                    isoFile.DeleteFile(fileExName);
                }
            }


            // 清空轉帳
            Settings.userBookNode_Transfer.Value.reset();
            Settings.userBookNode_Transfer.Value.generateID();
            income_LatitudeLongitude.Text = "";

            // 系統回復原始設定
            restoreBook();


        }


        #region saveCheck(), 檢查內容是否正 Begin
        /// <summary>
        /// Validates only the draft of the selected pivot and stops at the first problem, showing a
        /// toast and returning false; saveRecord runs only when this returns true. The other two
        /// drafts are not checked.
        /// </summary>
        private bool saveCheck()
        {
            bool result = true;
            double currAmount = 0;
            double currTotal = 0;
            
            // Focus moves to each main-item picker in turn, ending on the transfer one, so any
            // text box that was being edited loses focus before the draft values are read.
            expense_ptopid.Focus();
            income_ptopid.Focus();
            transfer_ptopid.Focus();



            if (pivot1.SelectedIndex == 0)
            {
                try
                {
                    // zmoney has already been normalized by the TextChanged handler, which turns
                    // unparsable input into "0". For example, typing "abc" stores "0", which fails
                    // here as zero rather than going to the catch below. Only a value equal to
                    // zero is rejected by this check.
                    currAmount = Double.Parse(Settings.userBookNode_Expense.Value.zmoney);
                    if (currAmount == 0)
                    {
                        ClassMainData.toastMessage("不正確內容", "金額欄位不可為0");
                        result = false;
                        return result;
                    }
                }
                catch
                {
                    ClassMainData.toastMessage("不正確內容", "金額欄位只能夠填寫大於零的數值");
                    result = false;
                    return result;
                }

                // Both the main item and the sub item must be set; in simple mode both come from
                // the single combined row chosen in expense_ptopid.
                if ((Settings.userBookNode_Expense.Value.ptopid.Trim() == "") || (Settings.userBookNode_Expense.Value.pitemid.Trim() == ""))
                {
                    ClassMainData.toastMessage("不正確內容", "科目與次科目不可為空白");
                    result = false;
                    return result;
                }

                

                if (Settings.userBookNode_Expense.Value.paccid.Trim() == "")
                {
                    ClassMainData.toastMessage("不正確內容", "帳戶欄位不可空白");
                    result = false;
                    return result;
                }


                // For an installment record, zinsnums must parse as an integer and ztotal as a
                // double, or the catch reports both fields. For example, zinsnums "" throws and is
                // reported, while zinsnums "6" with ztotal "1" fails the currTotal <= 1 test.
                if (Settings.userBookNode_Expense.Value.zifins == "Y")
                {
                    try
                    {
                        int checkInt = Int32.Parse(Settings.userBookNode_Expense.Value.zinsnums);
                        currTotal = Double.Parse(Settings.userBookNode_Expense.Value.ztotal);

                        if (currTotal <= 1)
                        {
                            ClassMainData.toastMessage("不正確內容", "分期期數必須大於1");
                            result = false;
                            return result;
                        }

                        // currAmount was parsed above and is known to be non-zero, so this test
                        // fails only for a negative amount.
                        if (currAmount <= 0)
                        {
                            ClassMainData.toastMessage("不正確內容", "頭期款金額不可為0");
                            result = false;
                            return result;
                        }

                    }
                    catch
                    {
                        ClassMainData.toastMessage("不正確內容", "分期付款的分期期數與頭期款金額必須為數字");
                        result = false;
                        return result;
                    }
                }
                else
                {
                    // A record without installments is saved with both installment fields as empty
                    // strings, whatever was typed into them earlier.
                    Settings.userBookNode_Expense.Value.zinsnums = "";
                    Settings.userBookNode_Expense.Value.ztotal = "";
                }

            }
            else if (pivot1.SelectedIndex == 1)
            {
                try
                {
                    // The income draft goes through the same amount, item and account checks as
                    // expense, with no installment fields.
                    currAmount = Double.Parse(Settings.userBookNode_Income.Value.zmoney);
                    if (currAmount == 0)
                    {
                        ClassMainData.toastMessage("不正確內容", "金額欄位不可為0");
                        result = false;
                        return result;
                    }

                }
                catch
                {
                    ClassMainData.toastMessage("不正確內容", "金額欄位只能夠填寫大於零的數值");
                    result = false;
                    return result;
                }


                if ((Settings.userBookNode_Income.Value.ptopid.Trim() == "") || (Settings.userBookNode_Income.Value.pitemid.Trim() == ""))
                {
                    ClassMainData.toastMessage("不正確內容", "科目與次科目不可為空白");
                    result = false;
                    return result;
                }

                

                if (Settings.userBookNode_Income.Value.paccid.Trim() == "")
                {
                    ClassMainData.toastMessage("不正確內容", "帳戶欄位不可空白");
                    result = false;
                    return result;
                }
            }
            else if (pivot1.SelectedIndex == 2)
            {
                try
                {
                    // Transfers check both account ids instead of paccid, then reject a transfer
                    // whose source and destination ids are equal after trimming.
                    currAmount = Double.Parse(Settings.userBookNode_Transfer.Value.zmoney);
                    if (currAmount == 0)
                    {
                        ClassMainData.toastMessage("不正確內容", "金額欄位不可為0");
                        result = false;
                        return result;
                    }

                }
                catch
                {
                    ClassMainData.toastMessage("不正確內容", "金額欄位只能夠填寫大於零的數值");
                    result = false;
                    return result;
                }


                if ((Settings.userBookNode_Transfer.Value.ptopid.Trim() == "") || (Settings.userBookNode_Transfer.Value.pitemid.Trim() == ""))
                {
                    ClassMainData.toastMessage("不正確內容", "科目或次科目不可為空白");
                    result = false;
                    return result;
                }

                

                if ((Settings.userBookNode_Transfer.Value.pfromaccid.Trim() == "") || (Settings.userBookNode_Transfer.Value.ptoaccid.Trim() == ""))
                {
                    ClassMainData.toastMessage("不正確內容", "轉出帳戶或轉入帳戶皆不可為空白");
                    result = false;
                    return result;
                }

                

                if (Settings.userBookNode_Transfer.Value.pfromaccid.Trim() == Settings.userBookNode_Transfer.Value.ptoaccid.Trim())
                {
                    ClassMainData.toastMessage("不正確內容", "轉出帳戶與轉入帳戶不可為同一個帳戶");
                    result = false;
                    return result;
                }
            }

            return result;
        }
        #endregion saveCheck() End




        /// <summary>
        /// Takes the draft of the selected pivot, stamps its type unless editing, normalizes the
        /// amount strings, then saves it. Local saves go to the book file (and for edits also to a
        /// second book) and are followed by a fresh draft or a return to the previous page; remote
        /// saves go through prepareUpdate.
        /// </summary>
        private void saveRecord()
        {
            ClassUserBookNode ourUserBookNode = new ClassUserBookNode();
            // A fresh ClassUserBook read just before saving, so records added elsewhere since the
            // page opened are not lost when the file is rewritten.
            oub = new ClassUserBook();
            oub.ReadDefinition();
            // Same focus sequence as in saveCheck, so pending text edits are committed before the
            // draft is copied.
            expense_ptopid.Focus();
            income_ptopid.Focus();
            transfer_ptopid.Focus();


            if (pivot1.SelectedIndex == 0)
            {
                ourUserBookNode = Settings.userBookNode_Expense.Value;
                // Only expense records carry installment data, so only the expense draft gets
                // switch_zifins_BeforeSave.
                ourUserBookNode.switch_zifins_BeforeSave();
            }
            else if (pivot1.SelectedIndex == 1)
            {
                ourUserBookNode = Settings.userBookNode_Income.Value;
            }
            else
            {
                ourUserBookNode = Settings.userBookNode_Transfer.Value; 
            }




            

            // The type comes from the pivot only for new records: index 0 becomes "EXP", 1 "INC"
            // and 2 "TRANS". In update mode the pivot is pinned by lockPivot and the node keeps
            // the type it already has.
            if (Settings.accountRecordMode.Value != "U")
            {
                switch (pivot1.SelectedIndex)
                {
                    case 0:
                        // 支出 Expense
                        ourUserBookNode.ztype = "EXP";
                        break;
                    case 1:
                        // 收入 Income
                        ourUserBookNode.ztype = "INC";
                        break;
                    case 2:
                        // 轉帳 Transfer
                        ourUserBookNode.ztype = "TRANS";
                        break;
                }
            }





            //修正金額格式
            if (ourUserBookNode.zmoney.IndexOf(".") >= 0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(ourUserBookNode.zmoney);
                }
                catch
                {
                    dAmount = 0;
                }
                ourUserBookNode.zmoney = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(ourUserBookNode.zmoney);
                }
                catch
                {
                    iAmount = 0;
                }
                ourUserBookNode.zmoney = iAmount.ToString();
            }
            
            // ztomoney and zfee get the same rewrite; if either is null, IndexOf throws and the
            // outer catch skips the rest of this block, leaving those fields as they were.
            try
            {
                if (ourUserBookNode.ztomoney.IndexOf(".") >= 0)
                {
                    double dAmount = 0;
                    try
                    {
                        dAmount = Double.Parse(ourUserBookNode.ztomoney);
                    }
                    catch
                    {
                        dAmount = 0;
                    }
                    ourUserBookNode.ztomoney = dAmount.ToString();
                }
                else
                {
                    int iAmount = 0;
                    try
                    {
                        iAmount = Int32.Parse(ourUserBookNode.ztomoney);
                    }
                    catch
                    {
                        iAmount = 0;
                    }
                    ourUserBookNode.ztomoney = iAmount.ToString();
                }

                if (ourUserBookNode.zfee.IndexOf(".") >= 0)
                {
                    double dAmount = 0;
                    try
                    {
                        dAmount = Double.Parse(ourUserBookNode.zfee);
                    }
                    catch
                    {
                        dAmount = 0;
                    }
                    ourUserBookNode.zfee = dAmount.ToString();
                }
                else
                {
                    int iAmount = 0;
                    try
                    {
                        iAmount = Int32.Parse(ourUserBookNode.zfee);
                    }
                    catch
                    {
                        iAmount = 0;
                    }
                    ourUserBookNode.zfee = iAmount.ToString();
                }
            }
            catch
            {
            }





            // accountRecordSource "L" means the record is saved to the local book file; any other
            // value sends it to the server through prepareUpdate.
            if (Settings.accountRecordSource.Value == "L")
            {
                // "N" and "A" are handled the same way: the node is appended to the book and the
                // file is rewritten.
                if (Settings.accountRecordMode.Value == "N")
                {
                    oub.Items.Add(ourUserBookNode);
                    oub.writeFile();
                    ClassMainData.toastMessage("提示訊息", "該紀錄已經儲存了");

                }
                else if (Settings.accountRecordMode.Value == "A")
                {
                    oub.Items.Add(ourUserBookNode);
                    oub.writeFile();
                    ClassMainData.toastMessage("提示訊息", "該紀錄已經儲存了");
                }
                else if (Settings.accountRecordMode.Value == "U")
                {
                    // findID returns the index of the record with this uid, or a negative number
                    // when it is absent; only an existing record is replaced.
                    int yyy = oub.findID(ourUserBookNode.uid);
                    if (yyy >= 0)
                    {
                        oub.Items[yyy] = ourUserBookNode;
                        oub.writeFile();

                        // A second ClassUserBook, built with an empty-string argument, is read and
                        // patched the same way; the success toast appears only when the uid is
                        // also found there, and nothing is shown if it is missing only from that
                        // second book.
                        ClassUserBook oubbb = new ClassUserBook("");
                        oubbb.ReadDefinition();
                        int iiDelete = oubbb.findID(ourUserBookNode.uid);
                        if (iiDelete >= 0)
                        {
                            oubbb.Items[iiDelete] = ourUserBookNode;
                            oubbb.writeFile();
                            ClassMainData.toastMessage("提示訊息", "該紀錄已經儲存了");
                        }
                    }
                    else
                    {
                        ClassMainData.toastMessage("提示訊息", "無法發現該紀錄，所以無法儲存");
                    }
                }

                // Set after every local save attempt, including an update whose record was not
                // found.
                Settings.refreshQueryCondition.Value = true;

                // After adding a record the page stays open with a fresh draft; after an update it
                // goes back to the previous page.
                switch (Settings.accountRecordMode.Value)
                {
                    case "N":
                    case "A":
                        ClassUserBookNode newUserBookNode = new ClassUserBookNode();
                        newUserBookNode.reset();
                        newUserBookNode.generateID();
                        // Each keepRecordColumn flag copies one group of fields from the saved
                        // node into the new draft. For example, with only Account kept, the next
                        // expense starts with the same main and sub item but with today's defaults
                        // for everything else.
                        if (Settings.keepRecordColumn.Value.Date == true)
                        {
                            newUserBookNode.zdate = ourUserBookNode.zdate;
                            newUserBookNode.ztime = ourUserBookNode.ztime;
                        }
                        if (Settings.keepRecordColumn.Value.Account == true)
                        {
                            newUserBookNode.ptopid = ourUserBookNode.ptopid;
                            newUserBookNode.pitemid = ourUserBookNode.pitemid;
                        }
                        if (Settings.keepRecordColumn.Value.Pacc == true)
                        {
                            newUserBookNode.paccid = ourUserBookNode.paccid;
                            newUserBookNode.pfromaccid = ourUserBookNode.pfromaccid;
                            newUserBookNode.ptoaccid = ourUserBookNode.ptoaccid;
                        }
                        if (Settings.keepRecordColumn.Value.Pprju == true)
                        {
                            newUserBookNode.pprjuid = ourUserBookNode.pprjuid;
                        }
                        if (Settings.keepRecordColumn.Value.StatAttribute == true)
                        {
                            newUserBookNode.property = ourUserBookNode.property;
                        }
                        if (Settings.keepRecordColumn.Value.Location == true)
                        {
                            newUserBookNode.plocation = ourUserBookNode.plocation;
                        }


                        // Only the draft slot matching the saved type is replaced; the other two
                        // drafts keep their unsaved input.
                        switch (ourUserBookNode.ztype)
                        {
                            case "EXP":
                                Settings.userBookNode_Expense.Value = newUserBookNode;
                                break;
                            case "INC":
                                Settings.userBookNode_Income.Value = newUserBookNode;
                                break;
                            case "TRANS":
                                Settings.userBookNode_Transfer.Value = newUserBookNode;
                                break;
                        }


                        // restoreBook points the pickers at the new draft, and the initVM calls
                        // that follow move any picker left on the placeholder to row 1. For
                        // example, a new draft with an empty ptopid restores index 0, then
                        // initVMItemsMain selects row 1, whose handler writes that item's id into
                        // the draft.
                        restoreBook();
                        initVMItemsMain();
                        initVMAccount();
                        initVMIncome_ItemsMain();
                        initVMIncome_Account();
                        initVMTransfer_ItemsMain();
                        initVMTransfer_AccountFrom();
                        initVMTransfer_AccountTo();

                        break;
                    case "U":
                        this.NavigationService.GoBack();
                        break;
                }
            }
            else
            {
                // The server path sends exactly one node: tmpub is cleared and refilled with this
                // node, and prepareUpdate decides whether a photo upload comes first.
                updateUserBookAction = "EDIT";

                tmpub.Items.Clear();
                tmpub.Items.Add(ourUserBookNode);
                prepareUpdate();
            }

        }


        #region restoreBook  Begin
        /// <summary>
        /// Copies all three drafts into their controls. Pickers are matched in several ways: most
        /// compare LineOne with the name that findName returns for the stored id; the income item
        /// pickers compare LineTwo with the id itself; location pickers compare LineTwo with the
        /// stored location text. The first matching row wins, and when none matches the picker
        /// falls back to the placeholder at index 0.
        /// </summary>
        private void restoreBook()
        {

            string tempStr="";
            int intNums=0;



            //支出資料還原
            #region 支出 Begin
            try
            {
                // A zdate or ztime that fails DateTime.Parse leaves the control at its current
                // value, so a broken date does not stop the rest of the restore.
                expense_zdate.Value = DateTime.Parse(Settings.userBookNode_Expense.Value.zdate);
            }
            catch
            {
            }
            

            try
            {
                expense_ztime.Value = DateTime.Parse(Settings.userBookNode_Expense.Value.ztime);
            }
            catch
            {
            }


            tempStr = "";
            intNums = 0;
            if (Settings.simpleMode.Value == false)
            {

                //指向失敗Array Begin
                tempStr = ouim.findName(Settings.userBookNode_Expense.Value.ptopid);
                intNums = 0;
                for (int iii = 0; iii < vmItemsMain.Items.Count; iii++)
                {
                    ItemViewModel ivm = vmItemsMain.Items[iii];
                    if (ivm.LineOne == tempStr)
                    {
                        intNums = iii;
                        break;
                    }
                }
                expense_ptopid.SelectedIndex = intNums;

                tempStr = "";
                intNums = 0;
                tempStr = ouis.findName(Settings.userBookNode_Expense.Value.pitemid);
                intNums = 0;
                for (int iii = 0; iii < vmItemsSub.Items.Count; iii++)
                {
                    ItemViewModel ivm = vmItemsSub.Items[iii];
                    if (ivm.LineOne == tempStr)
                    {
                        intNums = iii;
                        break;
                    }
                }
                // Setting this index fires expense_pitem_SelectionChanged, which stores that row's
                // LineTwo as pitemid.
                expense_pitem.SelectedIndex = intNums;
            }
            else
            {
                //指向失敗Array Begin
                intNums = 0;
                for (int iii = 0; iii < vmItemsMain.Items.Count; iii++)
                {
                    ItemViewModel ivm = vmItemsMain.Items[iii];
                    if (Settings.userBookNode_Expense.Value.ptopid == ivm.LineTwo)
                    {
                        if (Settings.userBookNode_Expense.Value.pitemid == ivm.LineThree)
                        {
                            intNums = iii;
                            break;
                        }
                    }
                }
                expense_ptopid.SelectedIndex = intNums;

            }



            tempStr = "";
            intNums = 0;
            tempStr = oua.findName(Settings.userBookNode_Expense.Value.paccid);
            intNums = 0;
            for (int iii = 0; iii < vmAccount.Items.Count; iii++)
            {
                ItemViewModel ivm = vmAccount.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            expense_paccid.SelectedIndex = intNums;
            //指向失敗Array End


            expense_zmoney.Text = Settings.userBookNode_Expense.Value.zmoney;






            // The installment fields are filled only when zifins is "Y"; refreshZifins then shows
            // or hides them to match the checkbox.
            if (Settings.userBookNode_Expense.Value.zifins == "Y")
            {
                expense_zifinsUse.IsChecked = true;
                expense_ztotal.Text = Settings.userBookNode_Expense.Value.ztotal;
                expense_zinsnums.Text = Settings.userBookNode_Expense.Value.zinsnums;
            }
            else
            {
                expense_zifinsUse.IsChecked = false;
            }
            refreshZifins();


            // The invoice line shows zinvoice1 followed by the count in zinvoice2; an empty
            // zinvoice1 clears the line.
            if (Settings.userBookNode_Expense.Value.zinvoice1.Trim() == "")
            {
                expense_zinvoice.Text = "";
            }
            else
            {
                expense_zinvoice.Text = string.Format("{0}, 共 {1} 張", Settings.userBookNode_Expense.Value.zinvoice1, Settings.userBookNode_Expense.Value.zinvoice2);

            }


            expense_zmemo.Text = Settings.userBookNode_Expense.Value.zexpnote;



            tempStr = "";
            intNums = 0;
            tempStr = oud.findName(Settings.userBookNode_Expense.Value.pprjuid);
            intNums = 0;
            for (int iii = 0; iii < vmDiary.Items.Count; iii++)
            {
                ItemViewModel ivm = vmDiary.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            expense_dialy.SelectedIndex = intNums;



            #region 有property會去指定expense_type.SelectedIndex使用
            // Expense property codes map to fixed positions: "N" 0, "W" 1 and "I" 2. Any other
            // value, such as "", is rewritten to "N" in the draft and index 0 is selected.
            switch (Settings.userBookNode_Expense.Value.property)
            {
                case "N":
                    expense_type.SelectedIndex = 0;
                    break;
                case "W":
                    expense_type.SelectedIndex = 1;
                    break;
                case "I":
                    expense_type.SelectedIndex = 2;
                    break;
                default:
                    Settings.userBookNode_Expense.Value.property = "N";
                    expense_type.SelectedIndex = 0;
                    break;
            }
            #endregion 有property會去指定expense_type.SelectedIndex使用



            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            // Locations are matched by their stored text, the same value the location handler
            // writes from LineTwo.
            tempStr = Settings.userBookNode_Expense.Value.plocation;
            intNums = 0;


            
            for (int iii = 0; iii < vmLocation.Items.Count; iii++)
            {
                ItemViewModel ivm = vmLocation.Items[iii];
                if (ivm.LineTwo == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            expense_plocation.SelectedIndex = intNums;
            //指向失敗Array End




            try
            {
                // A local photo named by pphoto is shown first. Only when pphoto is null does Trim
                // throw, and the catch then tries the remote image recorded by pimguid and
                // pimgurl.
                if (Settings.userBookNode_Expense.Value.pphoto.Trim() == "")
                {
                    expense_image.Source = null;
                }
                else
                {
                    this.refreshExpensePhoto();
                }
            }
            catch
            {
                if (Settings.userBookNode_Expense.Value.pimguid.Trim() == "")
                {
                    expense_image.Source = null;
                }
                else
                {
                    this.refreshExpenseRemotePhoto();
                }
            }

            


            
            
            // A null zlat is turned into empty zlat and zlng, so later Trim calls on these fields
            // do not meet null; non-empty coordinates are shown as "(lat,lng)".
            if (Settings.userBookNode_Expense.Value.zlat == null)
            {
                Settings.userBookNode_Expense.Value.zlat = "";
                Settings.userBookNode_Expense.Value.zlng = "";
            }
            else if (Settings.userBookNode_Expense.Value.zlat.Trim() != "")
            {
                string tstr = string.Format("({0},{1})", Settings.userBookNode_Expense.Value.zlat, Settings.userBookNode_Expense.Value.zlng);
                expense_LatitudeLongitude.Text = tstr;

            }
            else
            {
                expense_LatitudeLongitude.Text = "";

            }


            #endregion 支出 End
            //支出資料還原結束END



            #region 收入 Begin
            //收入資料還原Begin
            try
            {
                income_zdate.Value = DateTime.Parse(Settings.userBookNode_Income.Value.zdate);
            }
            catch
            {
            }

            try
            {
                income_ztime.Value = DateTime.Parse(Settings.userBookNode_Income.Value.ztime);
            }
            catch
            {
            }



            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = ouim.findName(Settings.userBookNode_Income.Value.ptopid);
            intNums = 0;
            for (int iii = 0; iii < vmIncome_ItemsMain.Items.Count; iii++)
            {
                ItemViewModel ivm = vmIncome_ItemsMain.Items[iii];
                // Income main items are matched by id in LineTwo rather than by display name, so
                // two items with the same name stay distinct here.
                if (ivm.LineTwo == Settings.userBookNode_Income.Value.ptopid)
                {
                    intNums = iii;
                    break;
                }
            }
            income_ptopid.SelectedIndex = intNums;


            tempStr = "";
            intNums = 0;
            tempStr = ouis.findName(Settings.userBookNode_Income.Value.pitemid);
            intNums = 0;
            for (int iii = 0; iii < vmIncome_ItemsSub.Items.Count; iii++)
            {
                ItemViewModel ivm = vmIncome_ItemsSub.Items[iii];
                if (ivm.LineTwo == Settings.userBookNode_Income.Value.pitemid)
                {
                    intNums = iii;
                    break;
                }
            }
            income_pitem.SelectedIndex = intNums;


            tempStr = "";
            intNums = 0;
            tempStr = oua.findName(Settings.userBookNode_Income.Value.paccid);
            intNums = 0;
            for (int iii = 0; iii < vmIncome_Account.Items.Count; iii++)
            {
                ItemViewModel ivm = vmIncome_Account.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            income_paccid.SelectedIndex = intNums;
            //指向失敗Array End

            income_zmoney.Text = Settings.userBookNode_Income.Value.zmoney;



            income_zmemo.Text = Settings.userBookNode_Income.Value.zexpnote;

            tempStr = "";
            intNums = 0;
            tempStr = oud.findName(Settings.userBookNode_Income.Value.pprjuid);
            intNums = 0;
            for (int iii = 0; iii < vmIncome_Diary.Items.Count; iii++)
            {
                ItemViewModel ivm = vmIncome_Diary.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            income_dialy.SelectedIndex = intNums;


            // Income property codes map as "W" 0, "M" 1 and "I" 2; any other value becomes "W"
            // with index 0.
            switch (Settings.userBookNode_Income.Value.property)
            {
                case "W":
                    income_type.SelectedIndex = 0;
                    break;
                case "M":
                    income_type.SelectedIndex = 1;
                    break;
                case "I":
                    income_type.SelectedIndex = 2;
                    break;
                default:
                    Settings.userBookNode_Income.Value.property = "W";
                    income_type.SelectedIndex = 0;
                    break;
            }



            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = Settings.userBookNode_Income.Value.plocation;
            intNums = 0;
            for (int iii = 0; iii < vmIncome_Location.Items.Count; iii++)
            {
                ItemViewModel ivm = vmIncome_Location.Items[iii];
                if (ivm.LineTwo == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            income_plocation.SelectedIndex = intNums;
            //指向失敗Array End




            try
            {
                // An empty pphoto leaves income_image unchanged; a null pphoto makes Trim throw,
                // and the catch falls back to the remote image if pimguid is set.
                if (Settings.userBookNode_Income.Value.pphoto.Trim() != "")
                {
                    refreshIncomePhoto();
                }
            }
            catch
            {
                if (Settings.userBookNode_Income.Value.pimguid.Trim() == "")
                {
                    income_image.Source = null;
                }
                else
                {
                    refreshIncomeRemotePhoto();
                }
            }






            if (Settings.userBookNode_Income.Value.zlat == null)
            {
                Settings.userBookNode_Income.Value.zlat = "";
                Settings.userBookNode_Income.Value.zlng = "";
            }
            else if (Settings.userBookNode_Income.Value.zlat.Trim() != "")
            {
                string tstr = string.Format("({0},{1})", Settings.userBookNode_Income.Value.zlat, Settings.userBookNode_Income.Value.zlng);
                income_LatitudeLongitude.Text = tstr;

            }
            else
            {
                income_LatitudeLongitude.Text = "";
            }
            #endregion 收入 End
            //收入資料還原結束END



            #region 轉帳 Begin
            //轉帳還原開始begin

            try
            {
                // The transfer section restores dates, both items, both accounts, the three
                // amounts, memo, diary and coordinates; transfers have no type picker, location
                // picker or photo here.
                transfer_zdate.Value = DateTime.Parse(Settings.userBookNode_Transfer.Value.zdate);
            }
            catch
            {
            }

            try
            {
                transfer_ztime.Value = DateTime.Parse(Settings.userBookNode_Transfer.Value.ztime);
            }
            catch
            {
            }


            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = ouim.findName(Settings.userBookNode_Transfer.Value.ptopid);
            intNums = 0;
            for (int iii = 0; iii < vmTransfer_ItemsMain.Items.Count; iii++)
            {
                ItemViewModel ivm = vmTransfer_ItemsMain.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            transfer_ptopid.SelectedIndex = intNums;
            //指向失敗Array End

            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = ouis.findName(Settings.userBookNode_Transfer.Value.pitemid);
            intNums = 0;
            for (int iii = 0; iii < vmTransfer_ItemsSub.Items.Count; iii++)
            {
                ItemViewModel ivm = vmTransfer_ItemsSub.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            transfer_pitem.SelectedIndex = intNums;
            //指向失敗Array End



            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = oua.findName(Settings.userBookNode_Transfer.Value.pfromaccid);
            intNums = 0;
            for (int iii = 0; iii < vmTransfer_AccountFrom.Items.Count; iii++)
            {
                ItemViewModel ivm = vmTransfer_AccountFrom.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            transfer_fromaccid.SelectedIndex = intNums;
            //指向失敗Array End


            transfer_zmoney.Text = Settings.userBookNode_Transfer.Value.zmoney;
            transfer_zfee.Text = Settings.userBookNode_Transfer.Value.zfee;

            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = oua.findName(Settings.userBookNode_Transfer.Value.ptoaccid);
            intNums = 0;
            for (int iii = 0; iii < vmTransfer_AccountTo.Items.Count; iii++)
            {
                ItemViewModel ivm = vmTransfer_AccountTo.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            transfer_toaccid.SelectedIndex = intNums;
            //指向失敗Array End



            transfer_ztomoney.Text = Settings.userBookNode_Transfer.Value.ztomoney;
            transfer_zmemo.Text = Settings.userBookNode_Transfer.Value.zexpnote;

            //指向失敗Array Begin
            tempStr = "";
            intNums = 0;
            tempStr = oud.findName(Settings.userBookNode_Transfer.Value.pprjuid);
            intNums = 0;
            for (int iii = 0; iii < vmTransfer_Diary.Items.Count; iii++)
            {
                ItemViewModel ivm = vmTransfer_Diary.Items[iii];
                if (ivm.LineOne == tempStr)
                {
                    intNums = iii;
                    break;
                }
            }
            transfer_dialy.SelectedIndex = intNums;
            //指向失敗Array End


            if (Settings.userBookNode_Transfer.Value.zlat == null)
            {
                Settings.userBookNode_Transfer.Value.zlat = "";
                Settings.userBookNode_Transfer.Value.zlng = "";
            }
            else if (Settings.userBookNode_Transfer.Value.zlat.Trim() != "")
            {
                string tstr = string.Format("({0},{1})", Settings.userBookNode_Transfer.Value.zlat, Settings.userBookNode_Transfer.Value.zlng);
                transfer_LatitudeLongitude.Text = tstr;

            }
            else
            {
                transfer_LatitudeLongitude.Text = "";
            }
            #endregion 轉帳 End
            //轉帳還原開始END
        }
        #endregion restoreBook END


        /// <summary>
        /// Shows the two installment fields and their labels only while the installment checkbox is
        /// checked.
        /// </summary>
        private void refreshZifins()
        {
            if (expense_zifinsUse.IsChecked == true)
            {
                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Visible;
                expense_zinsnums.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_zinsnums.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal.Visibility = System.Windows.Visibility.Collapsed;

            }

        }


        /// <summary>
        /// Loads the expense photo from isolated storage only when no image is shown yet, so a
        /// picture just chosen through savePhoto is not replaced by a reload from disk.
        /// </summary>
        private void refreshExpensePhoto()
        {

            if (expense_image.Source == null)
            {
                string filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);
                var fileExName = "\\" + filexName;

                using (System.IO.IsolatedStorage.IsolatedStorageFile oLocalIsoFile = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (oLocalIsoFile.FileExists(fileExName))
                    {
                        System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();

                        using (System.IO.IsolatedStorage.IsolatedStorageFileStream oFileStream = oLocalIsoFile.OpenFile(fileExName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            bi.SetSource(oFileStream);
                        }

                        expense_image.Source = bi;
                    }
                }
            }
        }


        /// <summary>
        /// Loads the expense picture from pimgurl when nothing is shown; an empty or malformed URL
        /// throws in the Uri constructor and the catch leaves the image empty.
        /// </summary>
        private void refreshExpenseRemotePhoto()
        {

            if (expense_image.Source == null)
            {
                try
                {
                    System.Windows.Media.ImageSource iss = new BitmapImage(new System.Uri(Settings.userBookNode_Expense.Value.pimgurl));
                    expense_image.Source = iss;
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Income counterpart of refreshExpenseRemotePhoto, reading pimgurl from the income draft.
        /// </summary>
        private void refreshIncomeRemotePhoto()
        {

            if (income_image.Source == null)
            {
                try
                {
                    System.Windows.Media.ImageSource iss = new BitmapImage(new System.Uri(Settings.userBookNode_Income.Value.pimgurl));
                    income_image.Source = iss;
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Income counterpart of refreshExpensePhoto, reading UMPhoto{uid}.jpg for the income
        /// draft's uid.
        /// </summary>
        private void refreshIncomePhoto()
        {

            if (income_image.Source == null)
            {
                string filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Income.Value.uid);
                var fileExName = "\\" + filexName;

                using (System.IO.IsolatedStorage.IsolatedStorageFile oLocalIsoFile = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (oLocalIsoFile.FileExists(fileExName))
                    {
                        System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();

                        using (System.IO.IsolatedStorage.IsolatedStorageFileStream oFileStream = oLocalIsoFile.OpenFile(fileExName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            bi.SetSource(oFileStream);
                        }

                        income_image.Source = bi;
                    }
                }
            }
        }


        #region refreshSubItems Begin
        /// <summary>
        /// Rebuilds the expense sub list after the main item changes, listing every sub item of the
        /// draft's ptopid with no zcomuse or update-mode filter. expense_ptopid_SelectionChanged
        /// sets the picker to 0 before calling this, so the saved index is 0 and the first real sub
        /// item becomes selected; its handler then writes pitemid.
        /// </summary>
        private void refreshSubItems()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou = -1;


            // The placeholder built in initVMItemsMain is kept here; a new one, with spaces in all
            // three lines, is added only if the list was completely empty.
            if (vmItemsSub.Items.Count > 0)
            {

                ifAdd = false;
                //記住指標的值
                lastSelectYou = expense_pitem.SelectedIndex;
                expense_pitem.SelectedIndex = 0;

                for (int i = vmItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmItemsSub.Items.RemoveAt(i);
                }
            }

            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = " ";
                row.LineThree = " ";
                vmItemsSub.Items.Add(row);

            }

            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {

                if (ouisn.ptopid == Settings.userBookNode_Expense.Value.ptopid)
                {
                    row = new ItemViewModel();
                    row.LineOne = ouisn.ztypename;
                    row.LineTwo = ouisn.uid;
                    row.LineThree = " ";
                    vmItemsSub.Items.Add(row);
                }
            }

            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                expense_pitem.SelectedIndex = lastSelectYou;
            }
        }
        #endregion refreshSubItems() END


        #region refreshIncome_SubItems Begin
        /// <summary>
        /// Income counterpart of refreshSubItems, also without the zcomuse filter; the new rows get
        /// no LineThree.
        /// </summary>
        private void refreshIncome_SubItems()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou = -1;

            if (vmIncome_ItemsSub.Items.Count > 0)
            {
                ifAdd = false;
                //記住指標的值
                lastSelectYou = income_pitem.SelectedIndex;
                income_pitem.SelectedIndex = 0;

                for (int i = vmIncome_ItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmIncome_ItemsSub.Items.RemoveAt(i);
                }
            }


            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmIncome_ItemsSub.Items.Add(row);

            }


            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {

                if (ouisn.ptopid == Settings.userBookNode_Income.Value.ptopid)
                {
                    row = new ItemViewModel();
                    row.LineOne = ouisn.ztypename;
                    row.LineTwo = ouisn.uid;
                    vmIncome_ItemsSub.Items.Add(row);
                }
            }

            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmIncome_ItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                income_pitem.SelectedIndex = lastSelectYou;
            }
        }
        #endregion refreshIncome_SubItems() END


        #region refreshTransfer_SubItems
        /// <summary>
        /// Transfer counterpart of refreshSubItems, run when the transfer main item changes.
        /// </summary>
        private void refreshTransfer_SubItems()
        {
            ItemViewModel row;
            bool ifAdd = true;
            int lastSelectYou = -1;

            if (vmTransfer_ItemsSub.Items.Count > 0)
            {
                ifAdd = false;
                //記住指標的值
                lastSelectYou = transfer_pitem.SelectedIndex;
                transfer_pitem.SelectedIndex = 0;

                for (int i = vmTransfer_ItemsSub.Items.Count - 1; i > 0; i--)
                {
                    vmTransfer_ItemsSub.Items.RemoveAt(i);
                }
            }


            if (ifAdd)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineThree = " ";
                row.LineTwo = " ";
                vmTransfer_ItemsSub.Items.Add(row);

            }


            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
            {
                if (ouisn.ptopid == Settings.userBookNode_Transfer.Value.ptopid)
                {
                    row = new ItemViewModel();
                    row.LineOne = ouisn.ztypename;
                    row.LineTwo = ouisn.uid;
                    row.LineThree = "";
                    vmTransfer_ItemsSub.Items.Add(row);
                }
            }

            if (lastSelectYou >= 0)
            {
                if (lastSelectYou == 0)
                {
                    if (vmTransfer_ItemsSub.Items.Count > 1)
                    {
                        lastSelectYou = 1;
                    }
                }

                transfer_pitem.SelectedIndex = lastSelectYou;
            }
        }
        #endregion refreshTransfer_SubItems() END


        #region refreshSimpleItem() Begin
        /// <summary>
        /// Builds the simple-mode expense list once while it holds only the placeholder. Each row
        /// pairs an enabled main item (ptopid "1", zenable "Y") with one of its common-use sub
        /// items (zcomuse "Y"); for example, main item "A" with sub item "B" gives LineOne "A-B",
        /// LineTwo A's uid and LineThree B's uid. Update mode does not widen these filters.
        /// </summary>
        private void refreshSimpleItem()
        {
            ItemViewModel row;

            if (vmItemsMain.Items.Count == 0)
            {
                row = new ItemViewModel();
                row.LineOne = " ";
                row.LineTwo = "";
                row.LineThree = "";
                vmItemsMain.Items.Add(row);
            }

            if (vmItemsMain.Items.Count == 1)
            {
                foreach (ClassUserItemsMainNode ouimn in ouim.jItems)
                {
                    if (ouimn.ptopid == "1")
                    {
                        if (ouimn.zenable == "Y")
                        {
                            foreach (ClassUserItemsSubNode ouisn in ouis.jItems)
                            {
                                if (ouisn.ptopid == ouimn.uid)
                                {
                                    if (ouisn.zcomuse == "Y")
                                    {
                                        row = new ItemViewModel();
                                        row.LineOne = string.Format("{0}-{1}", ouimn.ztypename, ouisn.ztypename);
                                        row.LineTwo = ouimn.uid;
                                        row.LineThree = ouisn.uid;
                                        vmItemsMain.Items.Add(row);

                                    }
                                }
                            }
                        }
                    }
                }

                // As in full mode, the first real row is selected when the picker is still on the
                // placeholder; the handler then writes both ids from that row into the draft.
                if (vmItemsMain.Items.Count > 1)
                {
                    if (expense_ptopid.SelectedIndex == 0)
                    {
                        expense_ptopid.SelectedIndex = 1;
                    }

                }

            }
        }
        #endregion refreshSimpleItem() End






        #region switchToSimpleMode()
        /// <summary>
        /// Shows only date, time, combined item, account, amount and type on the expense page and
        /// hides the sub-item picker and the optional fields. The income and transfer pages are not
        /// changed.
        /// </summary>
        private void switchToSimpleMode()
        {
            expense_zdate_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zdate.Visibility = System.Windows.Visibility.Visible;

            expense_ztime_Label.Visibility = System.Windows.Visibility.Visible;
            expense_ztime.Visibility = System.Windows.Visibility.Visible;

            expense_ptopid_Label.Visibility = System.Windows.Visibility.Visible;
            expense_ptopid.Visibility = System.Windows.Visibility.Visible;
            expense_pitem.Visibility = System.Windows.Visibility.Collapsed;

            expense_paccid_Label.Visibility = System.Windows.Visibility.Visible;
            expense_paccid.Visibility = System.Windows.Visibility.Visible;

            expense_zmoney_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zmoney.Visibility = System.Windows.Visibility.Visible;

            expense_zifinsUse.Visibility = System.Windows.Visibility.Collapsed;
            expense_zinsnums_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_zinsnums.Visibility = System.Windows.Visibility.Collapsed;
            expense_ztotal_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_ztotal.Visibility = System.Windows.Visibility.Collapsed;


            expense_zinvoice_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_zinvoice.Visibility = System.Windows.Visibility.Collapsed;

            expense_zmemo_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_zmemo.Visibility = System.Windows.Visibility.Collapsed;

            expense_dialy_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_dialy.Visibility = System.Windows.Visibility.Collapsed;

            expense_type_Label.Visibility = System.Windows.Visibility.Visible;
            expense_type.Visibility = System.Windows.Visibility.Visible;

            expense_plocation_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_plocation.Visibility = System.Windows.Visibility.Collapsed;

            expense_photo_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_photoButton_Label.Visibility = System.Windows.Visibility.Collapsed;
            expense_image.Visibility = System.Windows.Visibility.Collapsed;

            expense_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
            expense_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;

            expense_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
            expense_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;





            //清除優先選項準備做初始化
            expense_ptopid.SelectedIndex = 0;
            for (int i = vmItemsMain.Items.Count - 1; i >= 1; i--)
            {
                vmItemsMain.Items.RemoveAt(i);
            }



        }
        #endregion switchToSimpleMode() END


        #region switchToNotSimpleMode() Begin
        /// <summary>
        /// Shows every expense field again and cuts both item lists back to their placeholders, so
        /// the following initListContent rebuilds them as separate main and sub lists.
        /// </summary>
        private void switchToNotSimpleMode()
        {
            expense_zdate_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zdate.Visibility = System.Windows.Visibility.Visible;

            expense_ztime_Label.Visibility = System.Windows.Visibility.Visible;
            expense_ztime.Visibility = System.Windows.Visibility.Visible;

            expense_ptopid_Label.Visibility = System.Windows.Visibility.Visible;
            expense_ptopid.Visibility = System.Windows.Visibility.Visible;
            expense_pitem.Visibility = System.Windows.Visibility.Visible;

            expense_paccid_Label.Visibility = System.Windows.Visibility.Visible;
            expense_paccid.Visibility = System.Windows.Visibility.Visible;

            expense_zmoney_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zmoney.Visibility = System.Windows.Visibility.Visible;

            expense_zifinsUse.Visibility = System.Windows.Visibility.Visible;
            expense_zinsnums_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zinsnums.Visibility = System.Windows.Visibility.Visible;
            expense_ztotal_Label.Visibility = System.Windows.Visibility.Visible;
            expense_ztotal.Visibility = System.Windows.Visibility.Visible;

            expense_zinvoice_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zinvoice.Visibility = System.Windows.Visibility.Visible;

            expense_zmemo_Label.Visibility = System.Windows.Visibility.Visible;
            expense_zmemo.Visibility = System.Windows.Visibility.Visible;

            expense_dialy_Label.Visibility = System.Windows.Visibility.Visible;
            expense_dialy.Visibility = System.Windows.Visibility.Visible;

            expense_type_Label.Visibility = System.Windows.Visibility.Visible;
            expense_type.Visibility = System.Windows.Visibility.Visible;

            expense_plocation_Label.Visibility = System.Windows.Visibility.Visible;
            expense_plocation.Visibility = System.Windows.Visibility.Visible;

            expense_photo_Label.Visibility = System.Windows.Visibility.Visible;
            expense_photoButton_Label.Visibility = System.Windows.Visibility.Visible;
            expense_image.Visibility = System.Windows.Visibility.Visible;

            expense_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Visible;
            expense_LatitudeLongitude.Visibility = System.Windows.Visibility.Visible;


            //清除優先選項準備做初始化
            expense_ptopid.SelectedIndex = 0;
            expense_pitem.SelectedIndex = 0;
            for (int i = vmItemsMain.Items.Count - 1; i >= 1; i--)
            {
                vmItemsMain.Items.RemoveAt(i);
            }
            for (int i = vmItemsSub.Items.Count - 1; i >= 1; i--)
            {
                vmItemsSub.Items.RemoveAt(i);
            }


            // The installment fields shown above are hidden again unless the draft is an
            // installment record, and the checkbox is set to match.
            if (Settings.userBookNode_Expense.Value.zifins == "Y")
            {
                expense_zifinsUse.IsChecked = true;
                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Visible;
                expense_zinsnums.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                expense_zifinsUse.IsChecked = false;

                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_zinsnums.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal.Visibility = System.Windows.Visibility.Collapsed;

            }


        }
        #endregion switchToNotSimpleMode() END


        /// <summary>
        /// The menu text depends on simpleMode and is refreshed after every switch.
        /// </summary>
        private void refreshSimpleModeTitle()
        {
            if (Settings.simpleMode.Value == false)
            {
                this.mnItemSwitch.Text = "顯示 精簡介面";
            }
            else
            {
                this.mnItemSwitch.Text = "顯示 完整介面";
            }
        }
        

     

    

        /// <summary>
        /// The pivot lock is reapplied whenever the page changes, so in update mode swiping to
        /// another page snaps back to the record's own page.
        /// </summary>
        private void pivot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lockPivot();
        }

        private void pivot1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            lockPivot();
        }


        /// <summary>
        /// Only in update mode: the page is chosen from the type of Settings.userBookNode (a
        /// separate setting from the three drafts), and the headers of the other pages are blanked.
        /// A type other than "EXP", "INC" or "TRANS", or any other mode, leaves the pivot free.
        /// </summary>
        private void lockPivot()
        {
            string tempPivot = "";
            if (Settings.accountRecordMode.Value == "U")
            {
                tempPivot = Settings.userBookNode.Value.ztype;
                switch (tempPivot)
                {
                    case "EXP":
                        pivot1.SelectedIndex = 0;
                        IncomeItem.Header = "";
                        TransferItem.Header = "";
                        break;
                    case  "INC":
                        pivot1.SelectedIndex = 1;
                        ExpenseItem.Header = "";
                        TransferItem.Header = "";
                        break;
                    case   "TRANS":
                        pivot1.SelectedIndex = 2;
                        ExpenseItem.Header = "";
                        IncomeItem.Header = "";
                        break;
                }

            }
        }


        /// <summary>
        /// Hides fields by profile grade: "E" hides time, photo, coordinates and location on all
        /// three pages, "S" hides only photo and coordinates, and any other grade changes nothing.
        /// It only collapses controls, so it must run after anything that makes them visible again.
        /// </summary>
        private void lockUser()
        {

            if (oup.jItems.grade == "E")
            {
                expense_ztime_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztime.Visibility = System.Windows.Visibility.Collapsed;
                expense_photo_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_photoButton_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_image.Visibility = System.Windows.Visibility.Collapsed;
                expense_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                expense_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;
                expense_plocation_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_plocation.Visibility = System.Windows.Visibility.Collapsed;
                //收入隱蔽
                income_ztime_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_ztime.Visibility = System.Windows.Visibility.Collapsed;

                income_photo_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_photoButton_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_image.Visibility = System.Windows.Visibility.Collapsed;

                income_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                income_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;

                income_plocation_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_plocation.Visibility = System.Windows.Visibility.Collapsed;

                //轉帳隱蔽
                transfer_ztime_Label.Visibility = System.Windows.Visibility.Collapsed;
                transfer_ztime.Visibility = System.Windows.Visibility.Collapsed;

                transfer_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                transfer_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;

            }
            else if (oup.jItems.grade == "S")
            {


                expense_photo_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_photoButton_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_image.Visibility = System.Windows.Visibility.Collapsed;
                expense_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                expense_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;

                //收入隱蔽

                income_photo_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_photoButton_Label.Visibility = System.Windows.Visibility.Collapsed;
                income_image.Visibility = System.Windows.Visibility.Collapsed;

                income_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                income_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;

                //轉帳隱蔽
                transfer_LatitudeLongitude_button.Visibility = System.Windows.Visibility.Collapsed;
                transfer_LatitudeLongitude.Visibility = System.Windows.Visibility.Collapsed;


            }
        }

        #region menuItemSwitch_Click Begin
        /// <summary>
        /// Only new records can change layout. The flag is flipped first because the switch methods
        /// and refreshSimpleModeTitle read it, lockUser re-hides fields the switch made visible,
        /// and initListContent refills the item lists that the switch cut back to their
        /// placeholders.
        /// </summary>
        private void menuItemSwitch_Click(object sender, EventArgs e)
        {
            if ((Settings.accountRecordMode.Value == "N") || (Settings.accountRecordMode.Value == "A"))
            {
                if (Settings.simpleMode.Value == false)
                {
                    Settings.simpleMode.Value = true;
                    switchToSimpleMode();
                    lockUser();
                    refreshSimpleModeTitle();
                }
                else
                {
                    Settings.simpleMode.Value = false;
                    switchToNotSimpleMode();
                    lockUser();
                    refreshSimpleModeTitle();
                }
                initListContent();
            }

            else
            {
                ClassMainData.toastMessage("錯誤訊息", "該功能僅限帳目新增使用" );
            }
            

            
        }
        #endregion menuItemSwitch_Click END


        /// <summary>
        /// Opens the page that sets keepRecordColumn, whose flags saveRecord reads when it prepares
        /// the next draft; it is allowed only while adding records.
        /// </summary>
        private void menuItemKeepColumn_Click(object sender, EventArgs e)
        {
            if ((Settings.accountRecordMode.Value == "N") || (Settings.accountRecordMode.Value == "A"))
            {
                NavigationService.Navigate(new Uri("/pages/accKeepRecord.xaml", UriKind.Relative));
            }
            else
            {
                ClassMainData.toastMessage("錯誤訊息", "該功能僅限帳目新增使用");
            }

        }


        /// <summary>
        /// Save button: nothing is written unless saveCheck accepts the selected draft.
        /// </summary>
        private void appbar_button3_Click(object sender, EventArgs e)
        {
            bool checkResult = saveCheck();
            if (checkResult)
            {
                this.saveRecord();
            }
        }


        /// <summary>
        /// Clear button: refused while editing an existing record, and otherwise run only after the
        /// user confirms; it resets all three drafts, not just the visible one.
        /// </summary>
        private void appbar_button4_Click(object sender, EventArgs e)
        {
            
            if (Settings.accountRecordMode.Value == "U")
            {
                ClassMainData.toastMessage("操作提醒", "您正在更新帳目，無法做清空帳目動作");
                return;
            }
            
            
            if (MessageBox.Show("您確定清空現在輸入的帳目嗎?", "操作提醒", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                resetCurrentRecord();
            }
        }


        private void appbar_buttonDelete_Click(object sender, EventArgs e)
        {

        }




        #region 支出區塊使用的ButtonMedia Begin
        /// <summary>
        /// The chooser's result is saved through savePhoto with action 0, so library pictures are
        /// not copied back into the media library.
        /// </summary>
        private void buttonExpenseMediaLibrary_Click(object sender, RoutedEventArgs e)
        {

            selectphoto = new PhotoChooserTask();
            selectphoto.Completed += new EventHandler<PhotoResult>(selectphoto_Completed);
            selectphoto.Show();
        }




        //Savephoto void start
        private void savePhoto(System.IO.Stream photo, int action)
        {
            // Resizes the picked or captured picture so its longer side becomes 500 px, saves it
            // as a JPEG in isolated storage under the draft's uid, and records the file name in
            // pphoto. The pivot picks the target: 0 is expense, and any other page is treated as
            // income.
            int width = 0;
            int height = 0;
            int maxWidth = 500;
            int newHeight = 0;
            int newWidth = 0;
            string filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);

            if (pivot1.SelectedIndex == 0)
            {
                filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);
            }
            else
            {
                filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Income.Value.uid);
            }



            var fileExName = "\\" + filexName;
            // The reader is never read from; disposing it at the end of the block also closes the
            // photo stream.
            using (System.IO.BinaryReader oBinaryReader = new System.IO.BinaryReader(photo))
            {

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.SetSource(photo);

                // width ends up as the shorter side and height as the longer one. For example, a
                // 2000x1500 picture gives width 1500 and height 2000, percent 0.25, newWidth 375
                // and newHeight 500, and SaveJpeg then writes 500x375; a 400x300 picture is
                // enlarged to 500x375.
                if (bitmapImage.PixelWidth < bitmapImage.PixelHeight)
                {
                    height = bitmapImage.PixelHeight;
                    width = bitmapImage.PixelWidth;
                }
                else
                {
                    width = bitmapImage.PixelHeight;
                    height = bitmapImage.PixelWidth;
                }
                maxWidth = 500;
                double percent = (double)maxWidth / (double)height;
                newWidth = (int)(width * percent);
                newHeight = (int)(height * percent);







                System.Windows.Media.Imaging.WriteableBitmap wriBitmapImage = new System.Windows.Media.Imaging.WriteableBitmap(bitmapImage);

                //modify to small size (500px)
                System.IO.MemoryStream imgstream = new MemoryStream();
                // The ternaries put newWidth or newHeight back on the picture's own axes, so
                // landscape pictures stay landscape; the two trailing arguments are the
                // orientation and a JPEG quality of 80.
                wriBitmapImage.SaveJpeg(imgstream, bitmapImage.PixelWidth < bitmapImage.PixelHeight ? newWidth : newHeight, bitmapImage.PixelWidth < bitmapImage.PixelHeight ? newHeight : newWidth, 0, 80);

                if (action == 1)
                {

                    //save to picture library
                    using (Microsoft.Xna.Framework.Media.MediaLibrary mediaLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary())
                    {
                        // Only camera shots (action 1) are also saved to the phone's media
                        // library, under the same file name as the stored copy.
                        mediaLibrary.SavePicture(filexName, imgstream.ToArray());
                    }
                }


                imgstream.Seek(0, System.IO.SeekOrigin.Begin);
                using (System.IO.IsolatedStorage.IsolatedStorageFile isoFileX = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create replaces any earlier photo with the same uid, so each draft
                    // keeps at most one stored picture.
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream oIsoStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(fileExName, System.IO.FileMode.Create, isoFileX))
                    {
                        imgstream.WriteTo(oIsoStream);
                        if (pivot1.SelectedIndex == 0)
                        {
                            // The control shows the decoded original, while the stored file holds
                            // the resized JPEG; setting pphoto is what later makes prepareUpdate
                            // upload the file.
                            expense_image.Source = bitmapImage;
                            Settings.userBookNode_Expense.Value.pphoto = filexName;
                            
                            
                        }
                        else
                        {
                            income_image.Source = bitmapImage;
                            Settings.userBookNode_Income.Value.pphoto = filexName;
                        }
                    }
                }
            }

        }
        //savePhoto void end




        private void selectphoto_Completed(object sender, PhotoResult e)
        {

            // A cancelled or failed choice leaves the current photo and pphoto unchanged.
            if (e.TaskResult == TaskResult.OK)
            {
                savePhoto(e.ChosenPhoto, 0);
            }
        }


        /// <summary>
        /// Camera shots are saved with action 1, which also copies them to the media library.
        /// </summary>
        private void buttonExpenseCamera_Click(object sender, RoutedEventArgs e)
        {
            cameraCaptureTask = new CameraCaptureTask();
            cameraCaptureTask.Completed += new EventHandler<PhotoResult>(PhotoProviderTaskExpenseCompleted);
            cameraCaptureTask.Show();
        }


        private void PhotoProviderTaskExpenseCompleted(object sender, PhotoResult e)
        {

            if (e != null)
            {
                if (e.TaskResult == TaskResult.OK)
                {
                    savePhoto(e.ChosenPhoto, 1);
                }
            }

        }
        #endregion 支出區塊使用的ButtonMedia End

        #region 收入區塊使用的ButtonMedia Begin
        private void buttonincomeCamera_Click(object sender, RoutedEventArgs e)
        {
            // A local task is created here rather than the field; savePhoto still decides by the
            // selected pivot which draft the photo belongs to.
            CameraCaptureTask cameraCaptureTask = new CameraCaptureTask();
            cameraCaptureTask.Completed += new EventHandler<PhotoResult>(PhotoProviderTaskincomeCompleted);
            cameraCaptureTask.Show();
        }


        private void PhotoProviderTaskincomeCompleted(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                savePhoto(e.ChosenPhoto, 1);
            }
        }
        #endregion 收入區塊使用的ButtonMedia End

        #region 轉帳區塊使用的ButtonMedia Begin
        private void buttontransferCamera_Click(object sender, RoutedEventArgs e)
        {
            CameraCaptureTask cameraCaptureTask = new CameraCaptureTask();
            cameraCaptureTask.Completed += new EventHandler<PhotoResult>(PhotoProviderTasktransferCompleted);
            cameraCaptureTask.Show();
        }


        private void PhotoProviderTasktransferCompleted(object sender, PhotoResult e)
        {
            if (e != null)
            {
                if (e.TaskResult == TaskResult.OK)
                {
                    BitmapImage oImage = new BitmapImage();
                    oImage.SetSource(e.ChosenPhoto);
                    expense_image.Source = oImage;
                }
            }
        }
        #endregion 轉帳區塊使用的ButtonMedia End


        private void expense_clean_Click(object sender, RoutedEventArgs e)
        {
            // This button opens the map for the coordinates of the selected draft.
            showMap();
        }


        /// <summary>
        /// Copies the selected draft's coordinates into Settings.Latitude and Settings.Longitude,
        /// then opens the map page only when both are non-empty after trimming; otherwise nothing
        /// visible happens.
        /// </summary>
        private void showMap()
        {
            if (pivot1.SelectedIndex == 0)
            {
                Settings.Longitude.Value = Settings.userBookNode_Expense.Value.zlng;
                Settings.Latitude.Value = Settings.userBookNode_Expense.Value.zlat;
            }
            else if (pivot1.SelectedIndex == 1)
            {
                Settings.Longitude.Value = Settings.userBookNode_Income.Value.zlng;
                Settings.Latitude.Value = Settings.userBookNode_Income.Value.zlat;
            }
            else
            {
                Settings.Longitude.Value = Settings.userBookNode_Transfer.Value.zlng;
                Settings.Latitude.Value = Settings.userBookNode_Transfer.Value.zlat;
            }
                if (Settings.Longitude.Value.Trim() != "")
            {
                if (Settings.Latitude.Value.Trim() != "")
                {
                    this.NavigationService.Navigate(new Uri("/pages/mapView.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Resets the expense controls to their first rows and empty text; with notBegan false, the
        /// handlers fired by these assignments also write placeholder values into the expense
        /// draft.
        /// </summary>
        private void cleanExpense()
        {
            expense_ptopid.SelectedIndex = 0;
            expense_pitem.SelectedIndex = 0;
            expense_paccid.SelectedIndex = 0;
            expense_zmoney.Text = "";
            expense_zinvoice.Text = "";
            expense_zmemo.Text = "";
            expense_dialy.SelectedIndex = 0;
            expense_type.SelectedIndex = 0;
            expense_image.Source = null;
        }



        #region expense_type_SelectionChanged Begin
        /// <summary>
        /// Maps the chosen type label to a one-letter property code and stores it in the draft of
        /// the selected pivot; an unknown label stores "". restoreBook maps the codes back to row
        /// positions.
        /// </summary>
        private void expense_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
          {
            // Events that add no item or more than one are ignored; a deselection alone does not
            // clear the stored property.
            if (e.AddedItems.Count != 1)
            {
                return;
            }
            ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
            string tempStr = "";

            switch (((string)oivm.LineOne).Trim())
            {
                case "需要":
                    tempStr = "N";
                    break;
                case "想要":
                    tempStr = "W";
                    break;
                case "忽略":
                    tempStr = "I";
                    break;
                case "勞力":
                    tempStr = "W";
                    break;
                case "資產":
                    tempStr = "M";
                    break;
                default:
                    tempStr = "";
                    break;
            }

            if (pivot1.SelectedIndex == 0)
            {
                Settings.userBookNode_Expense.Value.property = tempStr;
            }
            else if (pivot1.SelectedIndex == 1)
            {
                Settings.userBookNode_Income.Value.property = tempStr;
            }
            else
            {
                Settings.userBookNode_Transfer.Value.property = tempStr;
            }

          }
        }
        #endregion expense_type_SelectionChanged End


        private void expense_LatitudeLongitude_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            showMap();
        }


        /// <summary>
        /// A new watcher is made per request, and one still running is stopped first. It stops by
        /// itself after its third position update.
        /// </summary>
        private void StartWatchGPS()
        {
            // The handlers are attached to each new watcher, so stopping the old one first keeps a
            // second watcher from writing into the drafts at the same time.
            if (watcher != null) watcher.Stop();
            watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
            watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);

            // The counter is reset before Start so the new watcher always gets three updates
            // before it stops.
            gpsRetry = 0;
            watcher.Start();
        }

        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each update writes "(lat,lng)" into zlatlng and the two parts into zlat and zlng of the
        /// draft for whichever pivot is selected when the update arrives, so switching pages while
        /// locating moves later fixes to the other draft.
        /// </summary>
        private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            gpsRetry++;
            _Latitude = e.Position.Location.Latitude.ToString();
            _Longitude = e.Position.Location.Longitude.ToString();
            string tstr = string.Format("({0},{1})", _Latitude, _Longitude);
            if (pivot1.SelectedIndex == 0)
            {

                expense_LatitudeLongitude.Text = tstr;
                Settings.userBookNode_Expense.Value.zlatlng = tstr;
                Settings.userBookNode_Expense.Value.zlat = _Latitude;
                Settings.userBookNode_Expense.Value.zlng = _Longitude;
            }
            else if (pivot1.SelectedIndex == 1)
            {
                income_LatitudeLongitude.Text = tstr;
                Settings.userBookNode_Income.Value.zlatlng = tstr;
                Settings.userBookNode_Income.Value.zlat = _Latitude;
                Settings.userBookNode_Income.Value.zlng = _Longitude;
            }
            else
            {
                transfer_LatitudeLongitude.Text = tstr;
                Settings.userBookNode_Transfer.Value.zlatlng = tstr;
                Settings.userBookNode_Transfer.Value.zlat = _Latitude;
                Settings.userBookNode_Transfer.Value.zlng = _Longitude;
            }

            // gpsRetry reaches 3 on the third update, which stops the watcher and clears the
            // field.
            if (gpsRetry > 2)
            {
                watcher.Stop();
                watcher = null;
            }
            
        }
        
        #region expense_zdate_ValueChanged start
        private void expense_zdate_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {

            // Dates are stored as yyyy-MM-dd and times as HH:mm:ss; restoreBook reads them back
            // with DateTime.Parse.
            Settings.userBookNode_Expense.Value.zdate = expense_zdate.Value.Value.ToString("yyyy-MM-dd");
        }
        #endregion expense_zdate_ValueChanged end


        #region expense_ztime_ValueChanged start
        private void expense_ztime_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {

            Settings.userBookNode_Expense.Value.ztime = expense_ztime.Value.Value.ToString("HH:mm:ss");
        }
        #endregion expense_ztime_ValueChanged end

        #region income_zdate_ValueChanged start
        private void income_zdate_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            Settings.userBookNode_Income.Value.zdate = income_zdate.Value.Value.ToString("yyyy-MM-dd");
        }
        #endregion income_zdate_ValueChanged end

        #region income_ztime_ValueChanged start
        private void income_ztime_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            Settings.userBookNode_Income.Value.ztime = income_ztime.Value.Value.ToString("HH:mm:ss");
        }
        #endregion income_ztime_ValueChanged end

        #region transfer_zdate_ValueChanged start
        private void transfer_zdate_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            Settings.userBookNode_Transfer.Value.zdate = transfer_zdate.Value.Value.ToString("yyyy-MM-dd");
        }
        #endregion transfer_zdate_ValueChanged end

        #region transfer_ztime_ValueChanged start
        private void transfer_ztime_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            Settings.userBookNode_Transfer.Value.ztime = transfer_ztime.Value.Value.ToString("HH:mm:ss");
        }
        #endregion transfer_ztime_ValueChanged end




        #region expense_pitem_SelectionChanged Begin
        /// <summary>
        /// Only full mode writes pitemid from this picker; in simple mode the combined row chosen
        /// in expense_ptopid supplies both ids.
        /// </summary>
        private void expense_pitem_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
        if (Settings.simpleMode.Value == false)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int mmm = expense_pitem.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Expense.Value.pitemid = ((string)oivm.LineTwo).Trim();
            }
       }   
        }
        #endregion expense_pitem_SelectionChanged End


        #region expense_ptopid_SelectionChanged Begin
        /// <summary>
        /// In full mode a different main item clears pitemid, moves the sub picker to its
        /// placeholder and rebuilds the sub list, which then selects its first real row (see
        /// refreshSubItems). Picking the same main item again, as restoreBook does, leaves the sub
        /// selection alone. In simple mode both ids are copied from the combined row.
        /// </summary>
        private void expense_ptopid_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
         if (Settings.simpleMode.Value == false)
         {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int mmm = expense_ptopid.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                string sss = "";
                sss = ((string)oivm.LineTwo).Trim();

                if (Settings.userBookNode_Expense.Value.ptopid != sss)
                {
                    Settings.userBookNode_Expense.Value.ptopid = sss;
                    expense_pitem.SelectedIndex = 0;
                    Settings.userBookNode_Expense.Value.pitemid = "";
                    refreshSubItems();
                }
            }
         }
         else
         {
             if (notBegan == false)
             {
                 if (e.AddedItems.Count != 1)
                 {
                     return;
                 }
                 int mmm = expense_ptopid.SelectedIndex;
                 ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                 
                 Settings.userBookNode_Expense.Value.ptopid = ((string)oivm.LineTwo).Trim();
                 Settings.userBookNode_Expense.Value.pitemid = ((string)oivm.LineThree).Trim();
                 
             }
         }

      }   
        #endregion expense_ptopid_SelectionChanged Begin


        #region expense_paccid_SelectionChanged Begin
        /// <summary>
        /// Stores the account id carried in LineTwo; the placeholder stores "", which saveCheck
        /// rejects.
        /// </summary>
        private void expense_paccid_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
        if (notBegan == false)
        {
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            int mmm = expense_paccid.SelectedIndex;
            ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

            Settings.userBookNode_Expense.Value.paccid = ((string)oivm.LineTwo).Trim();
        }            
       }      
        #endregion expense_paccid_SelectionChanged Begin


        #region expense_location_SelectionChanged Begin
        /// <summary>
        /// Stores the location text from LineTwo rather than the uid in LineThree, matching how
        /// restoreBook finds the row; the placeholder stores "" after trimming its single space.
        /// </summary>
        private void expense_location_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = expense_plocation.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Expense.Value.plocation = ((string)oivm.LineTwo).Trim();
            }
        }
            #endregion expense_location_SelectionChanged End


        #region expense_dialy_SelectionChanged Begin
        /// <summary>
        /// Stores the diary uid from LineTwo as pprjuid; the placeholder row clears it.
        /// </summary>
        private void expense_dialy_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
        if (notBegan == false)
        {
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            int mmm = expense_dialy.SelectedIndex;
            ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

            Settings.userBookNode_Expense.Value.pprjuid = ((string)oivm.LineTwo).Trim();
                      
        }        
       }    
        #endregion expense_dialy_SelectionChanged Begin


        #region expense_zinvoice_Tap start
        private void expense_zinvoice_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Returning from the invoice page runs OnNavigatedTo again, and restoreBook then shows
            // the invoice fields from the draft.
            NavigationService.Navigate(new Uri("/pages/invoice.xaml", UriKind.Relative));
           
        }
        #endregion expense_zinvoice_Tap end


        #region expense_zmoney_TextChanged Begin
        /// <summary>
        /// Normalizes the amount on every keystroke, the same way saveRecord does, but only into
        /// the draft; the text box keeps what was typed. For example, "12." is stored as "12", and
        /// "1,000" fails Int32.Parse and is stored as "0".
        /// </summary>
        private void expense_zmoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (expense_zmoney.Text.IndexOf(".")>=0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(expense_zmoney.Text);
                }
                catch
                {
                    dAmount = 0;
                }
                Settings.userBookNode_Expense.Value.zmoney = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(expense_zmoney.Text);
                }
                catch
                {
                    iAmount = 0;
                }
                Settings.userBookNode_Expense.Value.zmoney = iAmount.ToString();
            }
            
        }
        #endregion expense_zmoney_TextChanged End
        
        
        #region expense_zmemo_TextChanged Begin
        private void expense_zmemo_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.userBookNode_Expense.Value.zexpnote = expense_zmemo.Text;
        }
        #endregion expense_zmemo_TextChanged Begin


        #region getGPSLocation_Click Begin
        /// <summary>
        /// The expense button asks for permission when usingGPS is "No" and stores "Yes" on OK; any
        /// other stored value starts locating at once. Cancel leaves the setting and the
        /// coordinates unchanged.
        /// </summary>
        private void getGPSLocation_Click(object sender, RoutedEventArgs e)
        {
            
            if (Settings.usingGPS.Value == "No")
            {
                MessageBoxResult tt = MessageBox.Show("MibeRio記帳家需要透過位置定位功能，取得您現在所在地點位置，目前您未允許程式使用GPS定位，請問現在要開啟嗎?",    //message
                                       "提示訊息",      //caption
                                       MessageBoxButton.OKCancel);   //button

                if (tt == MessageBoxResult.OK)
                {
                    Settings.usingGPS.Value = "Yes";
                    StartWatchGPS();
                }


            }
            else
            {
                StartWatchGPS();
            }

        }
        #endregion getGPSLocation_Click End


        private void expense_zinsnums_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The installment count and total are stored as raw text; saveCheck parses them at
            // save time.
            Settings.userBookNode_Expense.Value.zinsnums = expense_zinsnums.Text;
            
        }

        private void expense_ztotal_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.userBookNode_Expense.Value.ztotal = expense_ztotal.Text;
           
        }

        /// <summary>
        /// "Y" shows the installment fields; otherwise the draft gets "N" and both installment
        /// fields are emptied in the draft and in the text boxes.
        /// </summary>
        private void expense_zifinsUse_Checked(object sender, RoutedEventArgs e)
        {
            if (expense_zifinsUse.IsChecked == true)
            {
                Settings.userBookNode_Expense.Value.zifins = "Y";

                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Visible;
                expense_zinsnums.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Visible;
                expense_ztotal.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Settings.userBookNode_Expense.Value.zifins = "N";
                Settings.userBookNode_Expense.Value.zinsnums = "";
                Settings.userBookNode_Expense.Value.ztotal = "";
                expense_zinsnums.Text = "";
                expense_ztotal.Text = "";

                expense_zinsnums_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_zinsnums.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal_Label.Visibility = System.Windows.Visibility.Collapsed;
                expense_ztotal.Visibility = System.Windows.Visibility.Collapsed;

            }
        }





        /// <summary>
        /// Removes the photo reference from the selected draft by clearing its local name, remote
        /// id and URL, and clears the picture shown; the transfer page is treated as income here.
        /// </summary>
        private void buttonExpenseClear_Click(object sender, RoutedEventArgs e)
        {

            string filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);
            if (pivot1.SelectedIndex == 0)
            {
                filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Expense.Value.uid);
            }
            else
            {
                filexName = string.Format("UMPhoto{0}.jpg", Settings.userBookNode_Income.Value.uid);
            }

            var fileExName = "\\" + filexName;

            if (pivot1.SelectedIndex == 0)
            {
                expense_image.Source = null;
                Settings.userBookNode_Expense.Value.pphoto = "";
                Settings.userBookNode_Expense.Value.pimguid = "";
                Settings.userBookNode_Expense.Value.pimgurl = "";
            }
            else
            {
                income_image.Source = null;
                Settings.userBookNode_Income.Value.pphoto = "";
                Settings.userBookNode_Income.Value.pimgurl = "";
                Settings.userBookNode_Income.Value.pimguid = "";
            }

        }

        #region income_ptopid_SelectionChanged Begin
        /// <summary>
        /// Unlike the expense handler, the id is compared without trimming; a change clears pitemid
        /// and rebuilds the income sub list, which then selects its first real row.
        /// </summary>
        private void income_ptopid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = income_ptopid.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                string sss = "";
                sss = oivm.LineTwo;

                if (Settings.userBookNode_Income.Value.ptopid != sss)
                {
                    Settings.userBookNode_Income.Value.ptopid = sss;
                    income_pitem.SelectedIndex = 0;
                    Settings.userBookNode_Income.Value.pitemid = "";
                    refreshIncome_SubItems();
                }
            }
        }
        #endregion income_ptopid_SelectionChanged Begin


        #region income_pitem_SelectionChanged Begin
        /// <summary>
        /// Stores the income sub-item id from LineTwo.
        /// </summary>
        private void income_pitem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int mmm = income_pitem.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Income.Value.pitemid = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion income_pitem_SelectionChanged End


        #region income_paccid_SelectionChanged Begin
        /// <summary>
        /// Stores the income account id from LineTwo.
        /// </summary>
        private void income_paccid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = income_paccid.SelectedIndex;

                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Income.Value.paccid = ((string)oivm.LineTwo).Trim();

            }
        }
        #endregion income_paccid_SelectionChanged Begin


        #region income_dialy_SelectionChanged Begin
        private void income_dialy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = income_dialy.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Income.Value.pprjuid = ((string)oivm.LineTwo).Trim();
            
            }
        }
        #endregion income_dialy_SelectionChanged Begin

        #region income_zmoney_TextChanged Begin
        /// <summary>
        /// Same normalization as expense_zmoney_TextChanged, applied to the income draft.
        /// </summary>
        private void income_zmoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (income_zmoney.Text.IndexOf(".") >= 0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(income_zmoney.Text);
                }
                catch
                {
                    dAmount = 0;
                }
                Settings.userBookNode_Income.Value.zmoney = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(income_zmoney.Text);
                }
                catch
                {
                    iAmount = 0;
                }
                Settings.userBookNode_Income.Value.zmoney = iAmount.ToString();
            }
        }
        #endregion income_zmoney_TextChanged Begin


        #region income_zmemo_TextChanged Begin 
        private void income_zmemo_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.userBookNode_Income.Value.zexpnote = income_zmemo.Text;
        }
        #endregion income_zmemo_TextChanged Begin


        #region income_type_SelectionChanged Begin
        /// <summary>
        /// Same label-to-code mapping as expense_type_SelectionChanged, but always written to the
        /// income draft; restoreBook reads back only "W", "M" and "I" for income.
        /// </summary>
        private void income_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
            
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                switch (((string)oivm.LineOne).Trim())
                {
                    case "需要":
                        Settings.userBookNode_Income.Value.property = "N";
                        break;
                    case "想要":
                        Settings.userBookNode_Income.Value.property = "W";
                        break;
                    case "忽略":
                        Settings.userBookNode_Income.Value.property = "I";
                        break;
                    case "勞力":
                        Settings.userBookNode_Income.Value.property = "W";
                        break;
                    case "資產":
                        Settings.userBookNode_Income.Value.property = "M";
                        break;
                    default:
                        Settings.userBookNode_Income.Value.property = "";
                        break;
                }
            }
        }
        #endregion income_type_SelectionChanged Begin


        #region income_location_SelectionChanged Begin
        private void income_location_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = income_plocation.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                Settings.userBookNode_Income.Value.plocation = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion income_location_SelectionChanged Begin


        #region get_income_GPSLocation_Click Begin
        /// <summary>
        /// Unlike the expense button, this starts locating without checking usingGPS.
        /// </summary>
        private void get_income_GPSLocation_Click(object sender, RoutedEventArgs e)
        {
            StartWatchGPS();
        }
        #endregion get_income_GPSLocation_Click Begin


        private void income_LatitudeLongitude_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            showMap();
        }

        #region transfer_ptopid_SelectionChanged Begin
        /// <summary>
        /// A different main item clears pitemid and rebuilds the transfer sub list, as on the
        /// income page.
        /// </summary>
        private void transfer_ptopid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int mmm = transfer_ptopid.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                string sss = "";
                sss = oivm.LineTwo;

                if (Settings.userBookNode_Transfer.Value.ptopid != sss)
                {
                    Settings.userBookNode_Transfer.Value.ptopid = sss;
                    transfer_pitem.SelectedIndex = 0;
                    Settings.userBookNode_Transfer.Value.pitemid = "";
                    refreshTransfer_SubItems();
                }
            }
        }
        #endregion transfer_ptopid_SelectionChanged Begin


        #region transfer_pitem_SelectionChanged Begin
        private void transfer_pitem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int mmm = transfer_pitem.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Transfer.Value.pitemid = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion transfer_pitem_SelectionChanged Begin


        #region transfer_fromaccid_SelectionChanged Begin
        /// <summary>
        /// Stores the source account id; saveCheck later compares it with ptoaccid.
        /// </summary>
        private void transfer_fromaccid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = transfer_fromaccid.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;
                Settings.userBookNode_Transfer.Value.pfromaccid = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion transfer_fromaccid_SelectionChanged Begin


        #region transfer_toaccid_SelectionChanged Begin
        private void transfer_toaccid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = transfer_toaccid.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Transfer.Value.ptoaccid = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion transfer_toaccid_SelectionChanged Begin


        #region transfer_zmoney_TextChanged Begin
        /// <summary>
        /// Each transfer amount field (amount, fee, received amount) is normalized into the draft
        /// on every keystroke in the same way as the expense amount.
        /// </summary>
        private void transfer_zmoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (transfer_zmoney.Text.IndexOf(".") >= 0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(transfer_zmoney.Text);
                }
                catch
                {
                    dAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.zmoney = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(transfer_zmoney.Text);
                }
                catch
                {
                    iAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.zmoney = iAmount.ToString();
            }

        }
        #endregion transfer_zmoney_TextChanged Begin


        #region transfer_zfee_TextChanged Begin
        private void transfer_zfee_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (transfer_zfee.Text.IndexOf(".") >= 0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(transfer_zfee.Text);
                }
                catch
                {
                    dAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.zfee = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(transfer_zfee.Text);
                }
                catch
                {
                    iAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.zfee = iAmount.ToString();
            }
        }
        #endregion transfer_zfee_TextChanged Begin


        #region transfer_ztomoney_TextChanged Begin
        private void transfer_ztomoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (transfer_ztomoney.Text.IndexOf(".") >= 0)
            {
                double dAmount = 0;
                try
                {
                    dAmount = Double.Parse(transfer_ztomoney.Text);
                }
                catch
                {
                    dAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.ztomoney = dAmount.ToString();
            }
            else
            {
                int iAmount = 0;
                try
                {
                    iAmount = Int32.Parse(transfer_ztomoney.Text);
                }
                catch
                {
                    iAmount = 0;
                }
                Settings.userBookNode_Transfer.Value.ztomoney = iAmount.ToString();
            }
        }
        #endregion transfer_ztomoney_TextChanged Begin


        #region transfer_dialy_SelectionChanged Begin
        private void transfer_dialy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan == false)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }

                int mmm = transfer_dialy.SelectedIndex;
                ItemViewModel oivm = e.AddedItems[0] as ItemViewModel;

                Settings.userBookNode_Transfer.Value.pprjuid = ((string)oivm.LineTwo).Trim();
            }
        }
        #endregion transfer_dialy_SelectionChanged Begin


        #region transfer_zmemo_TextChanged Begin
        private void transfer_zmemo_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.userBookNode_Transfer.Value.zexpnote = transfer_zmemo.Text;
        }
        #endregion transfer_zmemo_TextChanged Begin


        #region get_transfer_GPSLocation_Click Begin
        private void get_transfer_GPSLocation_Click(object sender, RoutedEventArgs e)
        {
            StartWatchGPS();
        }
        #endregion get_transfer_GPSLocation_Click Begin


        private void transfer_LatitudeLongitude_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            showMap();
        }

        #region [!!]updateUserBook() 儲存新增帳目或更新帳目
        /// <summary>
        /// Posts the record in tmpub as a multipart form with the login fields, a records field
        /// holding a JSON array of the node, and the urAction value, using a fresh WebClient each
        /// time. It is called only after any photo upload has finished, so pimguid already holds
        /// the uploaded image id.
        /// </summary>
        private void updateUserBook()
        {
            performanceProgressBar1.IsIndeterminate = true;
            remoteUpdating.Visibility = System.Windows.Visibility.Visible;



            // Create the Json and prepare it for the server
            webClient = null;
            GC.Collect();
            webClient = new System.Net.WebClient();

            string uploadStr = "";

            System.Random i;
            i = new System.Random();
            string tempbas;
            tempbas = string.Format("WP7_{0}", i.Next(99999999).ToString());
            string bas = tempbas + ".vulcan";

            string ooo = "---------------------------7d935033608e2";



            StringBuilder sb = new StringBuilder();
            // Each form part opens with "--" plus the boundary and ends its value with CRLF; the
            // same boundary value is repeated in the Content-Type header below.
            sb.AppendFormat("--{0}\r\n", ooo);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", ooo);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", ooo);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");



            // The local file name is blanked before serializing, so only the pimguid set by a
            // photo upload refers to the picture on the server.
            tmpub.Items[0].pphoto = "";


            // wid receives the current DateTime.Now tick count as text, so each send carries a new
            // value.
            tmpub.Items[0].wid = DateTime.Now.Ticks.ToString();
            // The serializer is typed for List<ClassUserBookNode>, so the records field is a JSON
            // array even though it holds one node.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ClassUserBookNode>));
            MemoryStream z = new MemoryStream();
            ser.WriteObject(z, tmpub.Items);

            byte[] data = z.ToArray();
            z.Close();
            String szJson = Encoding.UTF8.GetString(data, 0, data.Length);


            sb.AppendFormat("--{0}\r\n", ooo);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", szJson);
            sb.AppendFormat("--{0}\r\n", ooo);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "urAction", updateUserBookAction);
            sb.AppendFormat("--{0}\r\n", ooo);
            

            uploadStr = sb.ToString();

            // Content-Length is the UTF-8 byte count rather than the character count, because
            // login names, memos and JSON values may hold multi-byte characters.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(uploadStr).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + ooo;


            UriBuilder butUrl = new UriBuilder(ClassMainData.sysAPIUrlupdateUserBook);
            webClient.UploadStringCompleted += new System.Net.UploadStringCompletedEventHandler(updateUserBook_UploadStringComplete);
            webClient.UploadStringAsync(butUrl.Uri, "POST", uploadStr);
        }


        /// <summary>
        /// A transfer error (e.Error) is rethrown as the WebException it is, which is handled below.
        /// Any parsed reply, OK or not, refreshes the query list and leaves the page.
        /// </summary>
        private void updateUserBook_UploadStringComplete(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // The busy indicator is hidden first, so it goes away on every outcome, including
            // errors.
            performanceProgressBar1.IsIndeterminate = false;
            remoteUpdating.Visibility = System.Windows.Visibility.Collapsed;
            try
            {
                // Rethrowing sends transfer errors into the WebException handler below, the only
                // catch for them here.
                if (e.Error != null) throw e.Error;

                
                if (e.Result != null)
                {
                    string tempStr3 = "";

                    switch (tmpub.Items[0].ztype)
                    {
                        case "EXP":
                            tempStr3 = "消費";
                            break;
                        case "INC":
                            tempStr3 = "收入";
                            break;
                        case "TRANS":
                            tempStr3 = "轉帳";
                            break;
                        default:
                            tempStr3 = "不明";
                            break;
                    }

                    try
                    {
                        string ttt = string.Format("{0}:{1}", tempStr3, tmpub.Items[0].zmoney);

                        // The reply is parsed as updateUserBook JSON; both branches set the
                        // refresh flag and go back, so success_text only matters for whether
                        // parsing succeeds. A reply that cannot be parsed shows the exception
                        // message and stack trace, and the page stays open.
                        updateUserBook oupp = new updateUserBook();
                        using (MemoryStream jsStream = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                        {

                            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(updateUserBook));
                            oupp = (updateUserBook)jsonSerializer.ReadObject(jsStream);
                            if (oupp.success_text == "OK")
                            {
                                Settings.refreshQueryCondition.Value = true;
                                this.NavigationService.GoBack();
                            }
                            else
                            {
                                Settings.refreshQueryCondition.Value = true;
                                this.NavigationService.GoBack();
                            }
                        }
                    }
                    catch (Exception fff)
                    {
                        MessageBox.Show(string.Format("錯誤訊息:{0}\r\n\r\n堆疊:{1}", fff.Message.ToString(), fff.StackTrace.ToString()));
                    }
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Status == System.Net.WebExceptionStatus.RequestCanceled) // application was deactivated
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else
                {
                    // Without a response, Stream.Null gives an empty body, which fails the prefix
                    // test below and shows the connectivity message.
                    HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                    switch (httpResponse == null ? 0 : httpResponse.StatusCode)
                    {
                        default:
                            using (Stream errStream = httpResponse == null ? Stream.Null : httpResponse.GetResponseStream())
                            {
                                string strResult = new StreamReader(errStream).ReadToEnd();

                                //變換資料格式Begin
                                #region 整理成類似型態
                                string srcStr = "{\"error_text\":";
                                string txtStr = "";
                                // Only a body that starts exactly with {"error_text": is parsed as
                                // a ClassLoginError. Any other body, or none (no network, so no
                                // response), is reported as a connectivity problem.
                                if (strResult.IndexOf("{\"error_text\":") == 0)
                                {
                                    using (MemoryStream jsStream = new MemoryStream(Encoding.UTF8.GetBytes(strResult)))
                                    {
                                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ClassLoginError));
                                        ClassLoginError tmpObj1 = (ClassLoginError)jsonSerializer.ReadObject(jsStream);
                                        jsStream.Close();
                                        strResult = strResult.Replace(srcStr, "");
                                        strResult = strResult.Replace("}", "");
                                        txtStr = string.Format("錯誤訊息:{0}", tmpObj1.error_text);
                                    }
                                }
                                else
                                {
                                    txtStr = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                                }

                                #endregion 整理成類似型態
                                //變換資料格式END
                                MessageBox.Show(txtStr);
                            }
                            break;
                    }
                }
            }







        }
        #endregion [!!] updateUserBook() END


        #region uploadImg() Begin
        /// <summary>
        /// Builds the image-upload request body in uploadMemStream: the login parts, then a zpic
        /// file part named WP7_n_n.jpg with Content-Type image/jpeg, the bytes of the stored photo,
        /// and a closing boundary. tempLen adds up every byte written and becomes Content-Length.
        /// The body is sent later from GetReqCallback.
        /// </summary>
        private void uploadImg()
        {
            // Request and buffer are replaced on each upload so nothing from an earlier upload is
            // written into this body.
            request = null;
            uploadMemStream = null;
            GC.Collect();
            request = System.Net.WebRequest.CreateHttp(ClassMainData.sysAPIUrluploadImg);
            uploadMemStream = new MemoryStream();



            System.Random i;
            i = new System.Random();
            // Random.Next(99999999) returns 0 to 99999998, and two such numbers make up the
            // uploaded file name.
            string bas = string.Format("WP7_{0}_{1}.jpg", i.Next(99999999).ToString(),i.Next(99999999).ToString());
            string theStrUid = tmpub.Items[0].uid;

            string ooo = "---------------------------7d935033608e2";

            StringBuilder sb = new StringBuilder();

            string tempFormatString = "";
            int tempLen = 0;
            tempFormatString = string.Format("--{0}\r\n", ooo);
            // Each piece is encoded with UTF-8 once for the length count and again for the write;
            // both give the same bytes, so tempLen stays equal to the stream length.
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("{0}\r\n", Settings.loginAccount.Value);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("--{0}\r\n", ooo);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("--{0}\r\n", ooo);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("--{0}\r\n", ooo);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "zpic", bas);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("Content-Type: image/jpeg\r\n\r\n");
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            
            //採用Isolated Storage的檔案
            string filexName = string.Format("UMPhoto{0}.jpg", theStrUid);
            var fileExName = "\\" + filexName;

            System.IO.IsolatedStorage.IsolatedStorageFile oLocalIsoFile = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            using (oLocalIsoFile)
            {
                if (oLocalIsoFile.FileExists(fileExName))
                {
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream oFileStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(fileExName, System.IO.FileMode.Open, oLocalIsoFile))
                    {
                        // The whole file is read into one buffer sized to its length and added to
                        // both the body and the byte count.
                        byte[] bytes = new byte[oFileStream.Length];
                        oFileStream.Read(bytes, 0, bytes.Length);
                        tempLen += bytes.Length;
                        uploadMemStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            


            tempFormatString = string.Format("\r\n");
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            tempFormatString = string.Format("--{0}\r\n", ooo);
            tempLen += System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length;
            uploadMemStream.Write(System.Text.Encoding.UTF8.GetBytes(tempFormatString), 0, System.Text.Encoding.UTF8.GetBytes(tempFormatString).Length);

            // Content-Length must equal the buffer length, because GetReqCallback writes exactly
            // what uploadMemStream holds.
            request.Headers[HttpRequestHeader.ContentLength] = tempLen.ToString();
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + ooo;
            //从流开始服务端的请求
            request.BeginGetRequestStream(new AsyncCallback(GetReqCallback), request);

        }

        #region GetReqCallback
        /// <summary>
        /// Runs once the request stream is ready, on a background thread: it copies the whole
        /// prepared body into the stream, closes it, and asks for the response.
        /// </summary>
        void GetReqCallback(IAsyncResult asyncResult)
        {
            // Setup the request from the state  
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            // Copy the memory stream that contains our file  
            // into the request stream  
            Stream reqStream = request.EndGetRequestStream(asyncResult);
            uploadMemStream.WriteTo(reqStream);
            reqStream.Close();

            // Start the asynchronous operation to get the response  
            request.BeginGetResponse(new AsyncCallback(GetRespCallback), request);
        }
        #endregion GetReqCallback

        #region GetRespCallback
        /// <summary>
        /// Runs on a background thread. It records the outcome in doUpdateImageAfterAction for the
        /// polling timer in prepareUpdate, and shows errors through UIThread. The ttt strings are
        /// built but not shown.
        /// </summary>
        void GetRespCallback(IAsyncResult asyncResult)
        {
            string tempStr3 = "";

            switch (tmpub.Items[0].ztype)
            {
                case "EXP":
                    tempStr3 = "消費";
                    break;
                case "INC":
                    tempStr3 = "收入";
                    break;
                case "TRANS":
                    tempStr3 = "轉帳";
                    break;
                default:
                    tempStr3 = "不明";
                    break;
            }


            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            // Get the returned response from the server. An error status throws a WebException
            // that carries the reply; with no network there is none.
            HttpWebResponse response;
            try
            {
                // A server error status also throws a WebException that still carries the
                // response, so the code below handles it like a normal reply.
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);
            }
            catch (WebException webEx)
            {
                response = (HttpWebResponse)webEx.Response;
                if (response == null)
                {
                    doUpdateImageAfterAction = "occurError";
                    UIThread.Invoke(() => MessageBox.Show(string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路")));
                    return;
                }
            }
            String sResult = "";
            using (StreamReader tr = new StreamReader(response.GetResponseStream()))
            {
                sResult = tr.ReadToEnd();
            }



            // Status 200 is parsed as uploadImg JSON; success_text must be lowercase "ok". The
            // returned uid becomes pimguid on the node that updateUserBook will send.
            if (((int)response.StatusCode) == 200)
            {
                uploadImg oupp = new uploadImg();
                using (MemoryStream jsStream = new MemoryStream(Encoding.UTF8.GetBytes(sResult)))
                {

                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(uploadImg));
                    oupp = (uploadImg)jsonSerializer.ReadObject(jsStream);
                    if (oupp.success_text == "ok")
                    {
                        string ttt = string.Format("{0}:{1} 上傳圖片 UID:{2} {3}", tempStr3, tmpub.Items[0].zmoney, oupp.uid, oupp.srcname);
                        tmpub.Items[0].pimguid = oupp.uid;
                        doUpdateImageAfterAction = "updateUserBook";
                    }
                    else
                    {
                        string ttt = string.Format("{0}:{1} 上傳圖片 失敗", tempStr3, tmpub.Items[0].zmoney, oupp.srcname, oupp.uid);
                        doUpdateImageAfterAction = "updateUserBookfailure";

                    }
                }
            }
            else
            {
                // A 400 reply whose body starts with the error_text JSON is shown as that server
                // message; any other 400 body gets the connectivity message, and any other status
                // shows the raw body.
                if (((int)response.StatusCode) == 400)
                {
                    string strResult = sResult;
                    //變換資料格式Begin
                    #region 整理成類似型態
                    string srcStr = "{\"error_text\":";
                    string txtStr = "";
                    if (strResult.IndexOf("{\"error_text\":") == 0)
                    {
                        using (MemoryStream jsStream = new MemoryStream(Encoding.UTF8.GetBytes(strResult)))
                        {
                            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ClassLoginError));
                            ClassLoginError tmpObj1 = (ClassLoginError)jsonSerializer.ReadObject(jsStream);
                            jsStream.Close();
                            strResult = strResult.Replace(srcStr, "");
                            strResult = strResult.Replace("}", "");
                            txtStr = string.Format("錯誤訊息:{0}", tmpObj1.error_text);
                        }
                    }
                    else
                    {
                        txtStr = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                    }

                    #endregion 整理成類似型態
                    //變換資料格式END

                    doUpdateImageAfterAction = "occurError";
                    UIThread.Invoke(() => MessageBox.Show(txtStr));
                }
                else
                {

                    doUpdateImageAfterAction = "occurError";
                    UIThread.Invoke(() => MessageBox.Show(sResult));
                }
            }

        }

        #endregion GetRespCallback



        #endregion uploadImg() END

        #region prepareUpdate() Begin
        /// <summary>
        /// Sends the record in tmpub, uploading its photo first when pphoto is set. The upload runs
        /// on background callbacks, so a one-second DispatcherTimer polls doUpdateImageAfterAction
        /// and calls updateUserBook only after a successful upload; a failed upload stops the timer
        /// without sending the record.
        /// </summary>
        private void prepareUpdate()
        {
            performanceProgressBar1.IsIndeterminate = true;
            remoteUpdating.Visibility = System.Windows.Visibility.Visible;
            string tempPhoto = "123";
            try
            {
                // A null pphoto, or a read that throws, becomes "", so the Trim test below always
                // has a string to work on.
                tempPhoto = tmpub.Items[0].pphoto;
                if (tempPhoto == null)
                {
                    tmpub.Items[0].pphoto = "";
                }
            }
            catch
            {
                tmpub.Items[0].pphoto = "";
            }
            
            //是否要UploadImage
            if (tmpub.Items[0].pphoto.Trim() != "")
            {
                uploadImg();
                // The flag is reset right after the upload starts, so the timer below acts only on
                // the three values GetRespCallback writes.
                doUpdateImageAfterAction = "";

                
                //增加timer
                this.dt = new DispatcherTimer();
                this.dt.Interval = TimeSpan.FromMilliseconds(1000);
                this.dt.Tick += new EventHandler((a, b) =>
                {

                    // "updateUserBook" sends the record, "updateUserBookfailure" stops and clears
                    // the flag without sending, and "occurError" stops and leaves the flag as it
                    // is; any other value keeps the timer polling.
                    switch (doUpdateImageAfterAction)
                    {
                        case "updateUserBook":
                            dt.Stop();
                            updateUserBook();
                            doUpdateImageAfterAction = "";
                            break;
                        case "updateUserBookfailure":
                            dt.Stop();
                            doUpdateImageAfterAction = "";
                            break;
                        case "occurError":
                            dt.Stop();
                            break;
                        
                    }

                });
                this.dt.Start();

            }
            else
            {
                // Without a photo the record is posted at once, with no timer.
                updateUserBook();
            }
        }
        #endregion prepareUpdate() END



    }
}
