// Stand-in for the trading core's trade client library (COM namespace TCTradeWrapperAPILib), not the library
// itself: the members 011_NewOrderBox calls beyond the shared ones, answering from TradingCore.Core.
using System.Linq;
using TradingCore;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx
    {
        /// <summary>
        /// A general query of an account ("COVER_QTY", "COVER_LOCK" ...) as "KEY=value&amp;..." parameters.
        /// Returns 0 when the core knows the account mask ("BrokerID-Account"), else -1; Parts/Order.cs answers the
        /// queries it knows.
        /// </summary>
        public int GeneralQuery(int queryType, string queryName, string param, int flag, string accountMask)
        {
            lock (Core.Sync)
                if (!Core.Accounts.Any(a => a.Mask == accountMask))
                    return -1;
            OrderQuery(queryName, param, accountMask);
            return 0;
        }
    }

    public partial class ADIAccount
    {
        /// <summary>An attribute of the account ("Level", "SubjoinType" ...) from its Attributes in the core's data; "" when it has none.</summary>
        public string GetStringItem(string key)
        {
            AccountData account = Core.FindAccount(BrokerID, Account);
            string value;
            lock (Core.Sync)
                return account != null && account.Attributes.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>Members of a group account; the core's accounts are single ones.</summary>
        public int GetSubAccountCount()
        {
            return 0;
        }

        /// <summary>The index-th member as "BrokerID:Account".</summary>
        public string GetSubAccountData(int index)
        {
            return "";
        }
    }

    public partial class ADIPosition
    {
        // The core keeps one net position per symbol, all of it opened today and free to close.
        public int TodayLongQty { get { return Side == 1 ? Quantity : 0; } }
        public int TodayShortQty { get { return Side == 2 ? Quantity : 0; } }
        public int YdLongQty { get { return 0; } }
        public int YdShortQty { get { return 0; } }
        public int LongAvailable { get { return Side == 1 ? Quantity : 0; } }
    }

    public partial class NOPOrder
    {
        /// <summary>The text fields of a new order read "" until set, as the COM object's string properties do.</summary>
        public NOPOrder()
        {
            BrokerID = Account = Symbol = Exchange = Security = Price = StopPrice = TouchPrice = "";
            Strategy = ExtCommands = GroupID = UserKey1 = UserKey2 = UserKey3 = "";
        }
    }
}
