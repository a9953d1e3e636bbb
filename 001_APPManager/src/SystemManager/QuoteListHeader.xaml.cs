using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>Column titles of a quote group and its rows (QuoteListGroupItemEX), one per broker group.</summary>
    public partial class QuoteListHeader : UserControl
    {
        public string group = "";

        public QuoteListHeader(string group)
        {
            InitializeComponent();
            this.group = group;
        }

        /// <summary>Adds the row once and shows its items' current state.</summary>
        public void AddItem(QuoteListGroupItemEX item)
        {
            if (!stackPanel.Children.Contains(item))
            {
                stackPanel.Children.Add(item);
            }
            item.UpdateInfo();
        }
    }
}
