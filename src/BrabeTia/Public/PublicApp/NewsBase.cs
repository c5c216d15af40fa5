/*
 * Prepares a news page's data when the component initialises and runs its JavaScript after
 * rendering. OnInitialized opens a short-lived context from the factory and picks the first active
 * body template. It then loads the news item for key and its tag, and builds the breadcrumb HTML
 * from the template tied to that body and from the tag's image. OnAfterRender later uses the
 * injected shared context to find the news item's JavaScript initialiser.
 */
using BrabeTia.Common;
using BrabeTia.Models;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;

namespace BrabeTia.Public.PublicApp
{
    public class NewsBase : PublicBase
	{
		[Parameter]public string tagname { get; set; } = "";
		[Parameter]
		public int tagkey { get; set; }
		[Parameter]
		public int key { get; set; }
		public string Header { get; set; } = "";
		public string Footer { get; set; } = "";
		public string Breadcrumbs { get; set; } = "";
        public string PageContent { get; set; } = "";
        public List<News> NewsList { get; set; } = new List<News>();
		public News NewsData { get; set; } = new News();
		public NewsTag NewsTagData { get; set; } = new NewsTag();
		public ResourceImagesFiles ResourceImagesFiles { get; set; } = new ResourceImagesFiles();
		private BodyTemplate body { get; set; } = new BodyTemplate();
        protected override void OnInitialized()
        {
			// The using block disposes this context when initialisation ends; later lookups in
			// OnAfterRender go through the injected _context instead.
			using (var context = _dbContextFactory.CreateDbContext())
            {
                body = context.BodyTemplate.Where(e => e.IsActive).FirstOrDefault();
                if (key > 0)
                {
					// An unknown key leaves an empty news item and uses the tag named "全部".
					NewsData = context.News.Where(e => e.NewsKey == key).FirstOrDefault() ?? new News();
					NewsTagData = context.NewsTag.Where(e => e.NewsTagKey == NewsData.NewsTagKey).FirstOrDefault()
						?? context.NewsTag.Where(e => e.NewsTagName == "全部").FirstOrDefault();
                }
                else
                {
					NewsTagData = context.NewsTag.Where(e => e.NewsTagName == "全部").FirstOrDefault();
                }
				// First, here and in the breadcrumb query, throws when no row matches. A default
				// menu template and a breadcrumb template for the active body must therefore
				// exist, and an active body template is needed for the breadcrumb lookup.
				var menuHtml = context.MenuTemplate.Where(e => e.MenuTemplateId == Constants.預設Menu樣板).First();
				var menuContent = menuHtml.MenuStart + _service.GetMenu() + menuHtml.MenuEnd;
				Breadcrumbs = context.BreadcrumbsTemplate.Where(e => e.BodyTemplateKey == body.BodyTemplateKey).Select(e => e.BreadcrumbsTemplateHtmlStart).First();
				// The tag found above is read here without a null check, so the tag named in the
				// fallback must exist whenever the news item's own tag is missing.
				ResourceImagesFiles = context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == NewsTagData.ResourceImagesFilesId).FirstOrDefault();
				
				// "@background" in the breadcrumb HTML is replaced with the tag image's CSS
				// background, or with nothing when the tag has no image.
				Breadcrumbs = Breadcrumbs.Replace("@background", ResourceImagesFiles == null ? "" : $"background-image: url({ResourceImagesFiles.LoadPath})");
                base.OnInitialized();
            }
        }
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            // Runs after every render, not only the first. Whenever the news item has a positive
            // JsOnInitKey, its initialiser is called again on each re-render.
            if (NewsData.JsOnInitKey >0)
            {
                var key =_context.JsOnInit.Where(e=>e.JsOnInitKey== NewsData.JsOnInitKey).Select(e=>e.JsOnInitName).FirstOrDefault();
				JSRuntime.InvokeAsync<string>(key);
            }
        }
    }
}
