/*
 * Declares CustomersService, a class with no members and no behavior.
 */
namespace BrabeTia.Service.Customers
{
    public class CustomersService
    {
    }
}
