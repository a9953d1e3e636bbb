/*
 * A notice window with no logic beyond its XAML layout.
 */
using System.Windows;

namespace APPManager
{
    /// <summary>密碼變更失敗的通知 (ChgPWD_Result)</summary>
    public partial class ChgPWDDialogWindow : Window
    {
        public ChgPWDDialogWindow()
        {
            InitializeComponent();
        }
    }
}
