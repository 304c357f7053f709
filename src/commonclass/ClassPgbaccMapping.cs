/*
 * Translates an account-type code into a display label: codes "1" through "6" each select one
 * fixed label, and any other code gives an empty string.
 */
using System;

namespace mibeRio.commonclass
{
    public class ClassPgbaccMapping
    {
        public String pgbaccidMapping(String pgaccid)
        {
            String result = "";
            // Trimming first lets " 3" match case "3"; a null argument throws here.
            pgaccid = pgaccid.Trim();
            switch (pgaccid)
            {

                case "1":
                    result = "現金";
                    break;
                case "2":
                    result = "信用卡";
                    break;
                case "3":
                    result = "金融帳戶";
                    break;
                case "4":
                    result = "虛擬帳戶";
                    break;
                case "5":
                    result = "保險帳戶";
                    break;
                case "6":
                    result = "理財帳戶";
                    break;

            }
            return result;
        }
    }
}
