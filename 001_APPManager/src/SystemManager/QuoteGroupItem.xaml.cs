/*
 * Code-behind for a user control that only loads its XAML content and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;
using Newtonsoft.Json;
using I4Framework;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteGroupItem.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteGroupItem : UserControl
    {
        public QuoteGroupItem()
        {
            InitializeComponent();
        }
    }
}
