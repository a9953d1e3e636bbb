/*
 * Holds one trading account as the service's JSON describes it. Every field is a string, and
 * NorbeNorCom groups these per system by AccountID.
 */
using Newtonsoft.Json;

namespace NorbeNor.Model
{
    public class Account
    {
        public Account()
        { 
        }

        public string BrokerID { get; set; }
        /// <summary>
        /// Binds the JSON key Account, which makes AccountID the key NorbeNorCom uses to store and
        /// find accounts.
        /// </summary>
        [JsonProperty("Account")]
        public string AccountID { get; set; }
        public string UserName { get; set; }
        public string AccountMask { get; set; }
        public string AccountName { get; set; }
        public string BrokerName { get; set; }
        public string Status { get; set; }
        public string AccountType { get; set; }
        public string OrderExchange { get; set; }
        public string Level { get; set; }
        public string AccountReleated { get; set; }
        public string Region { get; set; }
    }
}
