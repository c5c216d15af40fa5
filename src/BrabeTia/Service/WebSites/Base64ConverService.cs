/*
 * Declares an empty class with no members.
 */
namespace BrabeTia.Service.WebSites
{
    public class Base64ConverService
    {
    }
}
