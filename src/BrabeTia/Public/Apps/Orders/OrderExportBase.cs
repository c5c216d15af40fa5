namespace BrabeTia.Public.Apps.Orders
{
    public class OrderExportBase : BaseComponent
    {
    }
}
