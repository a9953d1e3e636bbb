/*
 * Lists the sections of InvestGroupSetting.ini under the app root, each tagged with its section
 * name. Reload runs on every Loaded event and after the modal InvestGroupModifyWindow closes,
 * however it was closed. Delete passes the section to Common.WriteString with a null key and
 * value, then publishes the change and reloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Investment groups (investGropuSetting): the sections of InvestGroupSetting.ini with their
    /// descriptions. Add and Modify open InvestGroupModifyWindow, which writes the group; Delete
    /// removes the section and tells the apps with topic InvestGroupSettingChange.
    /// </summary>
    public partial class InvestGroupSetting : UserControl
    {
        private static string IniPath { get { return Prop.AppRootPath + "InvestGroupSetting.ini"; } }

        public InvestGroupSetting()
        {
            InitializeComponent();
            Loaded += (s, e) => Reload();
        }

        public void Reload()
        {
            listBox_group.Items.Clear();
            foreach (string section in Common.ReadSections(IniPath))
            {
                string description = Common.ReadValue(section, "Description", IniPath);
                // An empty Description shows the bare section name; otherwise the name and
                // description are separated by two spaces, e.g. "G1  Growth".
                listBox_group.Items.Add(new ListBoxItem { Content = description == "" ? section : section + "  " + description, Tag = section });
            }
        }

        private void ShowModifyWindow(string mode, string group)
        {
            InvestGroupModifyWindow win = new InvestGroupModifyWindow();
            win.addormodify = mode;
            win.group_name = group;
            Window owner = Window.GetWindow(this);
            // The owner is set only when the hosting window is loaded; otherwise the dialog still
            // opens, unowned.
            if (owner != null && owner.IsLoaded)
                win.Owner = owner;
            win.ShowDialog();
            Reload();
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            ShowModifyWindow("add", "");
        }

        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listBox_group.SelectedItem as ListBoxItem;
            // Modify with nothing selected does nothing.
            if (item != null)
                ShowModifyWindow("modify", item.Tag.ToString());
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ListBoxItem item = listBox_group.SelectedItem as ListBoxItem;
                if (item == null)
                    return;
                Common.WriteString(item.Tag.ToString(), null, null, IniPath);
                object replyObject = null;
                // The topic is published with null data, so it signals that the groups changed
                // without saying which one.
                MainContent.memberAPI.TopicPublish("InvestGroupSettingChange", 0, null, ref replyObject);
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
