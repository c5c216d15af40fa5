// Replaces BlazorContextMenu (not served): right-clicking a ContextMenuTrigger opens the
// ContextMenu of its MenuId at the mouse, and clicking an Item hands the trigger's Data to the
// Item's OnClick. This service keeps which menu is open, for the circuit.
using Microsoft.Extensions.DependencyInjection;

namespace BlazorContextMenu
{
    public class ContextMenuService
    {
        public event Action Changed;
        public string OpenMenuId { get; private set; }
        public object Data { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }

        public void Show(string menuId, object data, double x, double y)
        {
            (OpenMenuId, Data, X, Y) = (menuId, data, x, y);
            Changed?.Invoke();
        }

        public void Hide()
        {
            OpenMenuId = null;
            Changed?.Invoke();
        }
    }

    public class MenuRenderingContext(string menuId)
    {
        public string MenuId { get; } = menuId;
    }

    public class ItemClickEventArgs(string menuId, object data)
    {
        public string MenuId { get; } = menuId;
        public object Data { get; } = data;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ContextMenuServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorContextMenu(this IServiceCollection services)
            => services.AddScoped<BlazorContextMenu.ContextMenuService>();
    }
}
