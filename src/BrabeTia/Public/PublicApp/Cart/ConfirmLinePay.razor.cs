/*
 * Confirms a LINE Pay payment for the order in the route and redirects to the finish or error
 * page. The component renders nothing, and all of its work runs in OnParametersSetAsync. On a
 * successful confirmation, it marks the order paid in the database and queues a Hangfire job to
 * send the payment information. A failed confirmation or a missing order leads to the error page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Public.Shared;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Z.EntityFramework.Plus;


namespace BrabeTia.Public.PublicApp.Cart;


[Route("/public/confirmlinepay/{OrderMasterId:guid}")]
[Layout(typeof(PublicLayout))]
[Authorize(Roles = "Member")]
public class ConfirmLinePay : PublicBase
{
    /// <summary>
    /// The render tree is empty because the component only navigates away once confirmation
    /// completes.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }

    [Parameter]
    public Guid OrderMasterId { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        var linePayConfirmRtn = await _linePayService.ConfirmPay(OrderMasterId);



        // Only the return code "0000" counts as success. Any other code skips the database work
        // entirely.
        if (linePayConfirmRtn.returnCode == "0000")
        {

            var user = await _userService.getCurrentUserAsync();

            using var context = await _dbContextFactory.CreateDbContextAsync();


            // The order is read first to check that it exists and to capture its OrderMasterKey
            // for the background job.
            var order = context.OrderMaster.Where(e => e.OrderMasterId == OrderMasterId).FirstOrDefault();

            if (order == null)
            {
                _navigation.NavigateTo("/public/cart/error", false);

            }
            else
            {
                // A single timestamp is taken so that PayTime and LastUpdateTime are identical.
                var now = DateTime.Now;

                // The Z.EntityFramework.Plus Update extension issues a set-based UPDATE directly
                // in the database, without change tracking, so no SaveChanges call is needed.
                // StatusCode is set to 1 together with the payment flags.
                context.OrderMaster
                    .Where(e => e.OrderMasterId == OrderMasterId)
                    .Update(e => new OrderMaster
                    {
                        IsPay = true,
                        PayTime = now,
                        LastUpdateTime = now,
                        LastUpdateBy = user.UserInfoId,
                        StatusCode = 1,
                    });

                // Hangfire serializes this call with the key captured now. A background worker
                // later resolves IOrderInfoService and runs SendOrderPayInfo outside the request.
                BackgroundJob.Enqueue<IOrderInfoService>(e => e.SendOrderPayInfo(order.OrderMasterKey));
                // forceLoad true makes the browser fully reload the finish page instead of
                // navigating within the app.
                _navigation.NavigateTo("/public/cart/finish", forceLoad: true);
            }
        }

        else
        {

            _navigation.NavigateTo("/public/cart/error", false);
        }




    }

}
