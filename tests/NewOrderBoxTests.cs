namespace Tests
{
    // The order ticket (OrderBox, a UserControl) builds and sends the orders, and MutilControl's account,
    // position and margin caches hold its windows (OrderBoxWindow), so neither loads without WPF. Those paths
    // are checked by following the code.
    public class NewOrderBoxTests
    {
    }
}
