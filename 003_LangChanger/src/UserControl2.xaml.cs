using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace LangChanger
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Fills the language list from the "CultureList" setting and selects the stored "P05"
        /// culture; with no list configured the pane hides itself.
        /// </summary>
        public UserControl2()
        {
            InitializeComponent();
            // Insert code required on object creation below this point.
            string cultures = Func.GetAppProperty("CultureList", "").ToString();
            if (cultures == "")
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // Each entry has the form "name:cultureId", e.g. "English:en-US" gives the label
            // "English" and the tag "en-US". An entry without a colon fails at nameAndId[1].
            string[] culture_list = cultures.Split(',');
            var cur_culture_id = Func.GetAppProperty("P05", "").ToString();
            for (int i = 0; i < culture_list.Count<string>(); i++)
            {
                string[] nameAndId = culture_list[i].Split(':');
                ComboBoxItem item = new ComboBoxItem();
                item.Content = nameAndId[0];
                item.Tag = nameAndId[1];
                combobox_lang.Items.Add(item);
                // With no stored culture the first entry stays selected; otherwise the entry whose
                // id matches is selected.
                if (cur_culture_id == "")
                {
                    combobox_lang.SelectedIndex = 0;
                }
                else if (cur_culture_id == nameAndId[1])
                {
                    combobox_lang.SelectedIndex = i;
                }
            }
            // The handler is attached only after the initial selection, so filling the list never
            // writes the setting back.
            this.combobox_lang.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(combobox_lang_SelectionChanged);
        }

        private void combobox_lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string activeCultureId = (combobox_lang.SelectedItem as ComboBoxItem).Tag.ToString();
            // "zh-CN" is stored as an empty value, which the constructor treats as "select the
            // first entry".
            if (activeCultureId == "zh-CN")
                activeCultureId = "";
            Func.SetAppProperty("P05", activeCultureId);
        }
    }
}
