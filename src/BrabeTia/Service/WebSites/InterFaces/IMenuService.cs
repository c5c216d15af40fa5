/*
 * MenuService implements GetMenu as the whole menu in HTML list items.
 */
namespace BrabeTia.Service.WebSites.InterFaces
{
    public interface IMenuService
    {
        string GetMenu();
    }
}
