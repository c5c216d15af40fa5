/*
 * Sets up an order-entry component for a member. On initialization it makes sure an Id exists,
 * loads breadcrumb items, then runs the master and order-question reloads before the base
 * initialization. A JavaScript module is imported lazily on first use.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Service.Orders;
using BrabeTia.Shares.Enums;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MoreLinq;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace BrabeTia.Public.Apps.Orders
{
	public partial class AddOrderMasterForMemberBase : BaseComponent, System.IAsyncDisposable
	{
		protected MudForm form;
		protected bool success;
		protected MudTable<OrderDetail> table;

		[Inject]
		public OrderNoService _orderNoService { get; set; }

		private Task<IJSObjectReference> _module;
		[Parameter]
		public int CurrentPage { get; set; }
		[Parameter]
		public int SoryType { get; set; }

		/// <summary>
		/// The import task is cached in _module, so the script is requested once and every later
		/// caller awaits that same task.
		/// </summary>
		private Task<IJSObjectReference> Module => _module ??= _jSRuntime.InvokeAsync<IJSObjectReference>("import", "/uploads/js/adminfunctions.js").AsTask();
		protected override async Task OnInitializedAsync()
		{
			// A new Guid is assigned only when no Id was supplied, so Id is set before the reloads
			// below run.
			if (!Id.HasValue)
				Id = Guid.NewGuid();
			items = _commonService.GetBreadcrumbItem(90);

			// ReLoadMaster is called synchronously and returns before ReloadOrderQuestion starts;
			// the base initialization runs last.
			ReLoadMaster();
			await ReloadOrderQuestion();
			await base.OnInitializedAsync();
		}
	}
}
