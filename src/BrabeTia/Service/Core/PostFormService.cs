/*
 * Declares an empty class in the core service namespace.
 */
namespace BrabeTia.Service.Core
{
    public class PostFormService
    {
    }
}
