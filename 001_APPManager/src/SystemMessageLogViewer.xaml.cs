/*
 * Fills the list once, at construction, with the system message log, newest line first. With no
 * log file, the list stays empty.
 */
using I4Framework;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>系統訊息紀錄 (Logs\SystemMessageLog.txt，WriteSystemMessageLog 所寫)，最新的在最上面</summary>
    public partial class SystemMessageLogViewer : UserControl
    {
        public SystemMessageLogViewer()
        {
            InitializeComponent();
            string path = Func.LocalPath(Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt");
            if (!File.Exists(path))
                return;
            // ReadWrite sharing lets the file open while a writer holds it. Splitting on '\n'
            // leaves '\r' endings, which Trim removes.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs))
                foreach (string line in reader.ReadToEnd().Split('\n').Where(l => l.Trim() != "").Reverse())
                    listBox.Items.Add(line.Trim().Replace("{,}", " "));
        }
    }
}
