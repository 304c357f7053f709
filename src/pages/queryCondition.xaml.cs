using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    /// <summary>
    /// 查詢條件: the date range and the source (phone or cloud) that the query page
    /// (queryAccounting) searches. OK stores them and goes back; the query page then searches
    /// again because refreshQueryCondition is true.
    /// </summary>
    public partial class queryCondition : PhoneApplicationPage
    {
        /// <summary>
        /// Picker rows, in the order of the XAML: 0 = 手機 (userbook.txt on the phone, source "L"),
        /// 1 = 雲端 (the server). The index is also what is kept in queryCondition.searchScope.
        /// </summary>
        private const int SCOPE_PHONE = 0;
        private const int SCOPE_CLOUD = 1;

        /// <summary>
        /// Source value for the cloud. queryAccounting and accounting only test for "L" (Local);
        /// Settings.cs names the other source "Online".
        /// </summary>
        private const string SOURCE_LOCAL = "L";
        private const string SOURCE_ONLINE = "O";

        public queryCondition()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        // 進入這一頁時，以目前的查詢條件填入畫面
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            ClassQueryCondition qc = Settings.queryCondition.Value;

            beginDate.Value = parseDate(qc.sbegin, DateTime.Now.AddDays(-7));
            endDate.Value = parseDate(qc.send, DateTime.Now);

            // The source that the query page really uses is accountRecordSource.
            if (Settings.accountRecordSource.Value == SOURCE_LOCAL)
            {
                searchSource.SelectedIndex = SCOPE_PHONE;
            }
            else
            {
                searchSource.SelectedIndex = SCOPE_CLOUD;
            }
        }

        private DateTime parseDate(string text, DateTime fallback)
        {
            DateTime result;
            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return fallback;
        }

        // 確定
        private void appbar_button_OK_Click(object sender, EventArgs e)
        {
            DateTime begin = beginDate.Value ?? DateTime.Now.AddDays(-7);
            DateTime end = endDate.Value ?? DateTime.Now;

            if (begin.Date > end.Date)
            {
                MessageBox.Show("開始日期不可晚於結束日期", "操作提醒", MessageBoxButton.OK);
                return;
            }

            int scope = (searchSource.SelectedIndex == SCOPE_CLOUD) ? SCOPE_CLOUD : SCOPE_PHONE;

            ClassQueryCondition qc = Settings.queryCondition.Value;
            qc.sbegin = begin.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            qc.send = end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            qc.searchScope = scope;
            Settings.queryCondition.Value = qc;

            Settings.accountRecordSource.Value = (scope == SCOPE_CLOUD) ? SOURCE_ONLINE : SOURCE_LOCAL;
            Settings.refreshQueryCondition.Value = true;

            NavigationService.GoBack();
        }
    }
}
