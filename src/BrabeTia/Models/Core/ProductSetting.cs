/*
 * Four product list settings: aside type, column count, a navigation switch and PageNum.
 */
namespace BrabeTia.Models.Core
{
    public class ProductSetting
    {
        public int AsideType { get; set; }
        public int ColCountNum { get; set; }
        public bool EnableNav { get; set; }
        public int PageNum { get; set; }
    }
}
