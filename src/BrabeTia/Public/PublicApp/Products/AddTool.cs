/*
 * Declares an empty Blazor component class with no members, so it renders nothing and keeps no
 * state of its own.
 */
namespace BrabeTia.Public.PublicApp.Products
{
    using BrabeTia.Common;
    using BrabeTia.Context;
    using BrabeTia.Models.Core;
    using BrabeTia.Models.WebSites;
    using Blazored.LocalStorage;
    using BootstrapBlazor.Components;
    using Microsoft.AspNetCore.Components;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.JSInterop;
    using Serilog;
    public class AddTool : ComponentBase
    {
    }
}
