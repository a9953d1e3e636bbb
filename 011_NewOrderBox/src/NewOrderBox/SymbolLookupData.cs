namespace NewOrderBox
{
    /// <summary>One row of a symbol lookup: the symbol (ID) and its name, as the contract box lists them.</summary>
    public class SymbolLookupData
    {
        public SymbolLookupData(string ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }

        public string ID { get; set; }
        public string Name { get; set; }
    }
}
