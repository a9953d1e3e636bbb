/*
 * Lets the user pick, or optionally name and create, a subfolder of a ChartTrader folder under the
 * user's Personal folder, and returns the choice through public fields. The constructor makes sure
 * the base folder exists. Loaded fills the list and hides the new-folder panel when ShowNewFolder
 * is false. Picking a list entry copies its name into the text box. Callers should read IsOk after
 * the window closes: only the OK path sets it to true and fills SelectedPath, while the template's
 * close button just closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace TechTrader
{
    /// <summary>
    /// floderdialogcontrol.xaml 的互動邏輯
    /// </summary>
    public partial class FloderDialogControl : Window
    {
        /// <summary>
        /// Stays false unless OK completes, so any other way of closing reads as cancel.
        /// </summary>
        public bool IsOk = false;
        private List<string> folderList = new List<string>();
        private string fileDir = "";
        public bool ShowNewFolder = true;
        public String SelectedPath= "";
        public FloderDialogControl()
        {
            InitializeComponent();
            fileDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChartTrader";
            if (!Directory.Exists(fileDir))
                Directory.CreateDirectory(fileDir);
            this.Loaded += new RoutedEventHandler(FloderDialogControl_Loaded);
        }

        private void FloderDialogControl_Loaded(object sender, RoutedEventArgs e)
        {
            ListFolders();

            if (!ShowNewFolder)
                NewFolderPanel.Visibility = Visibility.Collapsed;
        }

       
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The close button lives in the window template, so it can only be found after the
            // template is applied; a template without PART_Close leaves it unwired.
            Button btExit = this.Template.FindName("PART_Close", this) as Button;
            if (btExit != null)
            {
                btExit.Click += new RoutedEventHandler(btn_Exit_Click);
            }

        }

        private  void ListFolders()
        {
           
                folderView.Items.Clear();
                folderList.Clear();
                try
                {
                    // Each entry shows only the last path segment and keeps the full path in Tag.
                    // folderList mirrors the shown names for the duplicate check in btn_OK_Click.
                    // Any failure while listing is swallowed, leaving whatever entries were
                    // already added.
                    foreach (string s in Directory.GetDirectories(fileDir))
                    {
                        ListViewItem item = new ListViewItem();
                        item.Content = s.Substring(s.LastIndexOf("\\") + 1);
                        item.Tag = s;
                        item.FontWeight = FontWeights.Normal;
                        folderView.Items.Add(item);
                        folderList.Add(item.Content.ToString());
                    }
                }
                catch (System.Exception)
                { }
        }


        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtFolderName.Text))
            {
                if (ShowNewFolder)
                    MessageBox.Show("Please Choice One Or Entry Name");
                else
                    MessageBox.Show("Please Choice One");
                return;
            }
            // Typed text is used as given, so a name with separators or invalid characters makes
            // the CreateDirectory call below throw; the error is then shown and the dialog stays
            // open.
            SelectedPath = fileDir + "\\" + txtFolderName.Text;
            if (ShowNewFolder)
            {
                // The folder is created only when the name is neither listed nor already on disk;
                // otherwise the existing folder is accepted. With ShowNewFolder false no existence
                // check is made, and the typed name is returned as given.
                if (!folderList.Contains(txtFolderName.Text) && !Directory.Exists(SelectedPath))
                {
                    try
                    {
                        Directory.CreateDirectory(SelectedPath);
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }
    
            this.IsOk = true;
            this.Close();
        }

        private void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void folderView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection empties the text box, so OK then shows the prompt instead of
            // closing.
            if (folderView.SelectedIndex != -1)
            {
                ListViewItem item = folderView.SelectedItem as ListViewItem;
                txtFolderName.Text = item.Content.ToString();
            }
            else
                txtFolderName.Text = "";
        }
    }
}
