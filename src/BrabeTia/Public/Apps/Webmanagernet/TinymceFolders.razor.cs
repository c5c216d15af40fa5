/*
 * Renders an admin-only picker page for folders and files, built by hand with RenderTreeBuilder
 * instead of Razor markup. BuildRenderTree lays out several parts in order: a hidden file input
 * chosen by FileType, the main list wrapped in a right-click trigger, two context menus, a
 * properties drawer, a move drawer, and finally PickerStyle. The list and drawers read state
 * inherited from TinymceFoldersBase, such as folders, selected, selectedFolders, open and
 * openMove. Every click goes back to inherited handlers through EventCallback, so the component
 * re-renders after each one. Each helper opens a region, which lets it number its own frames from
 * zero.
 */
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using BlazorContextMenu;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    /// <summary>
    /// Only users in the Admin role reach the page. The three routes make FileType and FromType
    /// optional, so a bare /Tinmcefolders leaves FileType unset by the route. Unless FileType
    /// equals one of the three strings checked below, no file input is rendered.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
    [Microsoft.AspNetCore.Components.Layout(typeof(AlbumLayout))]
    [Microsoft.AspNetCore.Components.Route("/Tinmcefolders")]
    [Microsoft.AspNetCore.Components.Route("/Tinmcefolders/{FileType}")]
    [Microsoft.AspNetCore.Components.Route("/Tinmcefolders/{FileType}/{FromType}")]
    public class TinymceFolders : TinymceFoldersBase
    {
        /// <summary>
        /// SVG markup for the icon buttons, inserted as raw markup by BuildButton. Their strokes
        /// use currentColor, so each icon takes its button's text color, for example the red that
        /// PickerStyle gives the delete class.
        /// </summary>
        private const string BackIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" viewBox=\"0 0 512 512\"><title>Arrow Undo Circle</title><path d=\"M245.09 327.74v-37.32c57.07 0 84.51 13.47 108.58 38.68 5.4 5.65 15 1.32 14.29-6.43-5.45-61.45-34.14-117.09-122.87-117.09v-37.32a8.32 8.32 0 00-14.05-6L146.58 242a8.2 8.2 0 000 11.940L231 333.71a8.32 8.32 0 0014.09-5.97z\"></path><path d=\"M256 64C150 64 64 150 64 256s86 192 192 192 192-86 192-192S362 64 256 64z\" fill=\"none\" stroke=\"currentColor\" stroke-miterlimit=\"10\" stroke-width=\"32\"></path></svg>";
        private const string SearchIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" title=\"Search\" viewBox=\"0 0 512 512\"><title>Search</title><path d=\"M221.09 64a157.09 157.09 0 10157.09 157.09A157.1 157.1 0 00221.09 64z\" fill=\"none\" stroke=\"currentColor\" stroke-miterlimit=\"10\" stroke-width=\"32\"></path><path fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-miterlimit=\"10\" stroke-width=\"32\" d=\"M338.29 338.29L448 448\"></path></svg>";
        private const string RefreshIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" title=\"Refresh\" viewBox=\"0 0 512 512\"><title>Refresh</title><path d=\"M320 146s24.36-12-64-12a160 160 0 10160 160\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-miterlimit=\"10\" stroke-width=\"32\"></path><path fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\" d=\"M256 58l80 80-80 80\"></path></svg>";
        private const string TrashIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" viewBox=\"0 0 512 512\"><title>Trash</title><path d=\"M112 112l20 320c.95 18.49 14.4 32 32 32h184c17.67 0 30.87-13.51 32-32l20-320\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\"></path><path stroke=\"currentColor\" stroke-linecap=\"round\" stroke-miterlimit=\"10\" stroke-width=\"32\" d=\"M80 112h352\"></path><path d=\"M192 112V72h0a23.93 23.93 0 0124-24h80a23.93 23.93 0 0124 24h0v40M256 176v224M184 176l8 224M328 176l-8 224\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\"></path></svg>";
        private const string EditIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" viewBox=\"0 0 512 512\"><title>Edit</title><path d=\"M384 224v184a40 40 0 01-40 40H104a40 40 0 01-40-40V168a40 40 0 0140-40h167.48\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\"></path><path fill=\"#fff\" d=\"M459.94 53.25a16.06 16.06 0 00-23.22-.56L424.35 65a8 8 0 000 11.31l11.34 11.32a8 8 0 0011.34 0l12.06-12c6.1-6.09 6.67-16.01.85-22.38zM399.34 90L218.82 270.2a9 9 0 00-2.31 3.93L208.16 299a3.91 3.91 0 004.86 4.86l24.85-8.35a9 9 0 003.93-2.31L422 112.66a9 9 0 000-12.66l-9.95-10a9 9 0 00-12.71 0z\"></path></svg>";
        private const string CheckIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" viewBox=\"0 0 512 512\"><title>checkmark</title><path fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\" d=\"M416 128L192 384l-96-96\"></path></svg>";
        private const string CloseIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"ionicon\" viewBox=\"0 0 512 512\"><title>Close</title><path fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"32\" d=\"M368 368L144 144M368 144L144 368\"></path></svg>";

        /// <summary>
        /// Top-level frames use fixed sequence numbers 0 through 29. Each conditional branch gets
        /// its own region, so the diff can tell the branches apart across renders. The file input
        /// comes first, the menus and drawers follow the list, and PickerStyle is emitted last.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The checks compare against exact lowercase strings, so at most one input is
            // rendered, and any other value, including a different case, renders none. All three
            // share the id folderileInput; only the accept filter differs.
            if (FileType == "file")
            {
                builder.OpenRegion(0);
                // Here accept lists extensions, while the image and media branches use MIME
                // wildcards; the browser applies either one as the filter of its file dialog.
                BuildFileInput(builder, ".xlsx,.docx,.pdf");
                builder.CloseRegion();
            }
            if (FileType == "image")
            {
                builder.OpenRegion(1);
                BuildFileInput(builder, "image/*");
                builder.CloseRegion();
            }
            if (FileType == "media")
            {
                builder.OpenRegion(2);
                BuildFileInput(builder, "video/*");
                builder.CloseRegion();
            }

            // MaxWidth.False removes the container's width cap, and the negative top margin pulls
            // the list 50px up.
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "Style", "min-height: 500px; margin-top: -50px !important ");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                // Right-clicking anywhere in the list opens the menu whose Id is TestMenu,
                // declared below; MenuId must match that Id exactly or no menu appears.
                container.OpenComponent<BlazorContextMenu.ContextMenuTrigger>(0);
                container.AddAttribute(1, "MenuId", "TestMenu");
                container.AddAttribute(2, "WrapperTag", "div");
                container.AddAttribute(3, "CssClass", "col-12");
                container.AddAttribute(4, "ChildContent", (RenderFragment)BuildUploadContent);
                container.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<BlazorContextMenu.ContextMenu>(8);
            builder.AddAttribute(9, "Id", "indexMenu");
            // The MenuRenderingContext argument is ignored, so this menu shows the same three
            // items every time it opens.
            builder.AddAttribute(10, "ChildContent", (RenderFragment<BlazorContextMenu.MenuRenderingContext>)(context => menu =>
            {
                BuildMenuItem(menu, 0, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, ViewFolder), "檢視");
                BuildMenuItem(menu, 1, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, DelOnClick), "刪除");
                BuildMenuItem(menu, 2, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, EditOnClick), "修改名稱");
            }));
            builder.CloseComponent();

            builder.OpenComponent<BlazorContextMenu.ContextMenu>(11);
            builder.AddAttribute(12, "Id", "TestMenu");
            builder.AddAttribute(13, "ChildContent", (RenderFragment<BlazorContextMenu.MenuRenderingContext>)(context => menu =>
            {
                // AddOnclick and UploadFile are also wired to the toolbar buttons, so the
                // right-click menu and the buttons reach the same handler names.
                BuildMenuItem(menu, 0, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, AddOnclick), "新增目錄");
                BuildMenuItem(menu, 1, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, UploadFile), "上傳檔案");
                BuildMenuItem(menu, 2, EventCallback.Factory.Create<BlazorContextMenu.ItemClickEventArgs>(this, Upper), "返回上一層");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDrawer>(14);
            builder.AddAttribute(15, "Anchor", MudBlazor.Anchor.Right);
            builder.AddAttribute(16, "Elevation", 1);
            builder.AddAttribute(17, "Variant", MudBlazor.DrawerVariant.Temporary);
            // Open is fed from open, and OpenChanged writes the drawer's state back. Closing the
            // temporary drawer by clicking outside therefore clears open too; without the
            // write-back, the next render would pass true again and reopen it.
            builder.AddAttribute(18, "Open", open);
            builder.AddAttribute(19, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => open = value));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)BuildPropertiesDrawer);
            builder.CloseComponent();

            // The move drawer spans the full width and is bound to openMove with the same
            // write-back as the properties drawer.
            builder.OpenComponent<MudDrawer>(21);
            builder.AddAttribute(22, "Anchor", MudBlazor.Anchor.End);
            builder.AddAttribute(23, "Elevation", 1);
            builder.AddAttribute(24, "Variant", MudBlazor.DrawerVariant.Temporary);
            builder.AddAttribute(25, "Width", "100%");
            builder.AddAttribute(26, "Open", openMove);
            builder.AddAttribute(27, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => openMove = value));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildMoveDrawer);
            builder.CloseComponent();

            builder.AddMarkupContent(29, PickerStyle);
        }

        /// <summary>
        /// The look of the picker's own classes: a bar of buttons, then a grid of folders and files.
        /// </summary>
        private const string PickerStyle = @"<style>
.upload-content button { border: 1px solid #ccc; border-radius: 4px; background: #fff; padding: 4px 10px; margin: 2px; cursor: pointer; }
.upload-content .ionicon, .move-folder .ionicon { width: 20px; height: 20px; vertical-align: middle; }
.upload-top { display: flex; justify-content: space-between; margin: 8px 0; }
.upload-list { display: grid; grid-template-columns: repeat(auto-fill, minmax(180px, 1fr)); gap: 12px; }
.upload-file, .upload-item { border: 1px solid #ddd; border-radius: 4px; padding: 8px; word-break: break-all; }
.upload-item img { max-height: 120px; cursor: pointer; }
.upload-info p { margin: 0; font-size: 12px; color: #888; }
.upload-content button.delete { color: #c00; }
</style>";

        /// <summary>
        /// Called inside a region, so its frames start at 0. hidden keeps the input off screen, and
        /// multiple lets one OnChange to FoldersUploadFiles carry several files. The reference is
        /// stored in test after the render. When FileType switches value, a new InputFile replaces
        /// the old one under a different region, and test is reassigned.
        /// </summary>
        private void BuildFileInput(RenderTreeBuilder builder, string accept)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(0);
            builder.AddAttribute(1, "id", "folderileInput");
            builder.AddAttribute(2, "accept", accept);
            builder.AddAttribute(3, "hidden", true);
            builder.AddAttribute(4, "OnChange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this, FoldersUploadFiles));
            builder.AddAttribute(5, "multiple", true);
            builder.AddComponentReferenceCapture(6, value => test = (Microsoft.AspNetCore.Components.Forms.InputFile)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the right-clickable body from top to bottom: an optional progress bar, a back
        /// button, the toolbar, then one card per entry in folders. Every part is recomputed from
        /// fields on each render, so showing or hiding a part means changing its field and
        /// re-rendering.
        /// </summary>
        private void BuildUploadContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "upload-content");

            // The bar is indeterminate, so it shows activity without a percentage; its caption
            // says images are uploading whatever FileType is.
            if (OpenProgress)
            {
                builder.OpenComponent<MudProgressLinear>(2);
                builder.AddAttribute(3, "Color", MudBlazor.Color.Info);
                builder.AddAttribute(4, "Size", MudBlazor.Size.Large);
                builder.AddAttribute(5, "Indeterminate", true);
                builder.AddAttribute(6, "Class", "my-7");
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(progress =>
                {
                    progress.OpenComponent<MudText>(0);
                    progress.AddAttribute(1, "Typo", MudBlazor.Typo.subtitle1);
                    progress.AddAttribute(2, "Color", MudBlazor.Color.Dark);
                    progress.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "<b>圖片上傳中</b>")));
                    progress.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // A non-null pfolder is what makes the back button appear; when it is null, no back
            // button is rendered.
            if (pfolder is not null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "upload-back");
                BuildButton(builder, 10, null, EventCallback.Factory.Create<MouseEventArgs>(this, GoUpper), BackIcon + "<span>回上一層</span>");
                builder.CloseElement();
            }

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "upload-top");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "upload-add");
            BuildButton(builder, 15, null, EventCallback.Factory.Create<MouseEventArgs>(this, AddOnclick), "新增目錄資料夾");
            BuildButton(builder, 16, null, EventCallback.Factory.Create<MouseEventArgs>(this, UploadFile), "上傳檔案");
            // The move button appears only while at least one key is in selectedFolders.
            // Checkboxes exist only on file cards, so the selection holds file entries even though
            // the caption reads as moving folders.
            if (selectedFolders.Count() > 0)
            {
                BuildButton(builder, 17, null, EventCallback.Factory.Create<MouseEventArgs>(this, MoveFolder), "移動資料夾");
            }
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "upload-search");
            // Typing does not search. onchange copies the text into SearchString only when the
            // field commits, on blur or Enter, and the search button then calls GetFolders.
            // SetUpdatesAttributeName tells the renderer that the browser changes value itself,
            // matching what @bind generates.
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "placeholder", "搜尋目錄與圖片");
            builder.AddAttribute(23, "value", BindConverter.FormatValue(SearchString));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchString = value, SearchString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            BuildButton(builder, 25, null, EventCallback.Factory.Create<MouseEventArgs>(this, GetFolders), SearchIcon);
            // SearchString is cleared before GetFolders runs, so that call sees empty search text
            // and the box is blanked on the next render.
            BuildButton(builder, 26, null, EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                SearchString = "";
                GetFolders();
            }), RefreshIcon);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "upload-list");
            // Entries are split by ListType: Folders gets a folder card and every other value a
            // file card. Regions 29 and 30 keep the two shapes apart. No key is set, so the diff
            // pairs cards by their position in folders.
            foreach (var item in folders)
            {
                if (item.ListType == ListTypeEnum.Folders)
                {
                    builder.OpenRegion(29);
                    BuildFolderItem(builder, item);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenRegion(30);
                    BuildFileItem(builder, item);
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Clicking the folder name and clicking the check button both call ViewFolder2 with the
        /// same item. The trash and edit buttons pass the item to Delete and OnEditClick.
        /// </summary>
        private void BuildFolderItem(RenderTreeBuilder builder, BrabeTia.Models.WebSites.Folders item)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "upload-file");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "upload-title");
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewFolder2(item)));
            builder.OpenElement(6, "span");
            builder.AddContent(7, item.FolderName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "upload-info");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "final-update");
            builder.AddMarkupContent(12, "<p>最後更新日期</p>");
            builder.OpenElement(13, "span");
            // LastUpdatedTime is read through Value with no HasValue check, so it must be set: a
            // null throws InvalidOperationException during render. A null CreatedTime, by
            // contrast, shows an empty string below. HH is the 24-hour clock and the slashes
            // become the culture's date separator, so half past two in the afternoon prints as
            // 14:30 after the date.
            builder.AddContent(14, item.LastUpdatedTime.Value.ToString("yyyy/MM/dd HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "build-update");
            builder.AddMarkupContent(17, "<p>建立日期</p>");
            builder.OpenElement(18, "span");
            builder.AddContent(19, item.CreatedTime.HasValue ? item.CreatedTime.Value.ToString("yyyy/MM/dd HH:mm") : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "upload-btn");
            // The buttons take regions 22 to 24 from this method's numbering, and inside each
            // region BuildButton restarts at 0.
            BuildButton(builder, 22, "delete", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)), TrashIcon);
            BuildButton(builder, 23, null, EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item)), EditIcon);
            BuildButton(builder, 24, "check", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewFolder2(item)), CheckIcon);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// A file card adds a selection checkbox and a preview image. Clicking the image or the
        /// check button calls Select, and the trash button calls the same Delete as a folder card.
        /// </summary>
        private void BuildFileItem(RenderTreeBuilder builder, BrabeTia.Models.WebSites.Folders item)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "upload-item");

            builder.OpenComponent<MudCheckBox<bool>>(2);
            // Value is recomputed from selectedFolders by FolderKey on every render rather than
            // held by the checkbox. A selection therefore survives list re-renders as long as the
            // key stays in the dictionary.
            builder.AddAttribute(3, "Value", selectedFolders.ContainsKey(item.FolderKey));
            // Checking passes data true and unchecking passes false, with true as a fixed third
            // argument. Value is read back from selectedFolders, so a tick only persists if
            // OnChanged changes that dictionary.
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, data => OnChanged(item, data, true)));
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "upload-info");
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item)));
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "style", "max-width: 100%;");
            // LoadPath is used as the image source exactly as given. alt is added with no value,
            // which renders an empty alt.
            builder.AddAttribute(11, "src", item.LoadPath);
            builder.AddAttribute(12, "alt");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "upload-title");
            builder.OpenElement(15, "span");
            builder.AddContent(16, item.FileName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "upload-btn");
            BuildButton(builder, 19, "delete", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)), TrashIcon);
            BuildButton(builder, 20, "check", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item)), CheckIcon);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wrapping each button in the caller's region number lets one element hold several buttons
        /// while this method reuses sequence numbers 0 to 3. A null cssClass leaves out the class
        /// attribute entirely. content is inserted as raw markup, which lets the SVG constants
        /// render as icons; plain text captions take the same path.
        /// </summary>
        private static void BuildButton(RenderTreeBuilder builder, int region, string cssClass, EventCallback<MouseEventArgs> onClick, string content)
        {
            builder.OpenRegion(region);
            builder.OpenElement(0, "button");
            if (cssClass != null)
                builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", onClick);
            builder.AddMarkupContent(3, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses the same region pattern as BuildButton for a context menu Item; text is rendered as
        /// markup inside the item.
        /// </summary>
        private static void BuildMenuItem(RenderTreeBuilder builder, int region, EventCallback<BlazorContextMenu.ItemClickEventArgs> onClick, string text)
        {
            builder.OpenRegion(region);
            builder.OpenComponent<BlazorContextMenu.Item>(0);
            builder.AddAttribute(1, "OnClick", onClick);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared by both drawers; the title is rendered as markup inside an h6 MudText.
        /// </summary>
        private static void BuildDrawerHeader(RenderTreeBuilder builder, int region, string title)
        {
            builder.OpenRegion(region);
            builder.OpenComponent<MudDrawerHeader>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                header.AddAttribute(1, "Typo", MudBlazor.Typo.h6);
                header.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// With nothing selected, the drawer body is empty. The two branches differ in whether the
        /// name is editable, in the time label, and in whether Save appears. Regions 0 and 1 make
        /// the diff rebuild the form when the selection switches between a folder and a file,
        /// rather than patching one into the other.
        /// </summary>
        private void BuildPropertiesDrawer(RenderTreeBuilder builder)
        {
            if (selected is null)
                return;

            if (selected.ListType == ListTypeEnum.Folders)
            {
                builder.OpenRegion(0);
                // For a folder, the name is editable and setName writes straight into
                // selected.FolderName. Each committed edit therefore changes the selected object
                // itself before Save, which calls OnSend, is pressed.
                BuildProperties(builder, "目錄屬性", "目錄名稱", false, selected.FolderName, value => selected.FolderName = value, "建立時間", true);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(1);
                // For a file, the name field is read-only and only Cancel is offered.
                BuildProperties(builder, "檔案屬性", "檔案名稱", true, selected.FileName, value => selected.FileName = value, "上傳時間", false);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Builds a header, then a card holding a MudForm with a name field, a time field and the
        /// action buttons. name is read once at build time, so the field shows the value as of this
        /// render. The form's validity and errors are two-way bound to success and errors, and the
        /// form instance is captured into form.
        /// </summary>
        private void BuildProperties(RenderTreeBuilder builder, string title, string nameLabel, bool nameReadOnly, string name, Action<string> setName, string timeLabel, bool canSave)
        {
            BuildDrawerHeader(builder, 0, title);

            builder.OpenComponent<MudDrawerContainer>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(0);
                    card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudForm>(0);
                        content.AddAttribute(1, "Style", "width:100%");
                        content.AddAttribute(2, "IsValid", success);
                        content.AddAttribute(3, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        content.AddAttribute(4, "Errors", errors);
                        content.AddAttribute(5, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        content.AddAttribute(6, "ChildContent", (RenderFragment)(fields =>
                        {
                            fields.OpenComponent<MudTextField<string>>(0);
                            fields.AddAttribute(1, "Label", nameLabel);
                            fields.AddAttribute(2, "Variant", MudBlazor.Variant.Outlined);
                            // ReadOnly is added only when true; otherwise MudTextField keeps its
                            // default.
                            if (nameReadOnly)
                                fields.AddAttribute(3, "ReadOnly", true);
                            fields.AddAttribute(4, "Value", name);
                            fields.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setName));
                            fields.CloseComponent();

                            fields.OpenComponent<MudTextField<string>>(6);
                            fields.AddAttribute(7, "Label", timeLabel);
                            // Both the folder and the file variant read CreatedTime here whatever
                            // timeLabel says; a missing value shows an empty field.
                            fields.AddAttribute(8, "Value", selected.CreatedTime.HasValue ? selected.CreatedTime.Value.ToString("yyyy/MM/dd HH:mm") : "");
                            fields.AddAttribute(9, "Variant", MudBlazor.Variant.Outlined);
                            fields.AddAttribute(10, "ReadOnly", true);
                            fields.CloseComponent();
                        }));
                        content.AddComponentReferenceCapture(7, value => form = (MudForm)value);
                        content.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudPaper>(2);
                    card.AddAttribute(3, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                    card.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
                    {
                        // Save is rendered only when canSave is true, which is the folder case.
                        // Cancel is always rendered and calls OnCancel.
                        if (canSave)
                        {
                            paper.OpenComponent<MudButton>(0);
                            paper.AddAttribute(1, "Variant", MudBlazor.Variant.Filled);
                            paper.AddAttribute(2, "Color", MudBlazor.Color.Primary);
                            paper.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                            paper.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "儲存")));
                            paper.CloseComponent();
                        }

                        paper.OpenComponent<MudButton>(5);
                        paper.AddAttribute(6, "Variant", MudBlazor.Variant.Filled);
                        paper.AddAttribute(7, "Color", MudBlazor.Color.Secondary);
                        paper.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                        paper.AddAttribute(9, "Class", "mx-2");
                        paper.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "取消")));
                        paper.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lets the user pick a destination from MediaFolders in a cascader, and the chosen int key
        /// lands in MoveFolderKey. The check button calls OnClickMove.
        /// </summary>
        private void BuildMoveDrawer(RenderTreeBuilder builder)
        {
            BuildDrawerHeader(builder, 0, "移動資料夾");

            builder.OpenComponent<MudDrawerContainer>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenElement(0, "div");
                container.AddAttribute(1, "class", "row container");

                container.OpenElement(2, "div");
                container.AddAttribute(3, "class", "col-12");
                container.OpenComponent<BootstrapBlazor.Components.Cascader<int>>(4);
                container.AddAttribute(5, "PlaceHolder", "選擇資料夾*");
                container.AddAttribute(6, "Items", MediaFolders);
                container.AddAttribute(7, "style", "width:300px;");
                container.AddAttribute(8, "Value", MoveFolderKey);
                container.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<int>(this, value => MoveFolderKey = value));
                // ValueExpression gives the cascader the field identity it uses for binding and
                // validation; Value and ValueChanged alone carry only the data.
                container.AddAttribute(10, "ValueExpression", (Expression<Func<int>>)(() => MoveFolderKey));
                container.CloseComponent();
                container.CloseElement();

                container.OpenElement(11, "div");
                container.AddAttribute(12, "class", "col-12 upload-btn move-folder");
                BuildButton(container, 13, null, EventCallback.Factory.Create<MouseEventArgs>(this, OnClickMove), CheckIcon);
                // Closing here only hides the drawer. It starts no move and leaves both
                // MoveFolderKey and selectedFolders as they were.
                BuildButton(container, 14, null, EventCallback.Factory.Create<MouseEventArgs>(this, () => openMove = false), CloseIcon);
                container.CloseElement();

                container.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
