/*
 * Subscribes an email address to the e-paper list and answers with JavaScript alert snippets
 * instead of a page. AddEpaper rejects a null model or an empty OrderMail. It returns a duplicate
 * notice when a stored OrderEpaper already has the same OrderMail, and otherwise adds and saves
 * the posted entity through the injected context.
 */
using BrabeTia.Context;
using BrabeTia.Models.EPaper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Linq;

using RouteAttribute = Microsoft.AspNetCore.Mvc.RouteAttribute;
namespace BrabeTia.Public.Controllers
{
    public class OrderEpaperController : Controller
    {
        BrabeTiaContext _context;
        private ILogger<OrderEpaperController> _logger;
        public OrderEpaperController(BrabeTiaContext context, ILogger<OrderEpaperController> logger)
        {
            _context = context;
            _logger = logger;
        }

        [Route("AddEpaper/")]
        public IActionResult AddEpaper(OrderEpaper ePaper)
        {
            if (ePaper != null && !string.IsNullOrEmpty(ePaper.OrderMail))
            {
                // The check is plain equality on the stored string, so an address that differs
                // only in letter case or spacing is treated as new, unless the database collation
                // compares them as equal.
                if (_context.OrderEpaper.Where(e => e.OrderMail == ePaper.OrderMail).Any())
                {
                    return new ContentResult
                    {
                        Content = "alert('已有此Email');",
                        ContentType = "text/javascript",
                    };
                }
                _context.OrderEpaper.Add(ePaper);
                _context.SaveChanges();
                return new ContentResult
                {
                    Content = "alert('新增成功');",
                    ContentType = "text/javascript",
                };
            }
            else
            {
                return new ContentResult
                {
                    Content = "alert('新增失敗');",
                    ContentType = "text/javascript",
                };
            }
        }
    }
}
