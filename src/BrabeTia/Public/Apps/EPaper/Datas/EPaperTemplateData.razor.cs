/*
 * Admin-only page for editing one e-paper template, chosen by the Guid in the route, and the files
 * attached to it. Its render tree is built by hand: a form with the title and an HTML editor
 * textarea, a hidden file input with a label-style upload button, and a server-paged table of
 * attachments. OnInitialized loads the template into `data`, or a blank one carrying `Id`, and the
 * editor scripts run after the first render. Saving and uploading each open their own context and
 * insert the template row first if it is missing. That copies the row's key into `data`, which
 * ServerReload uses to filter attachments. Uploads and deletes then reload the table through the
 * captured `table` reference.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Models.EPaper;
using BrabeTia.Exts;
using Z.EntityFramework.Plus;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Shares;
using BrabeTia.Common;
using BrabeTia.Context;
using System.IO;
using Microsoft.AspNetCore.Components.Forms;

namespace BrabeTia.Public.Apps.EPaper.Datas
{

    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/epapertemplate/data/{Id:guid}")]
    public class EPaperTemplateData : BaseComponent
    {
        /// <summary>
        /// Route value bound from the guid segment; every lookup and insert on this page matches
        /// `EpaperTemplateId` against it.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Breadcrumb items handed to PageHeader; replaced in OnInitialized by the list from the
        /// common service.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Reference captured from the rendered MudForm.
        /// </summary>
        protected MudForm form;

        /// <summary>
        /// Kept in step with the form's IsValid through the IsValidChanged callback in
        /// BuildCardContent.
        /// </summary>
        protected bool success;

        /// <summary>
        /// Working copy of the template shown in the form; its EpaperTemplateKey decides which
        /// attachments ServerReload lists.
        /// </summary>
        protected BrabeTia.Models.EPaper.EpaperTemplate data { get; set; } = new BrabeTia.Models.EPaper.EpaperTemplate();

        /// <summary>
        /// Sequence numbers restart inside each RenderFragment lambda and must stay fixed per call
        /// site, because Blazor's diff matches frames by them. New frames need unused numbers
        /// within their own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            // The container holds the card with the form and attachments, then a paper strip
            // holding the save and back buttons.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudCard>(0);
                containerBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<MudCardContent>(0);
                    cardBuilder.AddAttribute(1, "ChildContent", (RenderFragment)BuildCardContent);
                    cardBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
                containerBuilder.OpenComponent<MudPaper>(2);
                containerBuilder.AddAttribute(3, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                containerBuilder.AddAttribute(4, "ChildContent", (RenderFragment)BuildButtons);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the form column, then the upload control and the attachment table under a
        /// divider.
        /// </summary>
        private void BuildCardContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-10");
            builder.OpenComponent<MudForm>(4);
            builder.AddAttribute(5, "Style", "width:100%");
            // IsValid/IsValidChanged and Errors/ErrorsChanged form hand-written two-way bindings,
            // so `success` and `errors` follow the form's validation state.
            builder.AddAttribute(6, "IsValid", success);
            builder.AddAttribute(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(8, "Errors", errors);
            builder.AddAttribute(9, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildFormContent);
            builder.AddComponentReferenceCapture(11, value => form = (MudForm)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "<br>\n<hr>\n<br>\n");
            // The InputFile stays hidden. The MudButton below renders as a label whose `for`
            // points at "fileInput", so clicking it opens the file picker and selected files go to
            // UploadFiles.
            builder.OpenComponent<InputFile>(13);
            builder.AddAttribute(14, "id", "fileInput");
            builder.AddAttribute(15, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFiles));
            builder.AddAttribute(16, "hidden", true);
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(17);
            builder.AddAttribute(18, "HtmlTag", "label");
            builder.AddAttribute(19, "Variant", Variant.Filled);
            builder.AddAttribute(20, "Color", Color.Primary);
            builder.AddAttribute(21, "StartIcon", Icons.Material.Filled.CloudUpload);
            builder.AddAttribute(22, "for", "fileInput");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(0, "上傳電子報附件");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\n<br>\n");
            builder.OpenComponent<MudTable<EPaperTemplateAtt>>(25);
            // The cancellation token MudTable passes is dropped; only the paging state reaches
            // ServerReload.
            builder.AddAttribute(26, "ServerData", new Func<TableState, CancellationToken, Task<TableData<EPaperTemplateAtt>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(27, "Dense", false);
            builder.AddAttribute(28, "Hover", true);
            builder.AddAttribute(29, "ColGroup", (RenderFragment)(colBuilder =>
            {
                colBuilder.AddMarkupContent(0, "<col style=\"width: 80%\">\n<col>");
            }));
            builder.AddAttribute(30, "HeaderContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudTh>(0);
                headerBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(0, "檔名")));
                headerBuilder.CloseComponent();
                headerBuilder.OpenComponent<MudTh>(2);
                headerBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(0, "動作")));
                headerBuilder.CloseComponent();
            }));
            // Each row shows the stored file name and a delete icon that passes that row's
            // attachment to Delete.
            builder.AddAttribute(31, "RowTemplate", (RenderFragment<EPaperTemplateAtt>)(context => rowBuilder =>
            {
                rowBuilder.OpenComponent<MudTd>(0);
                rowBuilder.AddAttribute(1, "DataLabel", "檔名");
                rowBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(0, context.FileName)));
                rowBuilder.CloseComponent();
                rowBuilder.OpenComponent<MudTd>(3);
                rowBuilder.AddAttribute(4, "DataLabel", "操作");
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(tdBuilder =>
                {
                    tdBuilder.OpenComponent<MudTooltip>(0);
                    tdBuilder.AddAttribute(1, "Text", "Delete");
                    tdBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudIconButton>(0);
                        tooltipBuilder.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                        tooltipBuilder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                        tooltipBuilder.CloseComponent();
                    }));
                    tdBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.AddAttribute(32, "PagerContent", (RenderFragment)(pagerBuilder =>
            {
                pagerBuilder.OpenComponent<MudTablePager>(0);
                // Page size choices come from the options service.
                pagerBuilder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                pagerBuilder.CloseComponent();
            }));
            // Captured so UploadFiles and Delete can call ReloadServerData after changing
            // attachments.
            builder.AddComponentReferenceCapture(33, value => table = (MudTable<EPaperTemplateAtt>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// The title field writes straight into `data.TemplateName`. The textarea with class
        /// "mceEditor" and id "HtmlContent" is the element the editor scripts attach to.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Label", "標題");
            builder.AddAttribute(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "Value", data.TemplateName);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.TemplateName = value));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n<br>\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex");
            builder.OpenElement(8, "textarea");
            builder.AddAttribute(9, "id", "HtmlContent");
            builder.AddAttribute(10, "name", "HtmlContent");
            builder.AddAttribute(11, "class", "mceEditor");
            builder.AddAttribute(12, "value", BindConverter.FormatValue(data.HtmlContent));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => data.HtmlContent = value, data.HtmlContent));
            // Lets the `value` attribute be updated from the browser's onchange without a rerender
            // overwriting it.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The save button runs OnSend; the second button navigates back to the template list
        /// without saving.
        /// </summary>
        private void BuildButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Color", Color.Primary);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, "儲存")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(5);
            builder.AddAttribute(6, "Variant", Variant.Filled);
            builder.AddAttribute(7, "Color", Color.Secondary);
            builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/epaperTemplate")));
            builder.AddAttribute(9, "Class", "mx-2");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, "返回")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Loads only the four needed columns through a projection. If no row has this Id, the page
        /// starts with a new unsaved template carrying `Id`, so the same page serves both creating
        /// and editing.
        /// </summary>
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(72);
            data = _context.EpaperTemplate.Where(a => a.EpaperTemplateId == Id).Select(a => new EpaperTemplate()
            {
                EpaperTemplateId = a.EpaperTemplateId,
                TemplateName = a.TemplateName,
                HtmlContent = a.HtmlContent,
                EpaperTemplateKey = a.EpaperTemplateKey
            }).FirstOrDefault();
            if (data == null)
            {
                data = new EpaperTemplate()
                {
                    EpaperTemplateId = Id
                };
            }
            base.OnInitialized();
        }

        /// <summary>
        /// The textarea exists in the DOM only after the first render. So the editor is unloaded
        /// and then loaded once, at that point, and never on later renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("EpaperTinyMceLoader");
            }
        }

        /// <summary>
        /// Saves the title and editor HTML. Any exception is logged and reported with a failure
        /// box, and no partial message is shown.
        /// </summary>
        private async Task OnSend()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                try
                {
                    var userId = _userService.getCurrentUser();
                    // The row is added and saved first when missing, because the later bulk Update
                    // changes only rows that already exist in the database.
                    var template = context.EpaperTemplate.Where(e => e.EpaperTemplateId == Id).FirstOrDefault();
                    if (template == null)
                    {
                        template = new EpaperTemplate()
                        {
                            EpaperTemplateId = Id
                        };
                        context.EpaperTemplate.Add(template);
                    }
                    context.SaveChanges();
                    // Reads the key after SaveChanges, so for a newly inserted row it holds
                    // whatever the save produced; ServerReload filters attachments by it.
                    data.EpaperTemplateKey = template.EpaperTemplateKey;
                    // The editor's current HTML is fetched through JS interop rather than trusted
                    // from the textarea binding, since the editor holds the live content.
                    var html = await _jSRuntime.InvokeAsync<string>("EpaperTinyMceGetValue", new string[] { "HtmlContent" });
                    data.HtmlContent = html;
                    // Z.EntityFramework.Plus's Update runs as one SQL statement at once, without
                    // tracking. It sets only HtmlContent and TemplateName, and the following
                    // SaveChangesAsync is not what applies it.
                    context.EpaperTemplate.Where(e => e.EpaperTemplateId == Id).Update(e => new BrabeTia.Models.EPaper.EpaperTemplate()
                    {
                        HtmlContent = data.HtmlContent,
                        TemplateName = data.TemplateName
                    });
                    await context.SaveChangesAsync();
                    await _dialogService.ShowMessageBox(
                        "", "完成", yesText: "OK");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    await _dialogService.ShowMessageBox(
                        "", "失敗", yesText: "OK");
                }
            }
        }
        /// <summary>
        /// Stores each chosen file both on disk and as bytes in an attachment row linked by
        /// EpaperTemplateKey. Each file is saved on its own, so files before a failure stay stored.
        /// An exception, such as a file over Constants.MaxUploadSize, ends the loop, skips the
        /// table reload and shows the failure box.
        /// </summary>
        private async Task UploadFiles(InputFileChangeEventArgs e)
        {
            try
            {
                var userId = _userService.getCurrentUser();
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    // Same ensure-row step as OnSend, so attachments always have a template key to
                    // point at even before the first save.
                    var template = context.EpaperTemplate.Where(e => e.EpaperTemplateId == Id).FirstOrDefault();
                    if (template == null)
                    {
                        template = new EpaperTemplate()
                        {
                            EpaperTemplateId = Id
                        };
                        context.EpaperTemplate.Add(template);
                    }
                    context.SaveChanges();
                    data.EpaperTemplateKey = template.EpaperTemplateKey;
                    foreach (var file in e.GetMultipleFiles())
                    {
                        // Path.GetFileName drops any directory part of the browser-supplied name.
                        // For example, "a/b/report.pdf" becomes "report.pdf".
                        var fileName = Path.GetFileName(file.Name);
                        // Empty names and the "." and ".." entries are refused with a message, and
                        // the loop moves on to the next file.
                        if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                        {
                            await _dialogService.ShowMessageBox(
                            "", "上傳失敗", yesText: "OK");
                            continue;
                        }
                        // The duplicate check counts matching names across every attachment row,
                        // not only this template's, so a name used by any template is refused.
                        if (context.EPaperTemplateAtt.Where(e => e.FileName == fileName).Count() > 0)
                        {
                            await _dialogService.ShowMessageBox(
                            "", "檔案名稱重複", yesText: "OK");
                            continue;
                        }
                        var att = new EPaperTemplateAtt();
                        att.EpaperTemplateKey = data.EpaperTemplateKey;
                        var info = new FileInfo(fileName);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // OpenReadStream is capped at Constants.MaxUploadSize. A larger file
                            // makes the read throw, which lands in the outer catch.
                            using (Stream fileStream = file.OpenReadStream(Constants.MaxUploadSize))
                            {
                                await fileStream.CopyToAsync(ms);
                                att.FileContent = ms.ToArray();
                                att.FileName = fileName;
                                fileStream.Close();
                                // FileInfo.Extension includes the dot, so "report.pdf" gives
                                // ".pdf" and then "pdf" is stored.
                                att.Extenstion = info.Extension.Replace(".", "");
                                // Content type is looked up from the file name by MimeMapping.
                                att.ContentType = MimeMapping.MimeUtility.GetMimeMapping(att.FileName);
                            }
                        }
                        // The target folder is built from WebRootPath, the new attachment's
                        // RealyPath as it stands, Constants.OtherPath and "epaper/". The same
                        // string is rebuilt for the directory checks below.
                        string path = _webHostEnvironment.WebRootPath + att.RealyPath + Constants.OtherPath + "epaper/" + att.FileName;
                        string baseDir = Path.GetFullPath(_webHostEnvironment.WebRootPath + att.RealyPath + Constants.OtherPath + "epaper/");
                        // Both sides are made full paths and compared ordinally, so a name that
                        // resolves outside the epaper folder is refused before anything is
                        // written.
                        if (!Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal))
                        {
                            await _dialogService.ShowMessageBox(
                            "", "上傳失敗", yesText: "OK");
                            continue;
                        }
                        if (!System.IO.Directory.Exists(_webHostEnvironment.WebRootPath + att.RealyPath + Constants.OtherPath + "epaper/"))
                        {
                            System.IO.Directory.CreateDirectory(_webHostEnvironment.WebRootPath + att.RealyPath + Constants.OtherPath + "epaper/");
                        }
                        System.IO.File.WriteAllBytes(path, att.FileContent);
                        // RealyPath is overwritten with the full file path, which Delete later
                        // uses to remove the file from disk.
                        att.RealyPath = path;
                        context.EPaperTemplateAtt.Add(att);
                        context.SaveChanges();
                    }
                }
                await table.ReloadServerData();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "");
                await _dialogService.ShowMessageBox(
                    "", "上傳失敗", yesText: "OK");
            }
        }

        private MudTable<EPaperTemplateAtt> table;

        /// <summary>
        /// The local `data` query shadows the field, hence `this.data` to reach the template key.
        /// The filtered query and the table's paging state go to ToMudTableDataAsync.
        /// </summary>
        private async Task<TableData<EPaperTemplateAtt>> ServerReload(TableState state)
        {
            IQueryable<EPaperTemplateAtt> data = _context.EPaperTemplateAtt.Where(a => a.EpaperTemplateKey == this.data.EpaperTemplateKey).AsQueryable();
            await Task.Run(() =>
            {
            });
            return await data.ToMudTableDataAsync(state);
        }
        /// <summary>
        /// Removes one attachment's file and row. If the row is already gone, the file step is
        /// skipped and the delete affects nothing.
        /// </summary>
        protected void Delete(EPaperTemplateAtt data)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var att = context.EPaperTemplateAtt.Where(e => e.EPaperTemplateAttKey == data.EPaperTemplateAttKey).FirstOrDefault();
                // The file is deleted only when a stored path exists and points to an existing
                // file, so rows whose file is missing can still be removed.
                if (att != null && !String.IsNullOrEmpty(att.RealyPath) && File.Exists(att.RealyPath))
                {
                    File.Delete(att.RealyPath);
                }
                // Z.EntityFramework.Plus's Delete runs as a direct SQL delete by key, at once,
                // without loading the entity into the context.
                context.EPaperTemplateAtt.Where(e => e.EPaperTemplateAttKey == data.EPaperTemplateAttKey).Delete();
                context.SaveChanges();
            }
            table.ReloadServerData();
        }

        /// <summary>
        /// Filled by the form's ErrorsChanged callback; starts empty so the form binding never
        /// receives null.
        /// </summary>
        protected string[] errors = new string[0];

    }
}
