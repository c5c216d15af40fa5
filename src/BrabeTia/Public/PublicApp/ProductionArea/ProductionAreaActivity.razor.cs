/*
 * Builds the paged list of upcoming activities for one production area. On each parameter change
 * it keeps the area's activities whose start date is set and not yet passed, and gives each one
 * its main image path and a price range. SetPages then works out the page count and the window of
 * pager numbers, and ChangeShowList cuts the current page and re-renders. PageIndexChange and
 * CheckDisabled drive the pager buttons and share PageIndex and PageCount with SetPages, so
 * SetPages must run after any change to the list or to PageIndex.
 */
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrabeTia.Public.PublicApp.ProductionArea
{
    public partial class ProductionAreaActivity
    {
        /// <summary>
        /// Every kept activity of the area; it is rebuilt only when Key is positive.
        /// </summary>
        protected List<Models.SignUp.Activity> activityList = new List<Models.SignUp.Activity>();

        /// <summary>
        /// The part of activityList that belongs to the current page, cut by ChangeShowList.
        /// </summary>
        protected List<Models.SignUp.Activity> showActivityList = new List<Models.SignUp.Activity>();

        /// <summary>
        /// Width of the pager window, meaning how many page links SetPages offers around PageIndex.
        /// </summary>
        protected int PagePerTime
        {
            get;
            set;
        } = 10;

        /// <summary>
        /// Page numbers shown in the pager, each mapped to itself, in ascending order.
        /// </summary>
        protected Dictionary<int, int> Pagers
        {
            get;
            set;
        } = new Dictionary<int, int>();

        /// <summary>
        /// Activities per page; the starting 5 is replaced from the sign-up settings on every
        /// parameter set.
        /// </summary>
        protected int PagePerCount = 5;
        protected int PageIndex = 1;
        protected int PageCount;

        [Parameter]
        public int Key { get; set; }


        protected override void OnParametersSet()
        {
            PagePerCount = _settingService.GetSignUpSetting().PagePerCount;

            // When Key is zero or negative nothing is reloaded, so the previous list and pages
            // stay.
            if (Key > 0)
            {
                activityList.Clear();
                PageIndex = 1;
                var now = DateTime.Now;
                var activities = _context.Activity.Where(e => e.ProductionAreaKey == Key).ToList();


                // Keys of activities whose start date is at or after now; an activity with several
                // such settings is listed more than once, which only feeds the Contains check
                // below.
                var settings = (from a in activities
                                join b in _context.ActivitySetting
                                on a.ActivityKey equals b.ActivityKey
                                select new { a, b })
                                .Where(a => a.b.ActivitySDate != null && a.b.ActivitySDate >= now).Select(a => a.a.ActivityKey).ToList();

                foreach (var activity in activities)
                {
                    if (settings.Contains(activity.ActivityKey))
                    {
                        activityList.Add(activity);
                    }
                }

                // Tags each image row with its activity key in PageKey, so the loop below can pick
                // that activity's main image.
                var resourceImages = (from a in activityList
                                      join b in _context.ActivityImage
                                     on a.ActivityKey equals b.ActivityKey
                                      join c in _context.ResourceImagesFiles
                                     on b.ResourceImagesFilesId equals c.ResourceImagesFilesId
                                      select new { a, b, c }).Select(a => new ResourceImagesFiles()
                                      {
                                          LoadPath = a.c.LoadPath,
                                          FileName = a.c.FileName,
                                          PureFileName = a.c.PureFileName,
                                          Extenstion = a.c.Extenstion,
                                          ContentType = a.c.ContentType,
                                          PureLoadPath = a.c.PureLoadPath,
                                          SavePath = a.c.SavePath,
                                          Title = a.c.Title,
                                          Alt = a.c.Alt,
                                          IsMain = a.b.IsMain,
                                          PageKey = a.a.ActivityKey
                                      }).ToList();

                var activityCharges = (from a in activityList
                                       join b in _context.ActivityCharge
                                       on a.ActivityKey equals b.ActivityKey
                                       select b)
                                       .ToList();

                foreach (var item in activityList)
                {
                    var showImage = resourceImages.Where(e => e.PageKey == item.ActivityKey && e.IsMain).FirstOrDefault();
                    if (showImage != null)
                    {
                        item.LoadPath = showImage.LoadPath;
                    }
                    var tempCharges = activityCharges.Where(e => e.ActivityKey == item.ActivityKey).ToList();

                    // With no charges, PriceInterval keeps its loaded value. Amounts 500 and 800
                    // give "$500 - $800", while a single amount or equal amounts give "500" with
                    // no dollar sign.
                    if (tempCharges.Count() > 0)
                    {
                        var min = tempCharges.Select(e => e.ActivityChargeAmount).Min();
                        var max = tempCharges.Select(e => e.ActivityChargeAmount).Max();
                        if (min == max)
                        {
                            item.PriceInterval = min.ToString("F0");
                        }
                        else
                        {
                            item.PriceInterval = $"${min.ToString("F0")} - ${max.ToString("F0")}";
                        }
                    }

                }

                SetPages();
            }
        }

        protected void SetPages()
        {

            // For example, 23 activities at 5 per page gives 4.6, which rounds up to 5 pages; an
            // empty list gives 0.
            PageCount = (int)(Math.Ceiling((double)activityList.Count() / PagePerCount));

            // previewCount counts pages from PageIndex downward and nextCount fills the rest of
            // the window above it. Page 3 lists 1 to 10. Page 12 lists 11 to 20. Page 10 has
            // remainder 0, which becomes 9, so it lists 2 to 11. Pages past PageCount are dropped,
            // and none go below 1.
            int previewCount = PageIndex % PagePerTime;
            if (previewCount == 0)
            {
                previewCount = PagePerTime - 1;
            }

            int nextCount = PagePerTime - previewCount;

            Dictionary<int, int> newPagers = new Dictionary<int, int>();

            for (int i = 0; i < previewCount; i++)
            {
                newPagers.Add(PageIndex - i, PageIndex - i);
            }

            for (int i = 1; i <= nextCount; i++)
            {
                if (PageIndex + i <= PageCount)
                {
                    newPagers.Add(PageIndex + i, PageIndex + i);
                }
            }

            Pagers = newPagers.OrderBy(e => e.Key).ToDictionary();

            ChangeShowList();
        }

        /// <summary>
        /// Type 1 steps back and stops at 1. Type 2 steps forward and stops at PageCount. Any other
        /// type jumps to TargetPage without a range check.
        /// </summary>
        protected void PageIndexChange(int type, int TargetPage = 0)
        {
            switch (type)
            {
                case 1: //前頁
                    if (PageIndex == 1)
                    {
                        PageIndex = 1;
                    }
                    else
                    {
                        PageIndex--;
                    }
                    break;
                case 2: //次頁
                    if (PageIndex + 1 >= PageCount)
                    {
                        PageIndex = PageCount;
                    }
                    else
                    {
                        PageIndex++;
                    }
                    break;
                default://指定
                    PageIndex = TargetPage;
                    break;
            }
            SetPages();
        }

        protected void ChangeShowList()
        {
            // For example, page 3 at 5 per page skips 10 and takes the 11th to 15th activity;
            // StateHasChanged re-renders that part.
            showActivityList = activityList.Skip((PageIndex - 1) * PagePerCount).Take(PagePerCount).ToList();
            StateHasChanged();
        }


        /// <summary>
        /// Type 0 is the previous button and type 1 the next button, unlike the 1 and 2 codes of
        /// PageIndexChange.
        /// </summary>
        protected string CheckDisabled(int type)
        {
            if (type == 0 && PageIndex <= 1)
            {
                return "disabled";
            }
            else if (type == 1 && PageIndex >= PageCount)
            {
                return "disabled";
            }
            return "";
        }
    }
}
