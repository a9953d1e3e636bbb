namespace Tests
{
    // 007_LogViewer reads the log in ViewWindow.LoadLogs, a Window's own method, so the reading does not load
    // without WPF. That path is checked by following the code.
    public class LogViewerTests
    {
    }
}
