/*
 * Renders a delivery-tracking modal dialog as one fixed block of HTML. Rendering goes through a
 * hand-written BuildRenderTree instead of Razor markup, and the listed timeline steps, times and
 * status texts are literals in that markup. Showing and closing the dialog depend on Bootstrap's
 * modal script and the element's id and data attributes, not on component state.
 */
using Blazored.LocalStorage;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrabeTia.Public.PublicApp.Members.Datas;

/// <summary>
/// Derives directly from ComponentBase, so it has only the default lifecycle.
/// </summary>
public class ShipTraceHistory : ComponentBase
{
    /// <summary>
    /// Filled in by the parent component through Blazor parameter binding.
    /// </summary>
    [Parameter]
    public Models.Orders.OrderMaster data { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as a single markup frame, so Blazor does not diff
        // inside it. Changes to the dialog's structure or entries must be made in this literal.
        builder.AddMarkupContent(0, "<div class=\"modal fade\" id=\"signin-modal01\" tabindex=\"-1\" role=\"dialog\" aria-modal=\"false\"><div class=\"modal-dialog modal-dialog-centered\" role=\"document\"><div class=\"modal-content\"><div class=\"modal-body\"><div class=\"delivery\"><button type=\"button\" class=\"close\" data-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\"><i class=\"icon-close\"></i></span></button>\n                    <h4>物流追蹤</h4>\n                    <ul><li class=\"current\"><div class=\"del-date\">2021/07/05 <div class=\"time\">10:02</div></div>\n                            <span></span>\n                            <div class=\"del-status\">已送達已送達已送達已送達已送達已送達已送達(SEVEN:F11204984128)</div></li>\n                        <li><div class=\"del-date\">2021/07/04 <div class=\"time\">16:13</div></div>\n                            <span></span>\n                            <div class=\"del-status\">已送達物流中心</div></li>\n                        <li><div class=\"del-date\">2021/07/04 <div class=\"time\">11:18</div></div>\n                            <span></span>\n                            <div class=\"del-status\">包裹前往物流中心</div></li>\n                        <li><div class=\"del-date\">2021/07/03 <div class=\"time\">09:01</div></div>\n                            <span></span>\n                            <div class=\"del-status\">已寄件</div></li>\n                        <li><div class=\"del-date\">2021/07/01 <div class=\"time\">17:25</div></div>\n                            <span></span>\n                            <div class=\"del-status\">訂單處理中</div></li></ul></div></div></div></div></div>");
    }
}
