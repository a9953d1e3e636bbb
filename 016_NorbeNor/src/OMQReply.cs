using NorbeNor.Model;
using System.Collections.Generic;

namespace NorbeNor
{
    /// <summary>
    /// A reply on the request socket, or a message published on the subscriber socket (DataType).
    /// </summary>
    public class OMQReply
    {
        public string Success { get; set; }
        public string SubPort { get; set; }
        public string SessionKey { get; set; }
        public string DataType { get; set; }
        public List<Order> Orders { get; set; }
        public List<Account> Accounts { get; set; }
        public List<Margin> Margins { get; set; }
        public List<Position> Positions { get; set; }
        public Order Report { get; set; }
    }
}
