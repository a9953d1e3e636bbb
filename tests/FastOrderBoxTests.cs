namespace Tests
{
    // 002_FastOrderBox is WPF throughout: the ladder, its order handlers and the order objects they build are
    // FOrderBox's (a UserControl), and the windows around it are WPF too, so none of it loads without WPF.
    // Those paths are checked by following the code.
    public class FastOrderBoxTests
    {
    }
}
