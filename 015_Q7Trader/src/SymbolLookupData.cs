namespace Q7Trader
{
    /// <summary>
    /// One symbol-lookup result as the lookup boxes list it: the symbol (ID) and its name.
    /// </summary>
    public class SymbolLookupData
    {
        public SymbolLookupData(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; set; }
        public string Name { get; set; }
    }
}
