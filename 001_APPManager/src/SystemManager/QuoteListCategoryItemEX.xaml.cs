using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>Title row of a quote group (cate) in QuoteAccountEX; its QuoteListHeader follows it.</summary>
    public partial class QuoteListCategoryItemEX : UserControl
    {
        public string cate = "";

        public QuoteListCategoryItemEX()
        {
            InitializeComponent();
        }
    }
}
