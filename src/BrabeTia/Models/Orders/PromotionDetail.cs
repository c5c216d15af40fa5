/*
 * Bare link row carrying only its own key and a PromotionKey.
 */
namespace BrabeTia.Models.Orders
{
    public class PromotionDetail
    {
        public int PromotionDetailKey { get; set; }
        public int PromotionKey { get; set; }
    }
}
