/*
 * Lets the user edit two invoice fields of the shared expense record in
 * Settings.userBookNode_Expense, where zinvoice1 holds the invoice number and zinvoice2 the
 * amount. Each visit reloads the boxes from that record, and the TextChanged handlers write edits
 * straight back, so no separate save step exists. The number drives the amount: with no number the
 * amount is cleared, and with a number but no amount the amount defaults to "1".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class invoice : PhoneApplicationPage
    {
        public invoice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 離開這一頁時
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// 進入這一頁時
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            init();
        }

        /// <summary>
        /// Runs on every navigation to the page, so the boxes always show the record's current
        /// values instead of stale text.
        /// </summary>
        private void init()
        {
            string invoiceNoString = Settings.userBookNode_Expense.Value.zinvoice1;
            string invoiceTotalString = Settings.userBookNode_Expense.Value.zinvoice2;

            // A blank or whitespace-only number resets the record. The stored amount becomes "0"
            // while the amount box is left empty, so record and screen differ in this case.
            if (invoiceNoString.Trim() == "")
            {
                Settings.userBookNode_Expense.Value.zinvoice1 = "";
                Settings.userBookNode_Expense.Value.zinvoice2 = "0";
                invoiceNo.Text = "";
                invoiceTotal.Text = "";
            }
            else
            {
                invoiceNo.Text = invoiceNoString;

                // For example, number "AB12345678" with stored amount "" shows and stores the
                // amount "1".
                if (invoiceTotalString.Trim() == "")
                {
                    Settings.userBookNode_Expense.Value.zinvoice2 = "1";
                    invoiceTotal.Text = "1";
                }
                else
                {
                    invoiceTotal.Text = invoiceTotalString;
                }
            }
        }

        //發票號碼
        private void invoiceNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Copies both boxes into the record before applying the rules below, so the record
            // follows the screen even when the amount box is not edited.
            Settings.userBookNode_Expense.Value.zinvoice1 = invoiceNo.Text;
            Settings.userBookNode_Expense.Value.zinvoice2 = invoiceTotal.Text;

            if (Settings.userBookNode_Expense.Value.zinvoice1.Trim().Length > 0)
            {
                if (Settings.userBookNode_Expense.Value.zinvoice2.Trim().Length == 0)
                {
                    Settings.userBookNode_Expense.Value.zinvoice2 = "1";
                    invoiceTotal.Text = "1";
                }
            }
            else
            {
                // Clearing the invoice number also clears the amount in the record and on screen,
                // here to "" rather than the "0" used by init.
                Settings.userBookNode_Expense.Value.zinvoice2 = "";
                invoiceTotal.Text = "";
            }
        }

        //金額
        private void invoiceTotal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Amount edits are stored only while a non-blank invoice number exists. Otherwise they
            // stay on screen and are not written back.
            if (Settings.userBookNode_Expense.Value.zinvoice1.Trim().Length > 0)
            {
                Settings.userBookNode_Expense.Value.zinvoice2 = invoiceTotal.Text;
            }
        }
    }
}
