/*
 * Renders the three-step checkout progress bar: check order, payment and order complete. The CSS
 * classes on each step come from the ActiveStep string. A step gets "finished" when a later step
 * is current, and "active" when it or a later step is current, so the bar fills from left to
 * right. The step labels are fixed markup.
 */
using System.Linq.Expressions;
using BrabeTia.Models.ViewModel;
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Z.EntityFramework.Plus;
using BrabeTia.Models.WebSites;
using BrabeTia.Models.Core;
using Hangfire;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Public.PublicApp.Cart;

public class CartNav : ComponentBase
{
    /// <summary>
    /// The recognised values are "check", "pay" and "finish". Any other value, including the
    /// default empty string, leaves all three steps with neither class.
    /// </summary>
    [Parameter]
    public string ActiveStep { get; set; } = "";
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "class", "step-process");
    __builder.OpenElement(2, "div");
    // For ActiveStep "pay" this gives "step  finished active". For "check" it gives "step
    // active", because that step is current but not yet passed.
    __builder.AddAttribute(3, "class", "step  " + (
                                                  ActiveStep == "pay" || ActiveStep == "finish" ? "finished" : "") + " " + (
                                                  ActiveStep == "check" || ActiveStep == "pay" || ActiveStep == "finish" ? "active" : ""));
    __builder.AddMarkupContent(4, "<div class=\"stepIcon\"><i class=\"icon-search\"></i></div>\n        ");
    __builder.AddMarkupContent(5, "<span>清單確認</span>\n        ");
    __builder.AddMarkupContent(6, "<span>Check Order</span>");
    __builder.CloseElement();
    __builder.AddMarkupContent(7, "\n    ");
    __builder.OpenElement(8, "div");
    // For "finish" this gives "step  finished active". For "check" both conditions are false, so
    // the class is "step   " with no state.
    __builder.AddAttribute(9, "class", "step  " + (ActiveStep == "finish" ? "finished" : "") + " " + (
                                                   ActiveStep == "pay" || ActiveStep == "finish" ? "active" : ""));
    __builder.AddMarkupContent(10, "<div class=\"stepIcon\"><i class=\"icon-heart-o\"></i></div>\n        ");
    __builder.AddMarkupContent(11, "<span>結帳方式</span>\n        ");
    __builder.AddMarkupContent(12, "<span>Payment</span>");
    __builder.CloseElement();
    __builder.AddMarkupContent(13, "\n    ");
    __builder.OpenElement(14, "div");
    // The last step never receives "finished" and is only marked "active" once ActiveStep is
    // "finish".
    __builder.AddAttribute(15, "class", "step " + (ActiveStep == "finish" ? "active" : ""));
    __builder.AddMarkupContent(16, "<div class=\"stepIcon\"><i class=\"icon-check\"></i></div>\n        ");
    __builder.AddMarkupContent(17, "<span>完成訂單</span>\n        ");
    __builder.AddMarkupContent(18, "<span>Order Complete!</span>");
    __builder.CloseElement();
    __builder.CloseElement();
}
}
