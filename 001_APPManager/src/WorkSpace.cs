using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 工作區 (版面)：AppLayout_版面.txt 記錄的應用程式與視窗位置，載入即依序執行，儲存即記下執行中的。
    /// It is MainContent.page9, the system settings' layout page (empty: no file holds its settings).
    /// </summary>
    public class WorkSpace : System.Windows.Controls.UserControl
    {
        public static WorkSpace self = new WorkSpace();

        public void LoadLayout(string layoutName)
        {
            MainContent.self.LoadAppLayout(layoutName);
        }

        /// <summary>儲存版面 (isDefault 時另存為 AppLayout_版面_Default.txt，供還原預設版面)</summary>
        public void SaveLayout(string layoutName, bool isDefault)
        {
            MainContent.self.SaveAppLayout(layoutName + (isDefault ? "_Default" : ""));
        }
    }
}
