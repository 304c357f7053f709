/*
 * Settings page for interface style, language, GPS use and upload confirmation, all stored as
 * strings in Settings. On each visit, initListContent fills the picker options once and maps the
 * stored values to selections and check states, writing a default for any blank value. It does
 * this while isBegin is true, so the change handlers ignore events raised by these code-driven
 * selections. After that, each picker or checkbox handler writes the user's choice straight back
 * to Settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using mibeRio.commonClass;
using Microsoft.Phone.Shell;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class operationConfigure : PhoneApplicationPage
    {
        private MainVM viewModelInterface = new MainVM();
        private MainVM viewModelLanguage = new MainVM();
        private ClassUserProfile oup = new ClassUserProfile();

        /// <summary>
        /// True while initListContent sets the controls. The handlers skip saving while it is true,
        /// so a code-driven selection does not overwrite a stored value.
        /// </summary>
        private bool isBegin = true;

        public operationConfigure()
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

        private void initListContent()
        {
            ItemViewModel temp = new ItemViewModel();

            isBegin = true;

            // The count checks keep options from being added again on later visits to the same
            // page instance.
            if (viewModelInterface.Items.Count == 0)
            {
                temp = new ItemViewModel();
                temp.LineOne = "精簡版";
                temp.LineTwo = "simple";
                viewModelInterface.Items.Add(temp);
                temp = new ItemViewModel();
                temp.LineOne = "完整版";
                temp.LineTwo = "full";
                viewModelInterface.Items.Add(temp);
            }

            if (viewModelLanguage.Items.Count == 0)
            {
                temp = new ItemViewModel();
                temp.LineOne = "中文";
                temp.LineTwo = "cht";
                viewModelLanguage.Items.Add(temp);
            }

            this.listInterface.DataContext = viewModelInterface;
            this.listLanguage.DataContext = viewModelLanguage;

            // A value that is blank after trimming selects index 0 and stores "simple". A stored
            // "simple" also gives index 0, and any other value gives index 1.
            if (commonClass.Settings.defaultInterface.Value.Trim() == "")
            {
                listInterface.SelectedIndex = 0;
                commonClass.Settings.defaultInterface.Value = "simple";
            }
            else
            {
                if (commonClass.Settings.defaultInterface.Value == "simple")
                {
                    listInterface.SelectedIndex = 0;
                }
                else
                {
                    listInterface.SelectedIndex = 1;
                }
            }


            if (commonClass.Settings.defaultLanguage.Value.Trim() == "")
            {
                listLanguage.SelectedIndex = 0;
                commonClass.Settings.defaultLanguage.Value = "cht";
            }
            else
            {
                if (commonClass.Settings.defaultLanguage.Value == "cht")
                {
                    listLanguage.SelectedIndex = 0;
                }
                else
                {
                    listLanguage.SelectedIndex = 1;
                }
            }

            // Blank stores "No" and unchecks the box; only an exact "Yes" checks it.
            if (commonClass.Settings.usingGPS.Value.Trim() == "")
            {
                usingGPS.IsChecked = false;
                commonClass.Settings.usingGPS.Value = "No";
            }
            else
            {
                if (commonClass.Settings.usingGPS.Value == "Yes")
                {
                    usingGPS.IsChecked = true;
                }
                else
                {
                    usingGPS.IsChecked = false;
                }
            }

            // Unlike GPS, a blank upload setting defaults to checked and stores "Yes".
            if (commonClass.Settings.checkUpload.Value.Trim() == "")
            {
                checkUpload.IsChecked = true;
                commonClass.Settings.checkUpload.Value = "Yes";
            }
            else
            {
                if (commonClass.Settings.checkUpload.Value == "Yes")
                {
                    checkUpload.IsChecked = true;
                }
                else
                {
                    checkUpload.IsChecked = false;
                }
            }

            oup.ReadDefinition();
            string grade = oup.jItems.grade;

            // Cleared only after every control is set, so only later changes by the user are
            // saved.
            isBegin = false;
        }

        private void ListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            

        }

        /// <summary>
        /// Saves only after initialization, and only when exactly one item was added. The stored
        /// value is the item's LineTwo, "simple" or "full".
        /// </summary>
        private void ListPickerInterface_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isBegin == false)
            {
                if (e.AddedItems.Count != 1) { return; }

                ItemViewModel x = e.AddedItems[0] as ItemViewModel;
                string InterfaceValue = x.LineTwo;

                commonClass.Settings.defaultInterface.Value = InterfaceValue;
            }
        }

        private void ListPickerLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isBegin == false)
            {
                if (e.AddedItems.Count != 1) { return; }

                ItemViewModel x = e.AddedItems[0] as ItemViewModel;
                string LanguageValue = x.LineTwo;

                commonClass.Settings.defaultLanguage.Value = LanguageValue;
            }
        }

        private void usingGPS_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Saving in the Click handler responds to the user's tap, not to IsChecked being set in
        /// code. The box's state is stored as "Yes" or "No".
        /// </summary>
        private void usingGPS_Click(object sender, RoutedEventArgs e)
        {
            if (isBegin == false)
            {
                if (usingGPS.IsChecked == true)
                {
                    commonClass.Settings.usingGPS.Value = "Yes";
                }
                else
                {
                    commonClass.Settings.usingGPS.Value = "No";
                }
            }
        }

        private void checkUpload_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same pattern as the GPS box: a tap stores "Yes" when checked and "No" otherwise.
        /// </summary>
        private void checkUpload_Click(object sender, RoutedEventArgs e)
        {
            if (isBegin == false)
            {
                if (checkUpload.IsChecked == true)
                {
                    commonClass.Settings.checkUpload.Value = "Yes";
                }
                else
                {
                    commonClass.Settings.checkUpload.Value = "No";
                }
            }
        }



    }

}
