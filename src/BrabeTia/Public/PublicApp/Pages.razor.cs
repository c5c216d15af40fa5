/*
 * Drives a content page chosen by the PageKey route parameter. OnParametersSetAsync loads the page
 * row and sets the title, meta and Open Graph fields inherited from PublicBase. It then wraps the
 * page's HTML in the sub body template from the web pack and builds the breadcrumb list.
 * OnAfterRenderAsync runs the page's JavaScript initialiser and the carousel script, and on the
 * first render adds one to the page's click count. Both steps check data for null, so a PageKey
 * with no row leaves the content empty and skips the scripts and the counter.
 */
using Microsoft.JSInterop;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Linq;
using BrabeTia.Common;
using Microsoft.AspNetCore.Components;
using BrabeTia.Models.WebSites;
using BrabeTia.Models.ViewModel;
using Microsoft.EntityFrameworkCore;
using BrabeTia.Context;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;

namespace BrabeTia.Public.PublicApp
{
	public class PagesBase : PublicBase
	{

		[Parameter]
		public int PageKey { get; set; }
		protected ViewWebSiteDataPack Pack { get; set; } = new ViewWebSiteDataPack();
		protected string HeaderContent = "";
		protected string MainContent = "";
		protected string FooterContent = "";
		protected string PageContent = "";
		protected PageContent data { get; set; } = new PageContent();
		protected BodyTemplate body { get; set; } = new BodyTemplate();
		protected Header header { get; set; } = new Header();
		protected Footer footer { get; set; } = new Footer();
		public List<ViewBreadcrumb> BreadCrumbList { get; set; } = new List<ViewBreadcrumb>();
		/// <summary>
		/// Runs on each parameter change, so moving between pages on the same component instance
		/// reloads everything for the new PageKey.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			try
			{
				await Task.Run(() => { return; });
				using (var context = new BrabeTiaContext(_dbOptions))
				{
					Pack = _htmlService.GetWebPack();
					data = context.PageContent.Where(e => e.PageContentKey == PageKey).FirstOrDefault();
					if (data != null)
					{
						if (!data.CanShow)
						{
							// Hidden pages are sent to 404 with a full reload; the rest of this
							// block still runs for the current render.
							_navigation.NavigateTo("404", true);
						}
						if (string.IsNullOrEmpty(data.PageTitle))
						{
							Title = _settingService.GetSetting().systemname;
						}
						else
						{
							// For example, a page title About and a system name Shop give the
							// title About Shop.
							Title = data.PageTitle + " " + _settingService.GetSetting().systemname;
						}

						Meta = data.PageMetaDesc;
						Keywords = data.PageMetaKeyWord;

						// Each Open Graph value replaces the PublicBase default only when the page
						// supplies one, so OGTYPE stays website unless the page sets it.
						if (!string.IsNullOrEmpty(data.PageMetaOGType))
							OGTYPE = data.PageMetaOGType;
						if (!string.IsNullOrEmpty(data.PageMetaOGUrl))
							OGURL = data.PageMetaOGUrl;
						if (!string.IsNullOrEmpty(data.PageMetaOGTitle))
							OGTITLE = data.PageMetaOGTitle;
						if (!string.IsNullOrEmpty(data.PageMetaOGDesc))
							OGDESC = data.PageMetaOGDesc;
						if (!string.IsNullOrEmpty(data.PageMetaOGimage))
							OGIMG = data.PageMetaOGimage;
						MainContent = Pack.body.SubBodyTemplateHtmlStart;
						MainContent += _htmlService.GetMainContent(PageKey,true);
						MainContent += Pack.body.SubBodyTemplateHtmlEnd;
						GetBreadcrumbsByPage();	
					}
				}
				StateHasChanged();
			}
			catch (Exception e)
			{
				// Only the stack trace is logged, not the exception message.
				Log.Error(e.StackTrace);
			}
		}
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			base.OnAfterRender(firstRender);
			if (data != null)
			{
				try
				{
					var js = _context.JsOnInit.Where(e => e.JsOnInitKey == data.JsOnInitKey).FirstOrDefault();
					if (js != null)
					{
						if (!string.IsNullOrEmpty(js.JsOnInitName))
						{
							await JSRuntime.InvokeAsync<string>(js.JsOnInitName);
						}
						else
						{
							try
							{
								await JSRuntime.InvokeAsync<string>(js.JsOnInitName);
							}
							catch (JSException ex)
							{
								Log.Logger.Error(ex, "");
							}
						}

					}
					await JSRuntime.InvokeAsync<string>("owlCarousels");
					if (firstRender)
					{
						// The parameter name matches @PageKey in the SQL text, and a
						// SqliteParameter means the context must use the SQLite provider.
						var param = new SqliteParameter("PageKey", PageKey);
						await _context.Database.ExecuteSqlRawAsync("UPDATE PageContent  set ClickCount = ClickCount +1 WHERE  PageContentKey = @PageKey", param);
					}
				}
				catch (Exception e)
				{
					Log.Logger.Error(e, "");
				}
			}
			await _jSRuntime.InvokeVoidAsync("fbq", "track", "PageView");
		}
		/// <summary>
		/// Builds at most three crumbs, outermost first: the grandparent and parent of the menu
		/// item pointing at this page, then that item itself. Ancestors that link to the default
		/// home page are skipped, but the current item is always added. For example, a chain Home
		/// &gt; Products &gt; Tea gives the crumbs Products and Tea.
		/// </summary>
		public void GetBreadcrumbsByPage()
		{
			
			BreadCrumbList.Clear();
			List<SiteMenu> _menu = _context.SiteMenu.ToList();
			PageContent page = _context.PageContent.Where(e => e.PageContentId == Constants.預設首頁ID).FirstOrDefault();

			//選單
			var NowItem = (from m in _menu
						   where m.ModualKey.Equals(0) && m.PageKey.Equals(PageKey)
						   orderby m.LevelNo descending
						   select m).FirstOrDefault();
			if (NowItem != null)
			{
				SiteMenu Upper = _menu.Where(e => e.SiteMenuKey == NowItem.SiteMenuParaentKey).FirstOrDefault();
				if (Upper != null)
				{
					var upupMenu = _menu.Where(e => e.SiteMenuKey == Upper.SiteMenuParaentKey).FirstOrDefault();
					if (upupMenu != null)
					{
						// The home page row must exist whenever an ancestor is found, because its
						// key is read here without a null check.
						if (!upupMenu.PageKey.Equals(page.PageContentKey))//判斷不是首頁
						{
							BreadCrumbList.Add(new ViewBreadcrumb()
							{
								Name = upupMenu.Content,
								Url = _htmlService.GetUrlByMenu(upupMenu)
							});
                        }
                        
					}
					if (!Upper.PageKey.Equals(page.PageContentKey))//判斷不是首頁
					{
						BreadCrumbList.Add(new ViewBreadcrumb()
						{
							Name = Upper.Content,
							Url = _htmlService.GetUrlByMenu(Upper)
						});

					}

				}
				BreadCrumbList.Add(new ViewBreadcrumb()
				{
					Name = NowItem.Content,
					Url = _htmlService.GetUrlByMenu(NowItem)
				});
			}
		}
	}
}
