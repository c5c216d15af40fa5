using BrabeTia.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Linq.Expressions;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Serilog;

namespace BrabeTia.Public.Apps.Advance
{
	[Authorize(Roles = "Admin")]
    [Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
    [Route("/bannerTemplate")]
    public partial class BannerTemplate : BaseComponent
    {
    }
}
