namespace Tests
{
    // 005_LastFiveOrderBox is WPF throughout: MainControl (a UserControl, so its static getColorType and
    // GetTickPrice do not load without WPF), OrderBoxWindow and its ladder rows (LastFiveData holds a Cursor).
    // Those paths are checked by following the code.
    public class LastFiveOrderBoxTests
    {
    }
}
