/*
 * Builds the admin menu as a flat list of Program entries kept in one static list. Each top-level
 * entry carries an Icon and no PProgramId, and each sub-entry names its parent by setting
 * PProgramId to that parent's ProgramId. GetPrograms replaces the list and fills it with the
 * current layout, while GetProgramsOrigin appends an older layout to whatever the list already
 * holds, without clearing it. In both methods, every entry except the first three of GetPrograms
 * is added only when Constants.WebEnable is true. Both methods return the stored list itself, so
 * the order in which they are called decides what each caller ends up sharing.
 */
using BrabeTia.Models.Core;
using System.Collections.Generic;
using MudBlazor;
using BrabeTia.Common;


namespace BrabeTia.Public
{
    /// <summary>
    /// Has no instance state; pData is its only field, so every call in the process reads and
    /// writes the same list. Neither method sorts, filters or removes duplicates. Entries come out
    /// in the order they are added, and SortBy, IsActive, IsMenu and IsExpanded are only stored on
    /// the entries, never acted on here.
    /// </summary>
    public static class RouteInit
    {
        /// <summary>
        /// This one list is shared by every caller and by both methods below, because it is static.
        /// GetPrograms starts it afresh on each call; GetProgramsOrigin appends to whatever it
        /// already holds.
        /// </summary>
        private static List<Program> pData = new List<Program>();
        /// <summary>
        /// Starts the shared list afresh with the current menu layout and returns that list
        /// instance, not a copy. Calling it twice does not repeat entries. Calling GetProgramsOrigin
        /// after it leaves both layouts side by side, and some ProgramIds (301, 1101, 602,
        /// 705 and others) then appear more than once.
        /// </summary>
        public static List<Program> GetPrograms()
        {
            // A new list is assigned rather than the old one being cleared. A list returned by an
            // earlier call therefore keeps its entries and stops being the shared one, and only
            // callers that fetch again see the new list. Any later GetProgramsOrigin call appends
            // to this new instance, not to lists handed out before.
            pData = new List<Program>();
            // These three top-level entries are added whatever Constants.WebEnable holds, so with
            // the flag false the method returns just 701, 601 and 1201, in that order. Only 1201
            // has a ProgramUrl here. 701 and 601 leave it unset and act as parents for sub-entries
            // added further down. 1201 and the 1301 entry below both use SortBy 5, so SortBy alone
            // does not give those two a distinct order.
            pData.AddRange(new[]
           {
                //一級選單
                new Program {ProgramName = "會員管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ManageAccounts,  ProgramId = 701,  SortBy = 2,  IsActive =true,  IsMenu = true,IsExpanded =false},
                new Program {ProgramName = "訂單管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.FileCopy,  ProgramId = 601,  SortBy = 3,  IsActive =true,  IsMenu = true,IsExpanded =false},
                new Program {ProgramName = "優惠活動", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ConfirmationNumber, ProgramUrl = "promotionlist", ProgramId = 1201,  SortBy = 5,  IsActive =true,  IsMenu = true,IsExpanded =false},
           });
            // When Constants.WebEnable is false, this block and the next are both skipped, and
            // none of their 66 entries (9 here, 57 in the next block) reach the list.
            if (Constants.WebEnable)
            {
                // Nine more top-level entries, each with an Icon and no PProgramId. Their SortBy
                // values interleave with the three above rather than following them. For example,
                // 3001 has SortBy 4, which falls between 601 (3) and 1201 (5), while 301 has 15
                // and 2001 has 16. 301, 2001 and 3001 set ProgramUrl to an empty string, and the
                // other six leave it unset. Every entry here starts with IsExpanded false.
                pData.AddRange(new[]
               {
                    new Program {ProgramName = "一般頁面管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Pages,  ProgramId = 1301,  SortBy = 5,  IsActive =true,  IsMenu = true,IsExpanded =false},
                    new Program {ProgramName = "文章管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Topic,  ProgramId = 1401,  SortBy = 6,  IsActive = true,  IsMenu = true,IsExpanded=false},
                    new Program {ProgramName = "投資人專區管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Inventory2,  ProgramId = 1501,  SortBy = 8,  IsActive =true,  IsMenu = true,IsExpanded =false},
                    new Program {ProgramName = "聯絡我們", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ContactPage,  ProgramId = 1601,  SortBy = 9,  IsActive =true,  IsMenu = true,IsExpanded =false},
                    new Program {ProgramName = "常見問題", ProgramHeaderText = "", Icon = Icons.Material.Outlined.QuestionMark,  ProgramId = 1701,  SortBy = 10,  IsActive =true,  IsMenu = true,IsExpanded =false},
                    new Program {ProgramName = "購物金", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Money,  ProgramId = 1101,  SortBy = 12,  IsActive =true,  IsMenu = true,IsExpanded =false},
                    new Program {ProgramName = "網站進階管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.WebAsset, ProgramId = 301,  SortBy = 15,  IsActive =true,  IsMenu = true,IsExpanded =false,ProgramUrl = "" },
                    new Program {ProgramName = "產區管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Architecture, ProgramId = 2001,  SortBy = 16,  IsActive =true,  IsMenu = true,IsExpanded =false,ProgramUrl = "" },
                    new Program {ProgramName = "統計專區", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Report, ProgramId = 3001,  SortBy = 4,  IsActive =true,  IsMenu = true,IsExpanded =false,ProgramUrl = "" },
               });
            }
            // Checks the same flag as the block above, so the two blocks are added together or not
            // at all. With the flag true the list reaches 3 + 9 + 57 = 69 entries. Because the
            // parents are added first, each parent sits in the list before its sub-entries, and
            // list order does not follow SortBy.
            if (Constants.WebEnable)
            {
                // Sub-entries, grouped under comments by parent. For example, 705 to 708 point at
                // 701, 602 to 605 at 601, 1102 to 1106 at 1101, and 3002 to 3004 at 3001. 1103,
                // 1105 and 1106 have IsActive false but are still added, because the flag is
                // stored rather than checked here. SortBy can repeat under one parent: 311 and 315
                // both use 10 under 301. ProgramUrl is written both with and without a leading
                // slash ("banner" against "/membergroup"), and the values are stored exactly as
                // given.
                pData.AddRange(
                    new[]
                    {
                        //網站管理
                        new Program {ProgramName = "Banner設定", ProgramHeaderText = "", ProgramId = 413, ProgramUrl = "banner", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1},

                        //會員管理
                        new Program {ProgramName = "會員管理", ProgramHeaderText = "", ProgramId = 705,  ProgramUrl = "/membermanagerent", SortBy = 1,  IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 701},
                        new Program {ProgramName = "會員群", ProgramHeaderText = "", ProgramId = 706,  ProgramUrl = "/membergroup", SortBy = 2,  IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 701},
                        new Program {ProgramName = "訂閱會員", ProgramHeaderText = "", ProgramId = 708,  ProgramUrl = "/membersubscript", SortBy = 3,  IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 701},
                        new Program {ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 707,  ProgramUrl = "/contentsetting/member", SortBy = 4,  IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 701},

                        //訂單管理
                        new Program {ProgramName = "訂單管理(會員)", ProgramHeaderText = "", ProgramId = 602, ProgramUrl = "ordermasterformember", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 601},
                        new Program {ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 603, ProgramUrl = "/contentsetting/order", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 601},
                        new Program {ProgramName = "常用文案", ProgramHeaderText = "", ProgramId = 604, ProgramUrl = "/copywrite", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 601},
                        new Program {ProgramName = "訂單匯出", ProgramHeaderText = "", ProgramId = 605, ProgramUrl = "/orderexport", SortBy = 4, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 601},

                        //一般頁面管理
                        new Program {ProgramName = "頁面管理橫幅群組設定", ProgramHeaderText = "", ProgramId = 1302, ProgramUrl = "pagebanners", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1301 },
                        new Program {ProgramName = "頁面選單管理", ProgramHeaderText = "", ProgramId = 1303, ProgramUrl = "sitemenu", SortBy = 2, IsActive = true, IsMenu = true,IsExpanded= false, PProgramId = 1301 },
                        new Program {ProgramName = "頁面管理", ProgramHeaderText = "", ProgramId = 1304, ProgramUrl = "pagemanagement", SortBy = 3, IsActive = true,  IsMenu = true,IsExpanded=false, PProgramId = 1301 },

                        // 文章管理
                        new Program {ProgramName = "文章管理橫幅設定", ProgramHeaderText = "", ProgramId = 1402, ProgramUrl = "topicbannermanagement", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},

                        new Program {ProgramName = "最新消息分類", ProgramHeaderText = "", ProgramId = 1403, ProgramUrl = "/topictag/0", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},
                        new Program {ProgramName = "最新消息", ProgramHeaderText = "", ProgramId = 1404, ProgramUrl = "/topic/0", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},

                        new Program {ProgramName = "主題文章分類", ProgramHeaderText = "", ProgramId = 1405, ProgramUrl = "/topictag/1", SortBy = 4, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},
                        new Program {ProgramName = "主題文章", ProgramHeaderText = "", ProgramId = 1406, ProgramUrl = "/topic/1", SortBy = 5, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},
                        
                        new Program {ProgramName = "全站關鍵字", ProgramHeaderText = "", ProgramId = 1407, ProgramUrl = "/keywords", SortBy = 6, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},

                        new Program {ProgramName = "產區文章分類", ProgramHeaderText = "", ProgramId = 1408, ProgramUrl = "/topictag/3", SortBy = 7, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},
                        new Program {ProgramName = "產區文章", ProgramHeaderText = "", ProgramId = 1409, ProgramUrl = "/topic/3", SortBy = 8, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1401},
                       
                        //投資人專區管理
                        new Program {ProgramName = "投資人專區橫幅設定", ProgramHeaderText = "", ProgramId = 1502, ProgramUrl = "investorsbannermanagement", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1501},
                        new Program {ProgramName = "投資人分類", ProgramHeaderText = "", ProgramId = 1503, ProgramUrl = "investorsclass", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1501},
                        new Program {ProgramName = "投資人項目", ProgramHeaderText = "", ProgramId = 1504, ProgramUrl = "investors", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1501},
                       
                        //聯絡我們
                        new Program {ProgramName = "聯絡我們橫幅設定", ProgramHeaderText = "", ProgramId = 1602, ProgramUrl = "contactusbannermanagement", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1601},
                        new Program {ProgramName = "聯絡我們設定", ProgramHeaderText = "", ProgramId = 1603, ProgramUrl = "contactussetting", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1601},
                        new Program {ProgramName = "聯絡我們清單", ProgramHeaderText = "", ProgramId = 1604, ProgramUrl = "contactus", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1601},

                        //常見問題
                        new Program {ProgramName = "FAQ橫幅設定", ProgramHeaderText = "", ProgramId = 1702, ProgramUrl = "qabannermanagement", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1701},
                        new Program {ProgramName = "FAQ分類", ProgramHeaderText = "", ProgramId = 1703, ProgramUrl = "qaclassmanagerent", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1701},
                        new Program {ProgramName = "FAQ管理", ProgramHeaderText = "", ProgramId = 1704, ProgramUrl = "qamanagerent", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1701},

                        //購物金
                        new Program {ProgramName = "購物金設定", ProgramHeaderText = "", ProgramId = 1102, ProgramUrl = "/giftvoucher/setting", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1101},
                        new Program {ProgramName = "購物金紀錄", ProgramHeaderText = "", ProgramId = 1103, ProgramUrl = "/giftvoucher", SortBy = 2, IsActive =false,  IsMenu = true,IsExpanded =false,PProgramId = 1101},
                        new Program {ProgramName = "發放購物金", ProgramHeaderText = "", ProgramId = 1104, ProgramUrl = "/givegiftvoucher", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 1101},
                        new Program {ProgramName = "轉現申請", ProgramHeaderText = "", ProgramId = 1105, ProgramUrl = "/giftvoucherapply", SortBy = 4, IsActive =false,  IsMenu = true,IsExpanded =false,PProgramId = 1101},
                        new Program {ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 1106, ProgramUrl = "/contentsetting/giftVoucher", SortBy = 5, IsActive =false,  IsMenu = true,IsExpanded =false,PProgramId = 1101},
                        // 網站進階管理
                        new Program {ProgramName = "全站進階設定", ProgramHeaderText = "", ProgramId = 313, ProgramUrl = "systemsetting", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Banner樣板", ProgramHeaderText = "", ProgramId = 310, ProgramUrl = "bannerTemplate", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301  },
                        new Program {ProgramName = "Menu樣板", ProgramHeaderText = "", ProgramId = 306, ProgramUrl = "menutemplate", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "手機Menu樣板", ProgramHeaderText = "", ProgramId = 307, ProgramUrl = "mobilemenutemplate", SortBy = 4, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Body樣板管理", ProgramHeaderText = "", ProgramId = 305, ProgramUrl = "bodytemplate", SortBy = 5, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Header管理", ProgramHeaderText = "", ProgramId = 304, ProgramUrl = "header", SortBy = 6, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "頁腳管理", ProgramHeaderText = "", ProgramId = 303, ProgramUrl = "footer", SortBy = 7, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "靜態引用", ProgramHeaderText = "", ProgramId = 302, ProgramUrl = "staticimport", SortBy = 8, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "產品顯示設定", ProgramHeaderText = "", ProgramId = 308, ProgramUrl = "productsetting", SortBy = 9, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "首頁工具樣板", ProgramHeaderText = "", ProgramId = 311, ProgramUrl = "indexlisttemplate", SortBy = 10, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "啟動器管理", ProgramHeaderText = "", ProgramId = 309, ProgramUrl = "jsinit", SortBy = 11, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "投資人專區樣板", ProgramHeaderText = "", ProgramId = 315, ProgramUrl = "investorstemplate", SortBy = 10, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Line設定", ProgramHeaderText = "", ProgramId = 317, ProgramUrl = "/linesetting", SortBy = 12, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Line選單管理", ProgramHeaderText = "", ProgramId = 316, ProgramUrl = "/linemenusetting", SortBy = 13, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "目錄管理", ProgramHeaderText = "", ProgramId = 318, ProgramUrl = "folders", SortBy = 14, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 301},
                        new Program {ProgramName = "一般上傳", ProgramHeaderText = "", ProgramId = 319, ProgramUrl = "resourcefiles", SortBy = 15, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 301},
                        new Program {ProgramName = "圖片上傳", ProgramHeaderText = "", ProgramId = 320, ProgramUrl = "resourceimagesfiles", SortBy = 16, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 301},
                        new Program {ProgramName = "圖片上傳管理", ProgramHeaderText = "", ProgramId = 321, ProgramUrl = "imagemanage", SortBy = 17, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 301},

                        //產區管理
                        new Program {ProgramName = "產區管理", ProgramHeaderText = "", ProgramId = 2002, ProgramUrl = "/productionarea", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 2001},
                        new Program {ProgramName = "產區分類", ProgramHeaderText = "", ProgramId = 2003, ProgramUrl = "/productionareaclass", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 2001},

                        //統計管理
                        new Program {ProgramName = "營業額報表", ProgramHeaderText = "", ProgramId = 3002, ProgramUrl = "/turnoverstatement", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 3001},
                        new Program {ProgramName = "商品銷售統計", ProgramHeaderText = "", ProgramId = 3003, ProgramUrl = "/commoditysalesstatistics", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 3001},
                        new Program {ProgramName = "會員購買統計", ProgramHeaderText = "", ProgramId = 3004, ProgramUrl = "/memberbuyrank", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId = 3001},


                    });
            }
            // Returns the shared static list itself. Changes a caller makes to it are seen by
            // every other holder of this instance.
            return pData;
        }
        /// <summary>
        /// 原網站選單設定
        /// </summary>
        /// <returns></returns>
        public static List<Program> GetProgramsOrigin()
        {
            // Unlike GetPrograms, nothing resets pData here, so entries pile up across calls.
            // Worked example with the flag true: from a fresh start, one call leaves 41 entries
            // and a second call 82. After GetPrograms (69), one call gives 69 + 41 = 110, with
            // ProgramIds such as 301, 1101, 602, 603, 705 and 706 present twice. With the flag
            // false the list is returned unchanged, whatever it held before.
            if (Constants.WebEnable)
            {
                // Top-level entries of the older layout. Unlike those of GetPrograms, each carries
                // a ProgramUrl starting with /admin. 301 and 1101 reuse ProgramIds that
                // GetPrograms also adds, with different values. 301 has SortBy 1 here and 15
                // there. 1101 is named 購物金與紅利 with SortBy 50 here, but 購物金 with SortBy 12 there.
                // 401 appears only in this layout.
                pData.AddRange(new[]
                {

                    new Program {ProgramName = "網站進階管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.WebAsset, ProgramId = 301,  SortBy = 1,  IsActive =true,  IsMenu = true,IsExpanded =false ,ProgramUrl = "/admin/webadv"},
                    new Program {ProgramName = "網站管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Web, ProgramId = 401,  SortBy = 52,  IsActive =true,  IsMenu = true,IsExpanded =false,ProgramUrl = "/admin/web"},
                    new Program {ProgramName = "購物金與紅利", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Money,  ProgramId = 1101,  SortBy = 50,  IsActive =true,  IsMenu = true,IsExpanded =false, ProgramUrl = "/admin/giftvoucher"},

                });
            }
            // Reads the same flag again, so the 38 sub-entries below are added exactly when the
            // three parents above are. Together they make the 41 entries this method appends.
            if (Constants.WebEnable)
            {
                // The parents named here are 301, 401, 601, 701, 201 and 1101. Of these, this
                // method itself adds only 301, 401 and 1101, and the 601 and 701 entries come from
                // GetPrograms. Some ProgramIds mean different pages in the two layouts. 603 is the
                // promotion list here but a content page in GetPrograms. 311 points to
                // productlisttemplate here but indexlisttemplate there. 413 hangs under 401 here
                // but under 1 there. IsActive also differs: 1103 and 1105 are active here and
                // inactive there, and 1104 is the reverse.
                pData.AddRange(
                    new[]
                    {
                        new Program {ProgramName = "靜態引用", ProgramHeaderText = "", ProgramId = 302, ProgramUrl = "staticimport", SortBy = 6, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "頁腳管理", ProgramHeaderText = "", ProgramId = 303, ProgramUrl = "footer", SortBy = 5, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Header管理", ProgramHeaderText = "", ProgramId = 304, ProgramUrl = "header", SortBy = 4, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},

                        new Program {ProgramName = "Body樣板管理", ProgramHeaderText = "", ProgramId = 305, ProgramUrl = "bodytemplate", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Menu樣板", ProgramHeaderText = "", ProgramId = 306, ProgramUrl = "menutemplate", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "手機Menu樣板", ProgramHeaderText = "", ProgramId = 307, ProgramUrl = "mobilemenutemplate", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "產品顯示設定", ProgramHeaderText = "", ProgramId = 308, ProgramUrl = "productsetting", SortBy = 5, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "啟動器管理", ProgramHeaderText = "", ProgramId = 309, ProgramUrl = "jsinit", SortBy = 93, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "Banner樣板", ProgramHeaderText = "", ProgramId = 310, ProgramUrl = "bannerTemplate", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        new Program {ProgramName = "產品小工具樣板", ProgramHeaderText = "", ProgramId = 311, ProgramUrl = "productlisttemplate", SortBy = 10, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=301},
                        // 網站管理
                       
                        new Program {ProgramName = "頁面管理", ProgramHeaderText = "", ProgramId = 402, ProgramUrl = "pagemanagement", SortBy = 99, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "頁面選單管理", ProgramHeaderText = "", ProgramId = 403, ProgramUrl = "sitemenu", SortBy = 98, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "圖片上傳", ProgramHeaderText = "", ProgramId = 404, ProgramUrl = "resourceimagesfiles", SortBy = 97, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "一般上傳", ProgramHeaderText = "", ProgramId = 405, ProgramUrl = "resourcefiles", SortBy = 96, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "最新消息分類", ProgramHeaderText = "", ProgramId = 406, ProgramUrl = "/topictag/0", SortBy = 95, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "主題文章分類", ProgramHeaderText = "", ProgramId = 407, ProgramUrl = "/topictag/1", SortBy = 60, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "主題文章", ProgramHeaderText = "", ProgramId = 408, ProgramUrl = "/topic/1", SortBy = 59, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "最新消息", ProgramHeaderText = "", ProgramId = 409, ProgramUrl = "/topic/0", SortBy = 94, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "FAQ管理", ProgramHeaderText = "", ProgramId = 410, ProgramUrl = "qamanagerent", SortBy = 92, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "FAQ分類管理", ProgramHeaderText = "", ProgramId = 411, ProgramUrl = "qaclassmanagerent", SortBy = 92, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "目錄管理", ProgramHeaderText = "", ProgramId = 412, ProgramUrl = "folders", SortBy = 91, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "Banner設定", ProgramHeaderText = "", ProgramId = 413, ProgramUrl = "banner", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                       
                        new Program {ProgramName = "聯絡我們清單", ProgramHeaderText = "", ProgramId = 414, ProgramUrl = "contactus", SortBy = 80, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "文章管理橫幅設定", ProgramHeaderText = "", ProgramId = 415, ProgramUrl = "topicbannermanagement", SortBy = 59, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "FAQ橫幅設定", ProgramHeaderText = "", ProgramId = 416, ProgramUrl = "qabannermanagement", SortBy = 92, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        new Program {ProgramName = "頁面管理橫幅群組設定", ProgramHeaderText = "", ProgramId = 417, ProgramUrl = "pagebanners", SortBy = 99, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=401},
                        
                        // 訂單管理
                        new Program {ProgramName = "訂單管理(會員)", ProgramHeaderText = "", ProgramId = 602, ProgramUrl = "ordermasterformember", SortBy = 99, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=601},
                        new Program {ProgramName = "優惠活動", ProgramHeaderText = "", ProgramId = 603, ProgramUrl = "promotionlist", SortBy = 97, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=601},

                        // 會員管理
                        new Program {ProgramName = "會員管理", ProgramHeaderText = "", ProgramId = 705, ProgramUrl = "/membermanagerent", SortBy = 0, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=701},
                        new Program {ProgramName = "會員群", ProgramHeaderText = "", ProgramId = 706, ProgramUrl = "/membergroup", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=701},

                        //產品管理
                        new Program {ProgramName = "常用文案", ProgramHeaderText = "", ProgramId = 205, ProgramUrl = "/copywrite", SortBy = 11, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=201},
                        new Program {ProgramName = "全站關鍵字", ProgramHeaderText = "", ProgramId = 206, ProgramUrl = "/keywords", SortBy = 10, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=201},
                        new Program {ProgramName = "聯絡我們設定", ProgramHeaderText = "", ProgramId = 208, ProgramUrl = "contactussetting", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=201},
                        new Program {ProgramName = "聯絡我們橫幅設定", ProgramHeaderText = "", ProgramId = 210, ProgramUrl = "contactusbannermanagement", SortBy = 3, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=201},


                        //購物金
                        new Program {ProgramName = "購物金設定", ProgramHeaderText = "", ProgramId = 1102, ProgramUrl = "/giftvoucher/setting", SortBy = 1, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=1101},
                        new Program {ProgramName = "購物金紀錄", ProgramHeaderText = "", ProgramId = 1103, ProgramUrl = "/giftvoucher", SortBy = 2, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=1101},
                        new Program {ProgramName = "發放購物金", ProgramHeaderText = "", ProgramId = 1104, ProgramUrl = "/givegiftvoucher", SortBy = 3, IsActive =false,  IsMenu = true,IsExpanded =false,PProgramId=1101},
                        new Program {ProgramName = "轉現申請", ProgramHeaderText = "", ProgramId = 1105, ProgramUrl = "/giftvoucherapply", SortBy = 4, IsActive =true,  IsMenu = true,IsExpanded =false,PProgramId=1101},

                        
               });
            }
            // Returns the same instance held in pData. A later GetPrograms call replaces pData,
            // after which this reference no longer receives appended entries, though it keeps
            // everything it holds now.
            return pData;
        }

    }
}
