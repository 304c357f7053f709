/*
 * Holds a search's conditions: two integer selectors and a date range stored as yyyy-MM-dd
 * strings. The constructor calls reset, so every new instance starts with a seven-day window
 * ending today.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace mibeRio.commonclass
{
    public class ClassQueryCondition
    {

        public ClassQueryCondition()
        {
            reset();
        }


        public int searchTarget = 0;
        public int searchScope = 0;
        public string sbegin = "";
        public string send = "";

        public void reset()
        {

            searchTarget = 0;
            searchScope = 0;
            // Both bounds come from the device clock when reset runs, so calling reset again moves
            // the window forward to the current day.
            sbegin = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd");
            send = DateTime.Now.ToString("yyyy-MM-dd");

        }

    }
}
