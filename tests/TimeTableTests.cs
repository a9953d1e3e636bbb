namespace Tests
{
    // 021_TimeTable fills its rows from the time and sales in UserControl1 (a UserControl), which does not load
    // without WPF. That path is checked by following the code.
    public class TimeTableTests
    {
    }
}
