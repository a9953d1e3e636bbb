namespace APPManager.SystemManager
{
    /// <summary>
    /// One quote connection of QuoteAccountEX (an item of the quote account API, or the Greeks
    /// engine "Greeks_ICE"). status: 1 connected, 2 connecting, 0 or 3 not connected.
    /// </summary>
    public class QuoteListItemEX
    {
        public string quoteid = "";
        public string quotename = "";
        public string loginid = "";
        public string group = "";
        public string brokerGroupName = "";
        public string greeksID = "";
        public int isBackup = 0;
        public int isDefault = 0;
        public int needpassword = 0;
        public int status = 0;
        public string memoCode = "";
    }
}
