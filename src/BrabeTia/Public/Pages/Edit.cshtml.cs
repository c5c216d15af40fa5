/*
 * Lets a page view and overwrite the text of a file whose path is stored on a StaticImports row.
 * OnGet loads the row by id, reads the whole file into the bound Input and keeps the id in the
 * bound Id. OnPostSaveAsync looks the row up again by the posted Id, writes Input back to that
 * path, then redirects to the data page for that id.
 */
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.IO;
using System.Linq;

namespace BrabeTia.Public.Pages
{
    public class StaticimportEditModel : PageModel
    {
        private readonly System.Net.Http.IHttpClientFactory _clientFactory;
        BrabeTiaContext _context;
        [BindProperty]
        public string Input { get; set; }
        [BindProperty]
        public StaticImports data { get; set; } = new StaticImports();
        public StaticimportEditModel(BrabeTiaContext context, System.Net.Http.IHttpClientFactory clientFactory)
        {
            _context = context;
            _clientFactory = clientFactory;
        }
        [BindProperty]
        public Guid Id { get; set; }
        public IActionResult OnGet(Guid id)
        {
            Id = id;

            data = _context.StaticImports.Where(e => e.StaticImportsId == id).FirstOrDefault();
            if (data == null)
            {
                return NotFound();
            }
            Input = System.IO.File.ReadAllText(data.RealyPath);
            return Page();
        }
        public async System.Threading.Tasks.Task<IActionResult> OnPostSaveAsync()
        {
            // The file path comes from the database row, not from the form, so only Id and Input
            // are taken from the post.
            var stored = _context.StaticImports.Where(e => e.StaticImportsId == Id).FirstOrDefault();
            if (stored == null)
            {
                return NotFound();
            }
            await System.IO.File.WriteAllTextAsync(stored.RealyPath, Input);
            return LocalRedirect($"/staticimport/data/{Id}");
        }
    }
}
