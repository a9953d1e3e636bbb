/*
 * Shows the error text of an application that stopped, titled with its appId, and can save that
 * text to a file whose name holds the appId and the time.
 */
using I4Framework;
using System;
using System.IO;
using System.Windows;

namespace APPManager
{
    /// <summary>應用程式異常結束的錯誤報告 (type 1)：顯示錯誤內容，可存成 Logs\ErrorReport_appId_時間.txt</summary>
    public partial class DialogWindow_ErrorReport : Window
    {
        private readonly string appId;

        public DialogWindow_ErrorReport(int type, string appId, string errorMsg)
        {
            InitializeComponent();
            this.appId = appId;
            text_title.Text = appId + " stopped unexpectedly.";
            text_error.Text = errorMsg;
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // CreateDirectory adds the Logs folder when it is missing. After the write, the title
            // is replaced by the saved path to show where the report went.
            string path = Func.LocalPath(Prop.AppRootPath + "Logs\\ErrorReport_" + appId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text_error.Text);
            text_title.Text = path;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
