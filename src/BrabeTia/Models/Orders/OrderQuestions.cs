/*
 * A question raised on an order, with title, content, the address to mail it to, and audit stamps.
 */
namespace BrabeTia.Models.Orders
{
    public class OrderQuestions
    {
        public int OrderQuestionsKey { get; set; }
        public string Content { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string MailTo { get; set; }
        /// <summary>
        /// OrderMasterId is nullable, so a question can exist without an order.
        /// </summary>
        public Guid? OrderMasterId { get; set; }
        public Guid OrderQuestionsId { get; set; }
        public string Title { get; set; }
    }
}
