/*
 * Renders an admin-only page that lists uploaded image records in a server-paged table, with a
 * toolbar for uploading new images and searching by file name. The table pulls each page through
 * ServerReload, which reads the shared searchString field that OnSearch sets just before it asks
 * the table to reload. Uploads write each image both to disk under the web root and to a database
 * row. Delete removes both the disk file and the row. Upload and delete each open a fresh database
 * context, and both refresh the table through the captured table reference once they finish.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MimeMapping;
using MudBlazor;
using Newtonsoft.Json.Linq;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/resourceimagesfiles")]
    public class ResouceImage : BaseComponent
    {
        /// <summary>
        /// Filled by the component reference capture during rendering; OnSearch, Delete and
        /// UploadFiles all call ReloadServerData on it, so they depend on the table having rendered
        /// once.
        /// </summary>
        private MudTable<ResourceImagesFiles> table;
        /// <summary>
        /// Null until the user types, and ServerReload treats null or empty as no filter.
        /// </summary>
        private string searchString;
        /// <summary>
        /// Starts empty and is replaced in OnInitialized, so the header's first render already has
        /// the page's breadcrumb trail.
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>() { };

        /// <summary>
        /// Hand-built render tree. Each sequence number is a fixed constant for its position in the
        /// code, which Blazor's diffing relies on, so reordering or reusing numbers would break
        /// incremental updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudTable<ResourceImagesFiles>>(7);
                // The cancellation token the table supplies is discarded, so a superseded page
                // request still runs to completion.
                containerBuilder.AddAttribute(8, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ResourceImagesFiles>>>((state, token) => ServerReload(state)));
                containerBuilder.AddAttribute(9, "Dense", false);
                containerBuilder.AddAttribute(10, "Hover", true);
                containerBuilder.AddAttribute(11, "ToolBarContent", (RenderFragment)(toolBarBuilder =>
                {
                    // The input is hidden. The MudButton below renders as a label whose for
                    // attribute matches this id, so clicking the button opens the file picker. The
                    // accept filter only narrows the picker and does not check uploaded content.
                    toolBarBuilder.OpenComponent<InputFile>(12);
                    toolBarBuilder.AddAttribute(13, "id", "resimagefileInput");
                    toolBarBuilder.AddAttribute(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFiles));
                    toolBarBuilder.AddAttribute(15, "accept", "image/*");
                    toolBarBuilder.AddAttribute(16, "hidden", true);
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.AddMarkupContent(17, "\n\t\t\t");
                    toolBarBuilder.OpenComponent<MudButton>(18);
                    toolBarBuilder.AddAttribute(19, "HtmlTag", "label");
                    toolBarBuilder.AddAttribute(20, "Variant", Variant.Filled);
                    toolBarBuilder.AddAttribute(21, "Color", Color.Primary);
                    toolBarBuilder.AddAttribute(22, "StartIcon", Icons.Material.Filled.CloudUpload);
                    toolBarBuilder.AddAttribute(23, "for", "resimagefileInput");
                    toolBarBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(25, "\n\t\t\t\t上傳檔案\n\t\t\t");
                    }));
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.AddMarkupContent(26, "\n\t\t\t");
                    toolBarBuilder.OpenComponent<MudSpacer>(27);
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.AddMarkupContent(28, "\n\t\t\t");
                    toolBarBuilder.OpenComponent<MudTextField<string>>(29);
                    toolBarBuilder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
                    toolBarBuilder.AddAttribute(31, "Placeholder", "Search");
                    toolBarBuilder.AddAttribute(32, "Adornment", Adornment.Start);
                    toolBarBuilder.AddAttribute(33, "AdornmentIcon", Icons.Material.Filled.Search);
                    toolBarBuilder.AddAttribute(34, "IconSize", Size.Medium);
                    toolBarBuilder.AddAttribute(35, "Class", "mt-0");
                    toolBarBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(36, "ColGroup", (RenderFragment)(colGroupBuilder =>
                {
                    // Three columns: name and thumbnail take 40% each, and the action column gets
                    // the rest.
                    colGroupBuilder.AddMarkupContent(37, "<col style=\"width: 40%\">\n            <col style=\"width: 40%\">\n\t\t\t<col>");
                }));
                containerBuilder.AddAttribute(38, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTh>(39);
                    headerBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(41, "選單文字")));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(42, "\n            ");
                    headerBuilder.OpenComponent<MudTh>(43);
                    headerBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(45, "縮圖")));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(46, "\n\t\t\t");
                    headerBuilder.OpenComponent<MudTh>(47);
                    headerBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(49, "動作")));
                    headerBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(50, "RowTemplate", (RenderFragment<ResourceImagesFiles>)(context => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(51);
                    rowBuilder.AddAttribute(52, "DataLabel", "選單文字");
                    rowBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(54, context.FileName)));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(55, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(56);
                    rowBuilder.AddAttribute(57, "DataLabel", "縮圖");
                    rowBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudLink>(59);
                        // The link and the 50x50 thumbnail both use LoadPath, the web-relative
                        // path built at upload time, so clicking opens the full-size image.
                        tdBuilder.AddAttribute(60, "Href", context.LoadPath);
                        tdBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(linkBuilder =>
                        {
                            linkBuilder.OpenElement(62, "img");
                            linkBuilder.AddAttribute(63, "src", context.LoadPath);
                            linkBuilder.AddAttribute(64, "width", "50");
                            linkBuilder.AddAttribute(65, "height", "50");
                            linkBuilder.CloseElement();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(66, "\n\t\t\t");
                    rowBuilder.OpenComponent<MudTd>(67);
                    rowBuilder.AddAttribute(68, "DataLabel", "操作");
                    rowBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudTooltip>(70);
                        tdBuilder.AddAttribute(71, "Text", "Delete");
                        tdBuilder.AddAttribute(72, "ChildContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudIconButton>(73);
                            tooltipBuilder.AddAttribute(74, "Icon", Icons.Material.Filled.Delete);
                            // The lambda captures the row's own record, so each delete button acts
                            // on its own row.
                            tooltipBuilder.AddAttribute(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            tooltipBuilder.CloseComponent();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(76, "PagerContent", (RenderFragment)(pagerBuilder =>
                {
                    pagerBuilder.OpenComponent<MudTablePager>(77);
                    pagerBuilder.AddAttribute(78, "PageSizeOptions", _optionsService.GetPageCount());
                    pagerBuilder.CloseComponent();
                }));
                // Keeps the table instance so other handlers can trigger server reloads.
                containerBuilder.AddComponentReferenceCapture(79, value => table = (MudTable<ResourceImagesFiles>)value);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the query for one page. With searchString "logo", only rows whose FileName
        /// contains "logo" are kept. Paging and sorting are left to ToMudTableDataAsync, which
        /// receives the table state.
        /// </summary>
        private async Task<TableData<ResourceImagesFiles>> ServerReload(TableState state)
        {
            var zs = _context.ResourceImagesFiles.Select(a => a).AsQueryable();

            if (!string.IsNullOrEmpty(searchString))
            {
                zs = zs.Where(e => e.FileName.Contains(searchString));
            }
            return await zs.ToMudTableDataAsync<ResourceImagesFiles>(state);

        }

        protected override void OnInitialized()
        {
            // Loads the breadcrumb trail for this page's option before the first render.
            items =  _commonService.GetBreadcrumbItem(PageOption.ResourceImagesFilesIndex);
            base.OnInitialized();
        }


        /// <summary>
        /// The text is stored before the reload because ServerReload reads the field rather than
        /// taking the term as an argument. The reload task is not awaited, so this returns as soon
        /// as the reload starts.
        /// </summary>
        private void OnSearch(string text)
        {
            searchString = text;
            table.ReloadServerData();
        }

        /// <summary>
        /// Asks for confirmation and returns without changes if the dialog is cancelled. Otherwise
        /// it removes the disk file, then the database row matched by key, then refreshes the
        /// table.
        /// </summary>
        protected async Task Delete(ResourceImagesFiles data)
        {
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;

            if (result.Canceled)
            {
                return;
            }
            // A new context scoped to this block and disposed at its end, separate from the
            // component's injected one.
            using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
            {

                // Deletion is skipped when the file is already gone, so the row removal still
                // proceeds.
                if (System.IO.File.Exists(data.SavePath))
                {
                    System.IO.File.Delete(data.SavePath);
                }

                // Z.EntityFramework.Plus's batch Delete runs its statement directly against the
                // database instead of going through change tracking.
                _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == data.ResourceImagesFilesKey)
                    .Delete();
                _context.SaveChanges();
            }
            await table.ReloadServerData();

        }

        /// <summary>
        /// Handles up to ten selected files one at a time, and each file is saved to disk and
        /// committed before the next one starts. Picking more than ten makes GetMultipleFiles
        /// throw.
        /// </summary>
        private async Task UploadFiles(InputFileChangeEventArgs e)
        {
            UserInfo user = _userService.getCurrentUser();

            using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
            {
                foreach (var file in e.GetMultipleFiles(10))
                {
                    // A name that already exists ends the whole method. Earlier files in the same
                    // batch stay saved, later ones are skipped, and the table is not reloaded.
                    if (_context.ResourceImagesFiles.Where(a => a.FileName == file.Name).Count() > 0)
                    {
                        var ans = await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
                        return;
                    }

                    var FilesInfo = new ResourceImagesFiles()
                    {
                        ResourceImagesFilesId = Guid.NewGuid()
                    };
                    FilesInfo.LastUpdatedBy = user.UserInfoId;
                    FilesInfo.CreatedBy = user.UserInfoId;
                    FilesInfo.CreatedTime = DateTime.Now;
                    FilesInfo.LastUpdatedTime = DateTime.Now;
                    FileInfo fileInfo = new FileInfo(file.Name);
                    // The read stream throws if the file exceeds MaxUploadSize. The whole file is
                    // buffered in memory because the same bytes go both to the row and to disk.
                    var upload = file.OpenReadStream(BrabeTia.Common.Constants.MaxUploadSize);
                    MemoryStream ms = new MemoryStream();
                    await upload.CopyToAsync(ms);
                    FilesInfo.FileContent = ms.ToArray();
                    FilesInfo.FileName = file.Name;
                    // Takes the text before the first dot, so "logo.v2.png" gives "logo".
                    FilesInfo.PureFileName = FilesInfo.FileName.Split(".")[0];
                    upload.Close();
                    // FileInfo.Extension returns ".png", and removing the dot stores "png".
                    FilesInfo.Extenstion = fileInfo.Extension.Replace(".", "");

                    FilesInfo.ContentType = MimeUtility.GetMimeMapping(FilesInfo.FileName);

                    // The disk folder is the web root plus the same relative segments used for
                    // LoadPath, so the stored URL points at the written file.
                    var savepath = _webHostEnvironment.WebRootPath + FilesInfo.RealyPath + BrabeTia.Common.Constants.OtherPath + "images/";

                    var save = savepath + FilesInfo.FileName;
                    // Rejects names that would resolve outside the images folder itself, such as
                    // "../x.png" or "sub/x.png". It shows a message and ends the method the same
                    // way a duplicate does.
                    if (!IsDirectlyInFolder(savepath, save))
                    {
                        var ans = await _dialogService.ShowMessageBox("", "檔案名稱錯誤", "OK");
                        return;
                    }
                    // CreateDirectory does nothing if the folder exists, so it is safe to call for
                    // every file.
                    Directory.CreateDirectory(savepath);
                    FilesInfo.LoadPath = FilesInfo.RealyPath + BrabeTia.Common.Constants.OtherPath + "images/"+ FilesInfo.FileName;
                    FilesInfo.PureLoadPath = FilesInfo.RealyPath + BrabeTia.Common.Constants.OtherPath + "images/";
                    // An existing file at this path would be overwritten. Only the database name
                    // check above prevents that.
                    File.WriteAllBytes(save, FilesInfo.FileContent);


                    FilesInfo.SavePath = save;
                    _context.ResourceImagesFiles.Add(FilesInfo);
                    // Commits each file separately, so a failure partway leaves earlier files
                    // saved.
                    _context.SaveChanges();
                }
            }

            await table.ReloadServerData();
        }

        /// <summary>
        /// True only when the path's full parent directory equals the folder exactly under an
        /// ordinal comparison and the path names a file. For folder "/w/images/", path
        /// "/w/images/a.png" passes, while "/w/images/../a.png" resolves to "/w", which fails.
        /// </summary>
        private static bool IsDirectlyInFolder(string folder, string path)
        {
            var baseFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            var fileFull = Path.GetFullPath(path);
            return string.Equals(Path.GetDirectoryName(fileFull), baseFull, StringComparison.Ordinal)
                && !string.IsNullOrEmpty(Path.GetFileName(fileFull));
        }
    }
}
