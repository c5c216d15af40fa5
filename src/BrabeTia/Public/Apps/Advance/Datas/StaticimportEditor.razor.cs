/*
 * Lets an admin edit, in the browser, the text of the file at a StaticImports record's RealyPath.
 * OnInitialized loads the record matching the Id route value, reads the whole file and cuts it
 * into chunks of at most MaxCount characters, which it keeps in JsContentS. BuildRenderTree draws
 * one multi-line text field per chunk, and each field's change callback writes its text back into
 * the same list slot through onValueChange. OnSend joins the chunks in list order, overwrites the
 * file and reports the outcome in a message box.
 */
using MudBlazor;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.IO;

namespace BrabeTia.Public.Apps.Advance.Datas
{
    /// <summary>
    /// The route only matches when the segment parses as a GUID, and only users in the Admin role
    /// can open the page.
    /// </summary>
    [Authorize(Roles = "Admin"), Route("/staticimport/edit/{Id:guid}"), Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
    public class StaticimportEditor : BaseComponent
    {
        
        /// <summary>
        /// This is set from the route segment before OnInitialized runs, so it is already filled in
        /// when the record is looked up.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        /// <summary>
        /// This is replaced in OnInitialized and passed to PageHeader on each render.
        /// </summary>
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();
                
        protected StaticImports data { get; set; } = new StaticImports();
        string[] errors = new string[0];
        private string JsContent { get; set; } = "";
        /// <summary>
        /// The list order is the file order, because OnSend rebuilds the file by joining the
        /// entries from first to last.
        /// </summary>
        protected List<string> JsContentS { get; set; } = new List<string>();
        /// <summary>
        /// This is the chunk size used when splitting the file, and it is also the number shown by
        /// each field's counter.
        /// </summary>
        protected int MaxCount = 15000;
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::BrabeTia.Shares.Shared.PageHeader>(0);
            __builder.AddAttribute(1, "items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::MudBlazor.BreadcrumbItem>>(items));
            __builder.CloseComponent();
            __builder.AddMarkupContent(2, "\n");
            __builder.OpenComponent<global::MudBlazor.MudContainer>(3);
            __builder.AddAttribute(4, "MaxWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.MaxWidth>(global::MudBlazor.MaxWidth.False));
            __builder.AddAttribute(5, "Class", "mt-4");
            __builder.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudCard>(7);
                __builder2.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudCardContent>(9);
                    __builder3.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {

                        // Select pairs each chunk with its position, so every field knows which
                        // slot of JsContentS it edits.
                        foreach (var item in JsContentS.Select((value, index) => new { value, index }))
                        {


                            __builder4.OpenComponent<global::MudBlazor.MudTextField<string>>(11);
                            // The counter only displays the length against MaxCount and does not
                            // cap input. An edited chunk can therefore grow past MaxCount, and
                            // OnSend joins the chunks without checking their lengths.
                            __builder4.AddAttribute(12, "Counter", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>(MaxCount));
                            // With Immediate on, ValueChanged fires while typing rather than when
                            // the field loses focus. A save click right after typing therefore
                            // sees the latest text.
                            __builder4.AddAttribute(13, "Immediate", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                            __builder4.AddAttribute(14, "Label", "JS內容");
                            __builder4.AddAttribute(15, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((item.value)));
                            __builder4.AddAttribute(16, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                            __builder4.AddAttribute(17, "Lines", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
                            // Each loop pass makes a fresh item, so each callback captures its own
                            // index.
                            __builder4.AddAttribute<string>(18, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, e => onValueChange(e, item.index))));
                            __builder4.CloseComponent();
                        }
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(19, "\n\n    ");
                __builder2.OpenComponent<global::MudBlazor.MudPaper>(20);
                __builder2.AddAttribute(21, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                __builder2.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(23);
                    __builder3.AddAttribute(24, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                    __builder3.AddAttribute(25, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
                    // The save button is wired to OnSend.
                    __builder3.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(26, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSend)));
                    __builder3.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(28, "儲存");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(29, "\n        ");
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(30);
                    __builder3.AddAttribute(31, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                    __builder3.AddAttribute(32, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Secondary));
                    __builder3.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(33, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => {
                        // Goes back to the data page of the same record. This works even for a new
                        // record, because that record was given the route Id.
                        _navigation.NavigateTo($"/staticimport/data/{data.StaticImportsId}", false, false);}
                    )));
                    __builder3.AddAttribute(34, "Class", "mx-2");
                    __builder3.AddAttribute(35, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(36, "返回");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            
           
        }
        protected override void OnInitialized()
        {
            // The context lives only for this method and is disposed when the method returns.
            using var _context = _dbContextFactory.CreateDbContext();


            
            items = _commonService.GetBreadcrumbItem(59);
            // FirstOrDefault yields null when no row has this Id, and the branch below handles
            // that case.
            data = _context.StaticImports.Where(e => e.StaticImportsId == Id).FirstOrDefault();            
            if (data == null)
            {
                // The replacement record keeps the route Id, so the back button still builds a
                // link to this record.
                data = new StaticImports { StaticImportsId = Id };
             
            }
            //read javascript and set in textbox
            JsContent = System.IO.File.ReadAllText(data.RealyPath);
            //split javascript
            //write in JsContentS
            bool endwith = false;
            // For example, a 32,000-character file gives 32000 / 15000 = 2 full chunks. The
            // remainder of 2,000 raises count to 3 and sets endwith. A 30,000-character file gives
            // exactly 2 chunks, and an empty file gives 0 chunks, so no text field is rendered.
            int count = JsContent.Length / MaxCount;
            //remain for any words
            if (JsContent.Length % MaxCount > 0)
            {
                count++;
                endwith = true;
            }
            for (int _i = 0; _i < count; _i++)
            {
                // The last pass takes only the remainder, because a full MaxCount length would run
                // past the end of the string. In the 32,000 example this is Substring(30000,
                // 2000).
                if (_i == count - 1 && endwith)
                {
                    JsContentS.Add(JsContent.Substring(_i * MaxCount, JsContent.Length % MaxCount));
                    break;
                }
                // Every other chunk starts at _i * MaxCount and is exactly MaxCount long.
                JsContentS.Add(JsContent.Substring(_i * MaxCount, MaxCount));
            }
            base.OnInitialized();
        }
        private async Task OnSend()
        {
            try
            {
                // Joining in list order undoes the split, so unedited chunks come back as the
                // original file text.
                string content = "";
                foreach (var item in JsContentS)
                {
                    content += item;
                    // Each chunk's length is written to the console.
                    Console.WriteLine(item.Length);
                }
                // This replaces the whole file with the joined text. With no chunks, it writes an
                // empty string.
                File.WriteAllText(data.RealyPath, content);                
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // Any exception from joining or writing is logged with an empty message and
                // reported in a failure message box, so the page stays open.
                Serilog.Log.Error(ex,"");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }
        protected void onValueChange(string args, int index)
        {
            // The index comes from the render loop, so it matches the chunk's position at the time
            // the fields were drawn.
            JsContentS[index] = args;
        }
    }
}
