/*
 * Backs a Blazor page that edits one e-paper send job, found by the Id parameter, along with its
 * recipient list. OnInitialized loads the job into data. OnSend creates the job's row if needed
 * and writes the edited fields. Each add method appends SendJobTos rows from one source and skips
 * addresses already on the job. Most actions first call checkIsExist, so they run only after the
 * job has been saved once, and several read data.SendJobKey, which OnSend and some add methods
 * reload from the database. Sch checks the saved job, queues a Hangfire job for its target time
 * and marks the job and its recipients as scheduled.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.Customers;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.EPaper;
using Hangfire;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.EPaper.Datas;

public class SendJobDataBase : BaseComponent
{
    /// <summary>
    /// Every query in the component finds the job by this value against SendJobId, so the same Id
    /// links the first load, the save and all later actions.
    /// </summary>
    [Parameter]
    public Guid Id { get; set; } = Guid.Empty;

    protected MudTable<SendJobTos> table;

    protected List<BreadcrumbItem> items = new();

    protected SendJob data { get; set; } = new();

    protected MudForm form;

    protected bool success;

    protected string InputEmail = "";

    protected string InputName = "";

    /// <summary>
    /// The date and time pickers are held apart. OnSend joins them into TargetDate, and
    /// OnInitialized splits a stored TargetDate back into them.
    /// </summary>
    protected DateTime? dateDate { get; set; } = DateTime.Now;

    protected TimeSpan? dateTime { get; set; } = DateTime.Now.TimeOfDay;

    /// <summary>
    /// Month numbers that AddBirthdayList compares with the month of each member's Birth.
    /// </summary>
    protected IEnumerable<int> SelectedMonth { get; set; } = new HashSet<int>();

    protected string[] errors = Array.Empty<string>();

    protected override void OnInitialized()
    {
        items = _commonService.GetBreadcrumbItem(73);

        using var _context = _dbContextFactory.CreateDbContext();
        data = _context.SendJob.Where(a => a.SendJobId == Id).FirstOrDefault();
        // When no row exists yet, an unsaved job is built in memory so the form can bind. It gets
        // a database row only when OnSend runs, and the pickers keep their current-time defaults.
        if (data == null)
        {
            data = new()
            {
                SendJobId = Id,
                TargetDate = DateTime.Now
            };
        }

        else if (data.TargetDate != null)
        {
            dateDate = data.TargetDate.Value.Date;
            dateTime = data.TargetDate.Value.TimeOfDay;
        }



        base.OnInitialized();
    }

    /// <summary>
    /// Opens its own context and returns true only when a SendJob row with this Id is stored.
    /// Otherwise it shows a message box and returns false, which the add and schedule actions use
    /// to stop early.
    /// </summary>
    protected async Task<bool> checkIsExist()
    {
        var context = new BrabeTiaContext(_dbOptions);

        try
        {
            if (!context.SendJob.Where(e => e.SendJobId == Id).Any())
            {
                await _dialogService.ShowMessageBox("", "請先做儲存再做後續動作", "OK");
                return false;
            }
            return true;
        }
        finally { context?.Dispose(); }
    }

    protected async Task AddList1()
    {
        if (!await checkIsExist())
            return;
        await form.Validate();

        // The email is added only when success is true after the form's rules have run.
        if (!success)
            return;

        using var context = new BrabeTiaContext(_dbOptions);
        try
        {

            var user = _userService.getCurrentUser();

            var check = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

            // An address already listed on this job, compared exactly, is refused with a message
            // rather than stored twice.
            if (context.SendJobTos.Where(e => e.ToEmail == InputEmail && e.SendJobKey == check.SendJobKey).Any())
            {
                await _dialogService.ShowMessageBox("", "已有此E-mail", "OK");
                return;
            }

            context.SendJobTos.Add(new()
            {
                SendJobKey = check.SendJobKey,
                ToEmail = InputEmail,
                CustomerName = InputName,
                SendJobTosId = Guid.NewGuid(),
            });


            await context.SaveChangesAsync();

            // data is reloaded so that it carries the stored SendJobKey for later calls.
            data = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

            await _dialogService.ShowMessageBox("", "完成", "OK");
            await table.ReloadServerData();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { }
    }

    protected async Task AddList2()
    {
        if (!await checkIsExist())
            return;

        using var context = new BrabeTiaContext(_dbOptions);
        try
        {
            var user = _userService.getCurrentUser();

            var check = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

            // Contacts come from customers in SelectedZoneKey joined to their client rows, taking
            // only the clients flagged IsMain.
            var source = context.Customer.Join(context.CustomerClient,
                a => a.CustomerId,
                b => b.CustomerId,
                (a, b) => new
                {
                    a,
                    b
                }).Where(a => a.a.ZoneKey == SelectedZoneKey && a.b.IsMain == true)
                .Select(e => new
                {
                    e.b.ClientName,
                    e.b.EMail,
                }).ToList();


            // nowData starts as the job's stored addresses and grows as rows are queued, so an
            // address seen twice in source is added once. For example, if two main clients share
            // one email, the second is skipped.
            var nowData = context.SendJobTos.Where(e => e.SendJobKey == data.SendJobKey).Select(e => e.ToEmail).ToList();

            foreach (var item in source)
            {
                if (nowData.Contains(item.EMail))
                    continue;
                nowData.Add(item.EMail);
                context.SendJobTos.Add(new()
                {
                    SendJobKey = data.SendJobKey,
                    ToEmail = item.EMail,
                    CustomerName = item.ClientName,
                    SendJobTosId = Guid.NewGuid()
                });
            }

            await context.SaveChangesAsync();

            data = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

            await _dialogService.ShowMessageBox("", "完成", "OK");
            await table.ReloadServerData();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { }
    }

    protected async Task Sch()
    {
        if (!await checkIsExist())
            return;

        using var context = new BrabeTiaContext(_dbOptions);
        try
        {
            var user = _userService.getCurrentUser();

            var check = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();
            // The stored job must have a template, a saved send time and at least one recipient
            // before anything is queued.
            if (check.EpaperTemplateKey == 0)
            {
                await _dialogService.ShowMessageBox("", "請選擇樣板", "OK");
                return;
            }
            if (check.TargetDate == null)
            {
                await _dialogService.ShowMessageBox("", "請儲存寄送日期", "OK");
                return;
            }
            if (context.SendJobTos.Where(e => e.SendJobKey == data.SendJobKey).Count() <= 0)
            {
                await _dialogService.ShowMessageBox("", "請選擇寄送對象", "OK");
                return;
            }

            // Hangfire runs EPaperService.ProcessEpaper with the job key at TargetDate. The cast
            // turns the DateTime into a DateTimeOffset, using the local time zone unless the value
            // is marked UTC.
            BackgroundJob.Schedule<EPaperService>(e => e.ProcessEpaper(data.SendJobKey), (DateTimeOffset)data.TargetDate);

            // These Z.EntityFramework.Plus batch updates run as SQL at once, without loading rows,
            // and mark the job and all of its recipients as scheduled.
            context.SendJob.Where(e => e.SendJobId == Id).Update(e => new SendJob() { IsSch = true });
            context.SendJobTos.Where(e => e.SendJobKey == check.SendJobKey).Update(e => new SendJobTos() { IsSch = true });

            await context.SaveChangesAsync();

            await _dialogService.ShowMessageBox("", "已排程", "OK");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "排程失敗", "OK");
        }
        finally { }
    }

    protected async Task OnSend()
    {
        using var context = new BrabeTiaContext(_dbOptions);
        try
        {
            var user = _userService.getCurrentUser();
            var check = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();
            if (check == null)
            {
                check = new()
                {
                    SendJobId = Id,
                };
                // A job that has never been saved gets its row here, and SaveChanges runs at once
                // so that the batch Update below finds it.
                context.SendJob.Add(check);
                context.SaveChanges();
            }

            // A date at midnight plus a time of 14:30 gives that day at 14:30. If dateTime is
            // null, the lifted sum is null.
            data.TargetDate = dateDate.Value.Date + dateTime;

            // Only these five columns are written, the template's name for the list. Scheduling
            // flags and keys on the stored row are left as they are.
            context.SendJob.Where(e => e.SendJobId == Id).Update(e => new SendJob()
            {
                EpaperTemplateKey = data.EpaperTemplateKey,
                EPaperTemplateName = context.EpaperTemplate.Where(t => t.EpaperTemplateKey == data.EpaperTemplateKey).Select(t => t.TemplateName).FirstOrDefault(),
                TargetDate = data.TargetDate,
                GiftVoucherAmount = data.GiftVoucherAmount,
                SendJobName = data.SendJobName,
            });
            context.SaveChanges();

            // Reloading without tracking gives data the stored key and the template name that was
            // looked up.
            data = context.SendJob.Where(e => e.SendJobId == Id).AsNoTracking().FirstOrDefault();

            await _dialogService.ShowMessageBox("", "完成", "OK");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { }
    }

    protected void Delete(SendJobTos data)
    {
        using var context = new BrabeTiaContext(_dbOptions);
        // Deletes by key directly in the database, then refreshes the recipient table.
        context.SendJobTos.Where(e => e.SendJobTosKey == data.SendJobTosKey).Delete();
        context.SaveChanges();
        table.ReloadServerData();
    }

    /// <summary>
    /// Lists the recipients of the job held in data, projecting each row into a new SendJobTos, and
    /// passes the query with the table state to ToMudTableDataAsync. The context is disposed in
    /// finally, so the query has to complete inside that awaited call.
    /// </summary>
    protected async Task<TableData<SendJobTos>> ServerReload(TableState state)
    {
        var context = _dbContextFactory.CreateDbContext();
        try
        {
            IQueryable<SendJobTos> data = context.SendJobTos.Where(a => a.SendJobKey == this.data.SendJobKey).Select(a => new SendJobTos()
            {
                SendJobKey = a.SendJobKey,
                ArrangTime = a.ArrangTime,
                CustomerId = a.CustomerId,
                ExecTime = a.ExecTime,
                IsExec = a.IsExec,
                IsSch = a.IsSch,
                SendJobTosId = a.SendJobTosId,
                SendJobTosKey = a.SendJobTosKey,
                ToEmail = a.ToEmail,
                CustomerName = a.CustomerName
            }).AsQueryable();


            await Task.Run(() =>
            {
                return;
            });

            return await data.ToMudTableDataAsync(state);
        }
        finally
        {
            context?.Dispose();
        }
    }

    protected async Task AddListByOrder()
    {

        if (!await checkIsExist())
            return;

        using var context = await _dbContextFactory.CreateDbContextAsync();
        try
        {
            // Every OrderEpaper row is read. Rows whose OrderMail is not yet on the job become
            // recipients, with the address also used as the name.
            var source = await context.OrderEpaper.ToListAsync();
            var nowData = await context.SendJobTos.Where(e => e.SendJobKey == data.SendJobKey).Select(e => e.ToEmail).ToListAsync();

            var newDatas = source.Where(e => !nowData.Contains(e.OrderMail)).ToList();

            List<SendJobTos> add = new();

            foreach (var item in newDatas)
            {
                add.Add(new()
                {
                    SendJobKey = data.SendJobKey,
                    SendJobTosId = Guid.NewGuid(),
                    ToEmail = item.OrderMail,
                    CustomerName = item.OrderMail,
                    IsSch = false
                });
            }

            await context.SendJobTos.AddRangeAsync(add);

            await context.SaveChangesAsync();
            await table.ReloadServerData();

            await _dialogService.ShowMessageBox("", "完成", "OK");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { context?.Dispose(); }
    }

    protected async Task AddBirthdayList()
    {
        if (!await checkIsExist())
            return;

        if (SelectedMonth.Count() <= 0)
        {
            await _dialogService.ShowMessageBox("", "未選擇月份", "OK");
            return;
        }

        var context = await _dbContextFactory.CreateDbContextAsync();

        try
        {
            var check = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

            // Members are NumberInfo rows that have a matching user account, a birth year after
            // 1911, a birth month in SelectedMonth and NewsLetter not false, so null counts as
            // included. For example, SelectedMonth {1, 12} picks members born in January or
            // December.
            var members = context.NumberInfo.Join(context.Users,
                a => (Guid?)a.NumberInfoId,
                b => b.MemberId,
                (a, b) => new { a, b })
                .Where(e => e.a.Birth.Year > 1911 && SelectedMonth.Contains(e.a.Birth.Month) && e.a.NewsLetter != false)
                .Select(e => e.a).ToList();

            var existingMembers = context.SendJobTos.Where(e => e.SendJobKey == data.SendJobKey).ToList();


            foreach (var item in members)
            {
                // Skips a member whose email already appears among this job's recipients as loaded
                // before the loop.
                if (!existingMembers.Any(e => e.ToEmail == item.Email))
                {
                    context.SendJobTos.Add(new()
                    {
                        SendJobKey = data.SendJobKey,
                        ToEmail = item.Email,
                        CustomerName = item.Name,
                        SendJobTosId = Guid.NewGuid(),
                        CustomerId = item.NumberInfoId
                    });
                }
            }

            await context.SaveChangesAsync();

            await _dialogService.ShowMessageBox("", "成功", "OK");

            await table.ReloadServerData();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { context?.Dispose(); }
    }

    protected Guid SelectedMemberGroup = Guid.Empty;

    protected int SelectedGender = -1;


    /// <summary>
    /// Rows ticked in the member picker. AddListByMember turns them into recipients, and
    /// StartSearch empties the set.
    /// </summary>
    protected HashSet<NumberInfo> selectedMember = new();

    /// <summary>
    /// Feeds the member picker. It filters NumberInfo by SelectedGender and, through an existence
    /// check on MemberGroupDetail that matches MemberKey to NumberInfoKey, by SelectedMemberGroup,
    /// then projects the listed columns and pages them through ToMudTableDataAsync.
    /// </summary>
    protected async Task<TableData<NumberInfo>> MemberServerReload(TableState state)
    {
        var context = _dbContextFactory.CreateDbContext();
        try
        {
            // Guid.Empty and -1 stand for every group and every gender.
            IQueryable<NumberInfo> Datas = context.NumberInfo.Where(a => (SelectedGender == -1 || a.Gender == SelectedGender)
                && (SelectedMemberGroup == Guid.Empty || context.MemberGroupDetail.Any(d => d.MemberKey == a.NumberInfoKey && d.MemberGroupId == SelectedMemberGroup)))
                .Select(a =>
                            new NumberInfo
                            {
                                NumberInfoId = a.NumberInfoId,
                                Name = a.Name,
                                Email = a.Email,
                                MemberLevel = a.MemberLevel,
                                BirthString = a.BirthString,
                                Mobile = a.Mobile,
                                ZipCode = a.ZipCode,
                                County = a.County,
                                District = a.District,
                                Road = a.Road,
                                AddrDetail = a.AddrDetail,
                                IsEmail = a.IsEmail,
                                IsEpaper = a.IsEpaper,
                                IsExpo = a.IsExpo,
                                IsFb = a.IsFb,
                                IsSms = a.IsSms,
                                IsWechat = a.IsWechat,
                                MemberCode = a.MemberCode,
                                Birth = a.Birth,
                            }).AsQueryable();

            await Task.Run(() =>
            {
                return;
            });

            return await Datas.ToMudTableDataAsync(state);
        }
        finally
        {
            context?.Dispose();
        }
    }

    protected async Task AddListByMember()
    {
        if (!await checkIsExist())
            return;

        using var context = new BrabeTiaContext(_dbOptions);
        try
        {
            {
                var nowData = await context.SendJobTos.Where(e => e.SendJobKey == data.SendJobKey).Select(e => e.ToEmail).ToListAsync();
                // Only selected members whose email is not already on the job are added, each
                // linked back through CustomerId.
                foreach (var item in selectedMember.Where(e => !nowData.Contains(e.Email)).ToList())
                {
                    context.SendJobTos.Add(new()
                    {
                        SendJobKey = data.SendJobKey,
                        ToEmail = item.Email,
                        CustomerId = item.NumberInfoId,
                        CustomerName = item.Name,
                        SendJobTosId = Guid.NewGuid()
                    });
                }

                await context.SaveChangesAsync();

                data = context.SendJob.Where(e => e.SendJobId == Id).FirstOrDefault();

                await _dialogService.ShowMessageBox("", "完成", "OK");
                await table.ReloadServerData();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
        finally { }
    }

    protected void StartSearch()
    {
        // The selection is cleared before reloading, so members hidden by the new filters cannot
        // be added later.
        selectedMember.Clear();
        membertable.ReloadServerData();
    }

    protected bool IsSendDisabled()
    {
        // Returns true until a row for this Id is stored, so sending stays disabled before the
        // first save.
        bool a = _context.SendJob.Where(e => e.SendJobId == Id).Any();

        return !(a);
    }



    /// <summary>
    /// Reloaded by StartSearch whenever the gender or group filters change.
    /// </summary>
    protected MudTable<NumberInfo> membertable;

    /// <summary>
    /// The zone whose main client contacts AddList2 adds as recipients.
    /// </summary>
    protected int SelectedZoneKey {
        get;
        set;
    }
}
