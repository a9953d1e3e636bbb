/*
 * A category heading in the application list; cate holds the category it stands for.
 */
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>應用程式清單的類別標題</summary>
    public partial class AppListCategoryItem : UserControl
    {
        public string cate = "";

        public AppListCategoryItem()
        {
            InitializeComponent();
        }
    }
}
