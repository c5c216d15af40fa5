/*
 * Declares a class that holds no members at all.
 */
namespace BrabeTia.Models.Products
{
    public class Spec
    {
    }
}
