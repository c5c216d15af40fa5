/*
 * Saves a member's reply to an order and then notifies in the background. Each of the two reply
 * slots reads its TinyMCE editor through JS interop and writes the text and reply time straight to
 * the database row chosen by the component's Id. It then confirms with a dialog, reloads the
 * master and queues a Hangfire mail job keyed by OrderMasterKey.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Shares;
using BootstrapBlazor.Components;
using Hangfire;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MoreLinq;
using Newtonsoft.Json;
using Serilog;
using System.Security.Policy;
using Z.EntityFramework.Plus;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Storage;

namespace BrabeTia.Public.Apps.Orders
{
	public partial class AddOrderMasterForMemberBase : BaseComponent, IAsyncDisposable
	{
		public async Task SendApply_Replay(OrderMaster data)
		{
			try
			{
				using BrabeTiaContext _db = _dbContextFactory.CreateDbContext();
				var user = _userService.getCurrentUser();
				// The editor text goes into this.data so the update and the queued job use the
				// same content.
				var rtf = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ReplyContent1");
				this.data.ReplyContent1 = rtf;

				// Z.EntityFramework.Plus runs this as one UPDATE statement, setting only these
				// four columns without loading the entity.
				_db.OrderMaster
					.Where(e => e.OrderMasterId == Id)
					.Update(e => new OrderMaster()
					{
						ReplyContent1 = this.data.ReplyContent1,
						ReplyTime1 = DateTime.Now,
						LastUpdateTime = DateTime.Now,
						LastUpdateBy = user.UserInfoId
					});
				await _db.SaveChangesAsync();

				await _dialogService.ShowMessageBox(
				"",
				"已回覆", yesText: "OK");

				ReLoadMaster();

				// Queued last, after the row is written, so the job finds the saved reply.
				BackgroundJob.Enqueue<IOrderInfoService>(e => e.SendBackApplyReply1(this.data.OrderMasterKey));
			}
			catch (Exception exc)
			{
				// Errors are logged and swallowed, with no dialog; a failure before this point
				// means no job is queued.
				Log.Error(exc, "");
			}
		}
		/// <summary>
		/// Same flow for the second slot: ReplyContent2, ReplyTime2 and SendBackApplyReply2.
		/// </summary>
		public async Task SendApply_Replay2(OrderMaster data)
		{
			try
			{
				using BrabeTiaContext _db = _dbContextFactory.CreateDbContext();
				var user = _userService.getCurrentUser();

				var rtf = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ReplyContent2");
				this.data.ReplyContent2 = rtf;

				_db.OrderMaster
					.Where(e => e.OrderMasterId == Id)
					.Update(e => new OrderMaster()
					{
						ReplyContent2 = this.data.ReplyContent2,
						ReplyTime2 = DateTime.Now,
						LastUpdateTime = DateTime.Now,
						LastUpdateBy = user.UserInfoId
					});
				await _db.SaveChangesAsync();

				await _dialogService.ShowMessageBox(
				"",
				"已回覆", yesText: "OK");

				ReLoadMaster();

				BackgroundJob.Enqueue<IOrderInfoService>(e => e.SendBackApplyReply2(this.data.OrderMasterKey));
			}
			catch (Exception exc)
			{
				Log.Error(exc, "");
			}
		}

	}
}
