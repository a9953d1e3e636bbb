/*
 * Console window titled with the application's name; UpdateTopicCount puts each ';'-separated item
 * on its own line, so "a=1;b=2" shows two lines.
 */
using System.Windows;

namespace APPManager
{
    /// <summary>應用程式的主控台：核心回報的主題數 (TCore_Msg 的 key=value;... 每項一行)</summary>
    public partial class ConsoleWindow : Window
    {
        public ConsoleWindow(string appName)
        {
            InitializeComponent();
            Title = appName;
        }

        public void UpdateTopicCount(string text)
        {
            text_topic.Text = (text ?? "").Replace(";", System.Environment.NewLine);
        }
    }
}
