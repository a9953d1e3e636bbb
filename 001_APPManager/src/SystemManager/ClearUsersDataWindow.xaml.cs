using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Picks the user folders (beside the current user's, under the users root) whose data
    /// Setting deletes: one check box per folder, its Tag the folder name.
    /// </summary>
    public partial class ClearUsersDataWindow : Window
    {
        public List<CheckBox> list_checkBox = new List<CheckBox>();

        public ClearUsersDataWindow()
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            DirectoryInfo users = new DirectoryInfo(Prop.AppUsersRootPath).Parent;
            if (users != null && users.Exists)
            {
                foreach (DirectoryInfo dir in users.GetDirectories())
                {
                    if (dir.Name == Prop.AppID)
                        continue;
                    CheckBox checkBox = new CheckBox { Content = dir.Name, Tag = dir.Name, Margin = new Thickness(0, 2, 0, 2) };
                    list_checkBox.Add(checkBox);
                    stackPanel.Children.Add(checkBox);
                }
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
