using System;
using Microsoft.Phone.Controls;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    /// <summary>
    /// 查詢條件: the date range and the source (phone or cloud) that queryAccounting searches. 確定
    /// stores them in the settings and goes back; queryAccounting then searches again because
    /// refreshQueryCondition is true.
    /// </summary>
    public partial class queryCondition : PhoneApplicationPage
    {
        public queryCondition()
        {
            InitializeComponent();
        }

        // 以目前的查詢條件填入畫面; searchSource 0 = 手機 ("L", Local), 1 = 雲端 (Online)
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            beginDate.Value = DateTime.Parse(Settings.queryCondition.Value.sbegin);
            endDate.Value = DateTime.Parse(Settings.queryCondition.Value.send);
            searchSource.SelectedIndex = (Settings.accountRecordSource.Value == "L") ? 0 : 1;
        }

        // 確定
        private void appbar_button_OK_Click(object sender, EventArgs e)
        {
            Settings.queryCondition.Value.sbegin = beginDate.Value.Value.ToString("yyyy-MM-dd");
            Settings.queryCondition.Value.send = endDate.Value.Value.ToString("yyyy-MM-dd");
            Settings.queryCondition.Value.searchScope = searchSource.SelectedIndex;
            Settings.accountRecordSource.Value = (searchSource.SelectedIndex == 0) ? "L" : "O";
            Settings.refreshQueryCondition.Value = true;

            NavigationService.GoBack();
        }
    }
}
