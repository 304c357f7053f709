/*
 * Keeps per-currency totals of expense, income and transfer amounts in a list. findIndex scans it
 * for the node whose currency node's cuid equals the given string. It returns that node's
 * position, or -1 when nothing matches.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;

using System.Runtime.Serialization.Json;


namespace mibeRio.commonclass
{
    public class ClassStatMoney
    {
        public List<ClassStatMoneyNode> Items = new List<ClassStatMoneyNode>();
        public ClassStatMoney()
        {
        }

        public int findIndex(string pgcurrency)
        {
            int i = -1;
            int chkIndex = -1;
            foreach (var node in Items)
            {
                i++;
                // The match is exact and case-sensitive with no trimming, and the first match
                // wins.
                if (pgcurrency == node.UserCurrencyNode.cuid)
                {
                    chkIndex = i;
                    break;
                }
            }

            return chkIndex;
        }

    }

    public class ClassStatMoneyNode
    {
        public ClassUserCurrencyNode UserCurrencyNode;
        public double moneyEXP;
        public double moneyINC;
        public double moneyTRANS;

    }

}
