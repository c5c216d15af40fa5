using BlazorContextMenu;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using BrabeTia.Shares.Shared;
using System.IO.Compression;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Public.Apps.Webmanagernet;

[Layout(typeof(MainLayout))]
[Authorize(Roles = "Admin")]
[Route("/folders")]
public partial class Folders : FoldersBase
{
}
