/*
 * Builds an order export from filter values bound to the page and sends it to the browser as a
 * download. Export calls BuildCsv, which applies each filter that is set, joins the orders to
 * their details and writes one escaped line per detail through Field. The text is prefixed with
 * the UTF-8 byte order mark and streamed to a JavaScript function. Product choices come from
 * ProductItems, loaded once on start-up as key and name pairs.
 */
using System.Text;
using BootstrapBlazor.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// The filters of the order export and the export itself: a CSV file (UTF-8, for Excel) with
    /// one line per order detail of the orders that match.
    /// </summary>
    public class OrderExportBase : BaseComponent
    {
        protected List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();
        protected DateTime? sDate { get; set; }
        protected DateTime? eDate { get; set; }
        /// <summary>The chosen ProductKeys, comma-separated; empty means every product.</summary>
        protected string SelectedItems { get; set; } = "";
        protected List<SelectedItem> ProductItems { get; set; } = new List<SelectedItem>();
        /// <summary>0 means any pay type and any pickup type.</summary>
        protected int PayType { get; set; }
        /// <summary>-99 means any status, -2 not shipped yet (status 0 or 1).</summary>
        protected int StatusCode { get; set; } = -99;
        protected int PickType { get; set; }
        protected string ShipName { get; set; } = "";

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(91);
            using var context = _dbContextFactory.CreateDbContext();
            // Only key and name are read from the database; SelectedItem is built in memory after
            // the first ToList.
            ProductItems = context.Product.AsNoTracking().OrderBy(e => e.ProductName)
                .Select(e => new { e.ProductKey, e.ProductName }).ToList()
                .Select(e => new SelectedItem(e.ProductKey.ToString(), e.ProductName)).ToList();
        }

        /// <summary>
        /// Case-insensitive substring match on the product name; empty text returns every product.
        /// </summary>
        protected IEnumerable<SelectedItem> OnSelectSearch(string text)
            => ProductItems.Where(e => string.IsNullOrEmpty(text) || e.Text.Contains(text, StringComparison.OrdinalIgnoreCase));

        protected async Task Export()
        {
            var fileName = $"orders-{DateTime.Now:yyyyMMddHHmmss}.csv";
            // GetPreamble gives the three-byte UTF-8 byte order mark, placed before the text so
            // Excel reads it as UTF-8.
            using var stream = new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(BuildCsv())).ToArray());
            using var streamRef = new DotNetStreamReference(stream);
            // DotNetStreamReference lets downloadFileFromStream read the stream from JavaScript;
            // both are disposed when the call returns.
            await _jSRuntime.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
        }

        /// <summary>
        /// The CSV of the orders matching the current filters, newest first.
        /// </summary>
        protected string BuildCsv()
        {
            using var context = _dbContextFactory.CreateDbContext();
            var orders = context.OrderMaster.AsNoTracking();
            if (sDate.HasValue)
                orders = orders.Where(e => e.CreatedTime >= sDate.Value.Date);
            // The end date covers its whole day: anything before the start of the next day
            // matches.
            if (eDate.HasValue)
                orders = orders.Where(e => e.CreatedTime < eDate.Value.Date.AddDays(1));
            if (PayType != 0)
                orders = orders.Where(e => e.PayType == PayType);
            // -2 keeps status 0 and 1, -99 applies no status filter, and any other value must
            // match exactly.
            if (StatusCode == -2)
                orders = orders.Where(e => e.StatusCode >= 0 && e.StatusCode < 2);
            else if (StatusCode != -99)
                orders = orders.Where(e => e.StatusCode == StatusCode);
            if (PickType != 0)
                orders = orders.Where(e => e.PickupType == PickType);
            if (!string.IsNullOrEmpty(ShipName))
                orders = orders.Where(e => e.C2CSelect == ShipName);
            // Empty parts are dropped, so "3,,7" gives 3 and 7; a part that is not a number makes
            // int.Parse throw FormatException.
            var products = (SelectedItems ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            // The inner join yields one row per detail, so an order without details is left out
            // and its order fields repeat on each of its lines.
            var rows = orders.Join(context.OrderDetail, a => a.OrderMasterId, b => b.OrderMasterId, (a, b) => new { a, b })
                .Where(e => products.Count == 0 || products.Contains(e.b.ProductKey))
                .OrderByDescending(e => e.a.CreatedTime).ThenBy(e => e.b.OrderDetailKey).ToList();

            var payTypes = _optionsService.GetPayType();
            var pickTypes = _optionsService.GetPickType();
            var statuses = _optionsService.GetOrderStatus();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", "訂單編號", "訂單日期", "訂單狀態", "付款方式", "付款時間", "取貨方式", "取貨超商", "購買人", "EMail", "手機", "地址",
                "產品名稱", "數量", "單價", "小計", "運費", "訂單金額"));
            foreach (var row in rows)
            {
                var o = row.a;
                // An unknown code gives a null name, written as an empty cell. Pickup type 1 takes
                // the store address and other types the joined city, zone and address. Shipping is
                // net of its discount, and 0.## prints 12.50 as 12.5 and 3 as 3.
                csv.AppendLine(string.Join(",", new[]
                {
                    o.OrderNo, o.CreatedTime?.ToString("yyyy/MM/dd HH:mm"), statuses.GetValueOrDefault(o.StatusCode), payTypes.GetValueOrDefault(o.PayType),
                    o.PayTime?.ToString("yyyy/MM/dd HH:mm"), pickTypes.GetValueOrDefault(o.PickupType), o.CVSStoreName, o.Contactor, o.EMail, o.Phone1,
                    o.PickupType == 1 ? o.CVSAddress : o.City + o.Zone + o.Address, row.b.ProductName, row.b.Qty.ToString("0.##"),
                    row.b.UnitPrice.ToString("0.##"), row.b.Total.ToString("0.##"), (o.ShipPay - o.ShipPayDiscount).ToString("0.##"), o.FTotal.ToString("0.##"),
                }.Select(Field)));
            }
            return csv.ToString();
        }

        /// <summary>
        /// Quotes a value only if it holds a comma, quote or line break, doubling inner quotes:
        /// a"b,c becomes "a""b,c".
        /// </summary>
        static string Field(string value)
            => value == null ? "" : value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}
