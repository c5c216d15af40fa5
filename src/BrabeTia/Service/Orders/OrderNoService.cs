/*
 * Hands out the next order number of a day. It takes the highest stored number with the same
 * prefix and date, adds one, and runs under a process-wide lock.
 */
using BrabeTia.Context;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Orders
{
    /// <summary>
    /// Order numbers: a prefix, the date and a running number for that day.
    /// </summary>
    public class OrderNoService(IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        static readonly object Gate = new();

        public string GetOrderNo(DateTime date, string prefix = "")
        {
            lock (Gate)
            {
                using var context = dbContextFactory.CreateDbContext();
                var head = prefix + date.ToString("yyyyMMdd");
                var last = context.OrderMaster.Where(e => e.OrderNo.StartsWith(head))
                    .Select(e => e.OrderNo).OrderByDescending(e => e).FirstOrDefault();
                // The part after the head is the running number, so a last number ending 0007
                // gives 8, written 0008. With no match, or with a part that does not parse,
                // numbering starts at 1.
                var next = last != null && int.TryParse(last.Substring(head.Length), out var n) ? n + 1 : 1;
                return head + next.ToString("0000");
            }
        }
    }
}
