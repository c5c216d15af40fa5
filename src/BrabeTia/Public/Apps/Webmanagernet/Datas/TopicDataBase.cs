/*
 * Drives a Blazor edit page for one News article, chosen by the Id parameter, with separate saves
 * for the main fields, the HTML body, the SEO meta fields, attached images, keywords and related
 * products. OnInitialized builds the breadcrumb from active Program rows, loads option lists and
 * calls GetData, falling back to an unsaved blank News with a default tag. Most write handlers
 * open a short-lived BrabeTiaContext and use Z.EntityFramework.Plus batch Update and Delete calls,
 * which run as their own SQL statements at once rather than waiting for SaveChanges. The shared
 * data field holds the edited article, and the image, keyword and related-product actions take its
 * NewsKey. OnSend inserts the row when missing and then reloads data through GetData, so those
 * keys come from the database.
 */
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Exts;
using MimeMapping;
using Z.EntityFramework.Plus;



namespace BrabeTia.Public.Apps.Webmanagernet.Datas
{
    public partial class TopicDataBase : BaseComponent
    {
        protected MudBlazor.Position Position { get; set; } = MudBlazor.Position.Top;
        /// <summary>
        /// Key of the article being edited; every query, update and insert on this page filters by
        /// it, and a newly inserted News row takes this Guid as its NewsId.
        /// </summary>
        [Parameter] public Guid Id { get; set; } = Guid.Empty;
        [Parameter] public string SortLabel { get; set; } = "";
        /// <summary>
        /// Selects the breadcrumb program URL "/topic/{DataType}", the tag options, the default tag
        /// (1 uses 預設主題報導分類, any other value 預設最新消息分類) and is stored on a new row.
        /// </summary>
        [Parameter] public int DataType { get; set; } = 1;
        [Parameter] public int CurrentPage { get; set; }
        [Parameter] public int SoryType { get; set; }




        /// <summary>
        /// Calls the JavaScript functions by name. Selecting tab 1 unloads and then loads TinyMCE,
        /// so the editor is created afresh each time that tab opens. Any other tab only unloads it.
        /// </summary>
        protected async Task TabChange(int i)
        {
            if (i == 1)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
            else
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            }
        }



        /// <summary>
        /// Breadcrumb trail, filled in OnInitialized with at most two entries: the parent program
        /// first, then the program for this DataType.
        /// </summary>
        protected List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();
        /// <summary>
        /// Product classes of the current culture's LCID; GetMultiSelectionText looks up display
        /// names here.
        /// </summary>
        protected List<ProductClass> productClass = new List<ProductClass>();
        protected List<CascaderItem> NewsTagOptions = new List<CascaderItem>();
        /// <summary>
        /// Runs synchronously before the first render, so data is either loaded or replaced by a
        /// blank record before the form binds to it.
        /// </summary>
        protected override void OnInitialized()
        {
            using (var _context = _dbContextFactory.CreateDbContext())
            {

                // Keyword suggestions that Search1 filters for the autocomplete.
                states = _optionsService.GetKeyWords();

                items = new();
                // All active programs are loaded once so the parent lookup below works on the list
                // in memory. An inactive parent is not in the list, so it is left out of the
                // trail.
                var ulist = _context.Program.Where(e => e.IsActive).ToList();
                // Example: DataType 2 matches ProgramUrl "/topic/2". When no active program
                // matches, the breadcrumb stays empty.
                var procursor = ulist.Where(e => e.ProgramUrl == $"/topic/{DataType}").FirstOrDefault();
                if (procursor != null)
                {
                    if (procursor.PProgramId != null)
                    {
                        var procursor2 = ulist.Where(e => e.ProgramId == procursor.PProgramId).FirstOrDefault();
                        if (procursor2 != null)
                            items.Add(new MudBlazor.BreadcrumbItem(procursor2.ProgramName, procursor2.ProgramUrl, false, null));
                    }
                    items.Add(new MudBlazor.BreadcrumbItem(procursor.ProgramName, procursor.ProgramUrl, false, null));
                }

                NewsTagOptions = _optionsService.GetNewsTagOptions(DataType, true, false, System.Globalization.CultureInfo.CurrentCulture.LCID);

                // When no article has this Id, the block below builds a blank one so the form
                // still has an object to bind to.
                GetData();
                if (data == null)
                {
                    // key stays 0 when no tag row matches. OnSend rejects NewsTagKey 0, so the
                    // user must then pick a tag before saving.
                    int key = 0;
                    if (DataType == 1)
                    {
                        key = _context.NewsTag.Where(e => e.DataType == DataType && e.NewsTagId == Constants.預設主題報導分類).Select(e => e.NewsTagKey).FirstOrDefault();
                    }
                    else
                    {
                        key = _context.NewsTag.Where(e => e.DataType == DataType && e.NewsTagId == Constants.預設最新消息分類).Select(e => e.NewsTagKey).FirstOrDefault();
                    }
                    // The blank record is not written here; OnSend inserts it. UploadStart
                    // defaults to today's date at midnight.
                    data = new News
                    {
                        NewsId = Id,
                        UploadStart = DateTime.Now.Date,
                        NewsTagKey = key,
                        DataType = DataType,
                        LCID = System.Globalization.CultureInfo.CurrentCulture.LCID,
                    };

                }
                productClass = _context.ProductClass.Where(e => e.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).ToList();

                base.OnInitialized();
            }
        }


        /// <summary>
        /// Reads the editor's HTML, stores it on data, then inserts or updates the NewItemContent
        /// row for the article's NewsKey. When no News row has this Id, reading check.NewsKey
        /// throws and the catch shows the failure box.
        /// </summary>
        protected async Task OnSendContent()
        {
            using var context = new BrabeTia.Context.BrabeTiaContext(_dbOptions);
            try
            {
                // newData refers to the same object as data, so the assignment below also sets
                // data.HtmlContent, which the insert and the update read.
                var newData = data;
                var value = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "HtmlContent");
                newData.HtmlContent = value;



                var check = context.News.Where(e => e.NewsId == Id).FirstOrDefault();
                // With no content row yet, a new one is added. Otherwise every row with this
                // NewsKey gets the new HTML.
                if (context.NewItemContent.Where(e => e.NewsKey == check.NewsKey).Count() <= 0)
                {
                    context.NewItemContent.Add(new NewItemContent
                    {
                        NewsKey = check.NewsKey,
                        NewItemContentId = Guid.NewGuid(),
                        NewsItemConternt = data.HtmlContent,
                    });
                }
                else
                {
                    // This batch update runs immediately. The SaveChanges below commits only the
                    // Add branch.
                    context.NewItemContent.Where(e => e.NewsKey == check.NewsKey).Update(e =>
                     new NewItemContent
                     {
                         NewsItemConternt = data.HtmlContent,
                     });
                }


                context.SaveChanges();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
        }
        protected MudForm form;
        protected bool success;
        protected string[] errors = { };
        protected MudForm form2;
        protected bool success2;
        protected string[] errors2 = { };

        #region 資料編輯

        /// <summary>
        /// The article under edit. It starts as an empty News, OnInitialized replaces it, and
        /// GetData may set it to null until the blank record is built.
        /// </summary>
        protected News data { get; set; } = new News();

        /// <summary>
        /// Loads the article of this page with its content from NewItemContent; data stays null when
        /// the article is not saved yet.
        /// </summary>
        protected void GetData()
        {
            using var context = _dbContextFactory.CreateDbContext();
            // Loaded without tracking, because the entity outlives this context and serves only
            // for binding. Writes go through batch updates keyed by Id.
            data = context.News.AsNoTracking().FirstOrDefault(e => e.NewsId == Id);
            if (data != null)
                data.HtmlContent = context.NewItemContent.Where(e => e.NewsKey == data.NewsKey).Select(e => e.NewsItemConternt).FirstOrDefault();
        }

        /// <summary>
        /// Writes only the eight meta fields to the existing row. If no row has this Id, the update
        /// matches nothing and the completion box still shows.
        /// </summary>
        protected async Task OnSendSeo()
        {
            using var context = new BrabeTia.Context.BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                context.News.Where(e => e.NewsId == Id).Update(e =>
                   new News
                   {
                       NewsMetaDesc = data.NewsMetaDesc,
                       NewsMetaKeyWord = data.NewsMetaKeyWord,
                       NewsMetaOGDesc = data.NewsMetaOGDesc,
                       NewsMetaOGimage = data.NewsMetaOGimage,
                       NewsMetaOGTitle = data.NewsMetaOGTitle,
                       NewsMetaOGType = data.NewsMetaOGType,
                       NewsMetaOGUrl = data.NewsMetaOGUrl,
                       NewsMetaTitle = data.NewsMetaTitle,
                   });
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
        }
        /// <summary>
        /// Copies the title into the meta title, meta keywords and OG title, so those SEO fields
        /// follow each title edit and any manual change to them is overwritten by the next one.
        /// </summary>
        protected void OnNewsTitleChange(string value)
        {
            data.NewsTitle = value;
            data.NewsMetaTitle = value;
            data.NewsMetaKeyWord = value;
            data.NewsMetaOGTitle = value;
        }




        /// <summary>
        /// Checks the title and tag, inserts a minimal row when none exists, batch-updates the
        /// editable fields, then calls GetData so data picks up the database-generated NewsKey and
        /// the stored HTML body.
        /// </summary>
        protected async Task OnSend()
        {
            using var _context = new BrabeTiaContext(_dbOptions);
            try
            {
                if (string.IsNullOrEmpty(data.NewsTitle))
                {
                    await _dialogService.ShowMessageBox("錯誤", "未填寫標題", "OK");
                }
                else if (data.NewsTagKey == 0)
                {
                    await _dialogService.ShowMessageBox("錯誤", "未選擇分類", "OK");

                }
                else
                {
                    var user = _userService.getCurrentUser();
                    // The insert sets only identity, type, culture and creation audit fields. The
                    // SaveChanges right after it must run before the batch update, since that
                    // statement goes straight to the database and would not see an unsaved Add.
                    if (_context.News.FirstOrDefault(e => e.NewsId == Id) == null)
                    {
                        _context.News.Add(new News
                        {
                            NewsId = Id,
                            DataType = DataType,
                            LCID = System.Globalization.CultureInfo.CurrentCulture.LCID,
                            CreatedTime = DateTime.Now,
                            CreatedBy = user.UserInfoId,

                        });
                        _context.SaveChanges();
                    }
                    // NewsMetaOGimage, NewsMetaOGType and NewsMetaOGUrl are not in this list; only
                    // OnSendSeo writes them. The HTML body is saved separately by OnSendContent.
                    _context.News.Where(e => e.NewsId == Id).Update(e =>
                    new News
                    {
                        LocalizationId = data.LocalizationId,
                        FooterKey = data.FooterKey,
                        JsOnInitKey = data.JsOnInitKey,
                        HeaderKey = data.HeaderKey,
                        UploadEnd = data.UploadEnd,
                        UploadStart = data.UploadStart,
                        NewsTitle = data.NewsTitle,
                        NewsTagKey = data.NewsTagKey,
                        NewsTitleExt1 = data.NewsTitleExt1,
                        NewsTitleExt2 = data.NewsTitleExt2,
                        ShortContentString = data.ShortContentString,
                        UrlTitle = data.UrlTitle,
                        IsTop = data.IsTop,
                        LastUpdatedTime = DateTime.Now,
                        LastUpdatedBy = user.UserInfoId,
                        NewsMetaDesc = data.NewsMetaDesc,
                        NewsMetaKeyWord = data.NewsMetaKeyWord,
                        NewsMetaOGDesc = data.NewsMetaOGDesc,
                        NewsMetaOGTitle = data.NewsMetaOGTitle,
                        NewsMetaTitle = data.NewsMetaTitle,
                        IsActive = data.IsActive,
                    });
                    await _context.SaveChangesAsync();
                    GetData();
                    await _dialogService.ShowMessageBox("", "完成", "OK");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
        }
        #endregion

        #region 圖檔設置
        /// <summary>
        /// Filters the image grid and is stamped on every link this page creates. ImageTypeChanged
        /// sets it and reloads the grid.
        /// </summary>
        protected int ImageType { get; set; }
        protected MudTable<NewsImage> table2;
        /// <summary>
        /// Row selected in the image grid. SaveOne2 writes its edited fields back.
        /// </summary>
        protected NewsImage selectedData2;
        /// <summary>
        /// Opens the multi-select file dialog for images. DataType 0 picks the news source type and
        /// any other value picks topic. Each chosen item becomes a NewsImage link whose
        /// ResourceImagesFilesId is the item's FolderId.
        /// </summary>
        protected async Task OpenImageDiag()
        {
            var FromType = 0;
            if (DataType == 0)
                FromType = (int)ImageFromType.news;
            else
                FromType = (int)ImageFromType.topic;

            var parameters = new DialogParameters();
            parameters["FileType"] = "image";
            parameters["FromType"] = FromType;
            parameters["IsMultiSelect"] = true;

            var dialog = _dialogService.Show<BrabeTia.Shares.Shared.FileDialog>("選擇圖片", parameters, new DialogOptions { CloseButton = true });


            var result = await dialog.Result;
            if (!result.Canceled)
            {
                var FoldersList = result.Data as List<BrabeTia.Models.WebSites.Folders>;


                using var context = new BrabeTia.Context.BrabeTiaContext(_dbOptions);
                // Highest existing SortBy for this article. Example: with a maximum of 30, three
                // picks get 40, 50 and 60. With no images the maximum reads 0, so they start at
                // 10.
                var sort = await _context.NewsImage.Where(e => e.NewsId == Id).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefaultAsync();
                var SortBy = sort + 10;
                // The article's NewsKey for the new links; the default value when the article has
                // not been saved.
                var img = await _context.News.Where(e => e.NewsId == Id).Select(e => e.NewsKey).FirstOrDefaultAsync();
                foreach (var e in FoldersList)
                {
                    context.NewsImage.Add(new NewsImage
                    {
                        ResourceImagesFilesId = e.FolderId,
                        NewsImageId = Guid.NewGuid(),
                        NewsKey = img,
                        ImageType = ImageType,
                        SortBy = SortBy,
                        NewsId = Id,
                    });

                    SortBy += 10;
                }
                await context.SaveChangesAsync();
            }

            // The grid reloads whether the dialog was confirmed or cancelled.
            await table2.ReloadServerData();

        }

        protected void ImageTypeChanged(int data)
        {
            ImageType = data;
            table2.ReloadServerData();
        }

        /// <summary>
        /// Returns an empty TableData while data is null. Otherwise it joins the article's links of
        /// the current ImageType to their file records, ordered by SortBy, and hands the query to
        /// ToMudTableDataAsync with the table state. Links whose file record is gone drop out of
        /// the inner join.
        /// </summary>
        protected async Task<TableData<NewsImage>> ServerReload(TableState state)
        {

            TableData<NewsImage> Quotes = new();
            if (data != null)
            {

                Quotes = await (
              from e in _context.NewsImage.Where(e => e.ImageType == ImageType)
              join c in _context.ResourceImagesFiles on e.ResourceImagesFilesId equals c.ResourceImagesFilesId
              where e.NewsId == Id
              orderby e.SortBy
              select new NewsImage
              {
                  // The projection carries file-record fields (Title, Alt, size and paths) on
                  // NewsImage, so the grid can show them and SaveOne2 can write Title and Alt
                  // back.
                  SortBy = e.SortBy,
                  Alt = c.Alt,
                  Height = c.Height,
                  LoadPath = c.LoadPath,
                  ResourceImagesFilesId = e.ResourceImagesFilesId,
                  Title = c.Title,
                  Width = c.Width,
                  Extenstion=c.Extenstion,
                  PureFileName = c.PureFileName,
                  PureLoadPath = c.PureLoadPath,
                  IsMain = e.IsMain,
                  NewsId = e.NewsId,
                   NewsKey=e.NewsKey,
                   NewsImageId= e.NewsImageId,
                    NewsImageKey=e.NewsImageKey,
                    ImageType = e.ImageType,

              }
               ).AsQueryable().ToMudTableDataAsync(state);
            }
            return Quotes;
        }
        /// <summary>
        /// Deletes the article link. The file record, the stored file and its "_1" thumbnail are
        /// deleted only when the file was uploaded for this article and no other link uses it.
        /// Errors are only logged, and the table reloads either way.
        /// </summary>
        protected void Delete2(NewsImage data)
        {
            try
            {

                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    // The file record is read before anything is deleted, so its SavePath and
                    // names stay available for removing the files on disk.
                    var mData = context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == data.ResourceImagesFilesId).FirstOrDefault();
                    context.NewsImage.Where(e => e.NewsImageKey == data.NewsImageKey).Delete();

                    // Checked after the link delete above, so Any finds only links from other
                    // articles or other image types.
                    if (mData != null && mData.NewsId == Id && !context.NewsImage.Any(e => e.ResourceImagesFilesId == data.ResourceImagesFilesId))
                    {
                        context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == data.ResourceImagesFilesId).Delete();
                        context.SaveChanges();
                        if (System.IO.File.Exists(mData.SavePath))
                        {
                            System.IO.File.Delete(mData.SavePath);
                        }


                        // Rebuilds the thumbnail path ProductUploadFiles wrote. Example: SavePath
                        // ending "images/news/photo.jpg", PureFileName "photo" and Extenstion
                        // "jpg" give "images/news/photo_1.jpg".
                        var oldImage2 = mData.SavePath;
                        var newImage2 = mData.PureFileName + "_1." + mData.Extenstion;

                        oldImage2 = oldImage2.Replace(mData.FileName, newImage2);
                        if (System.IO.File.Exists(oldImage2))
                        {
                            System.IO.File.Delete(oldImage2);
                        }
                    }
                    context.SaveChanges();

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
            finally
            {
                table2.ReloadServerData();
            }

        }




        /// <summary>
        /// Writes IsMain and SortBy to the link, and Title and Alt to the file record. The file
        /// record can be linked from several articles, so the new Title and Alt show for all of
        /// them.
        /// </summary>
        protected async Task SaveOne2(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTia.Context.BrabeTiaContext(_dbOptions))
            {

                var user = _userService.getCurrentUser();
                context.NewsImage.Where(e => e.NewsImageKey == selectedData2.NewsImageKey).Update(e =>
                new NewsImage
                {
                    IsMain = selectedData2.IsMain,
                    SortBy = selectedData2.SortBy,
                });
                context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == selectedData2.ResourceImagesFilesId).Update(e =>
                new ResourceImagesFiles
                {
                    Title = selectedData2.Title,
                    Alt = selectedData2.Alt,
                });

                await context.SaveChangesAsync();
            }
            await table2.ReloadServerData();
        }
        /// <summary>
        /// Takes up to 10 selected files. For each, the file is stored under the images/news
        /// folder, its size is read, a "_1" thumbnail is made, then the file record and a link to
        /// this article are saved. A duplicate file name ends the loop, keeping files already
        /// saved.
        /// </summary>
        protected async Task ProductUploadFiles(InputFileChangeEventArgs e)
        {
            try
            {

                var user = _userService.getCurrentUser();

                using var context = new BrabeTia.Context.BrabeTiaContext(_dbOptions);
                foreach (var file in e.GetMultipleFiles(10))
                {
                    var fileName = System.IO.Path.GetFileName(file.Name);
                    // File names must be unique across every ResourceImagesFiles row, not just
                    // this article's. The return leaves the method without the grid reload at its
                    // end.
                    if (context.ResourceImagesFiles.Count(e => e.FileName == fileName) > 0)
                    {
                        await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
                        return;
                    }
                    else
                    {
                        var resourceImagesFiles = new ResourceImagesFiles
                        {
                            ResourceImagesFilesId = Guid.NewGuid(),
                            LastUpdatedBy = user.UserInfoId,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdatedTime = DateTime.Now,
                            NewsId = Id,
                        };
                        var fileInfo = new System.IO.FileInfo(fileName);
                        // A file larger than Constants.MaxUploadSize throws while it is read, and
                        // the catch shows the failure box.
                        using var fileStream = file.OpenReadStream(maxAllowedSize: Constants.MaxUploadSize);
                        var ms = new System.IO.MemoryStream();
                        await fileStream.CopyToAsync(ms);
                        resourceImagesFiles.FileContent = ms.ToArray();
                        resourceImagesFiles.FileName = fileName;
                        fileStream.Close();
                        resourceImagesFiles.Extenstion = fileInfo.Extension.Replace(".", "");
                        resourceImagesFiles.ContentType = MimeUtility.GetMimeMapping(resourceImagesFiles.FileName);
                        // The pure name is the text before the first dot. Example: "a.b.jpg" gives
                        // "a" while Extenstion is "jpg", so the thumbnail becomes "a_1.jpg".
                        var pureFileName = resourceImagesFiles.FileName.Split('.')[0];
                        resourceImagesFiles.PureFileName = pureFileName;
                        resourceImagesFiles.PureLoadPath = resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/";

                        if (!System.IO.Directory.Exists(_webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/"))
                        {
                            System.IO.Directory.CreateDirectory(_webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/");
                        }
                        var savePath = _webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/" + resourceImagesFiles.FileName;
                        var saveFolderFull = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(_webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/"));
                        var savePathFull = System.IO.Path.GetFullPath(savePath);
                        // Rejects any name whose resolved full path does not sit directly in the
                        // images/news folder, before anything is written to disk.
                        if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ||
                            !string.Equals(System.IO.Path.GetDirectoryName(savePathFull), saveFolderFull, StringComparison.Ordinal))
                        {
                            throw new InvalidOperationException("Invalid file name: " + file.Name);
                        }
                        resourceImagesFiles.LoadPath = resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/" + resourceImagesFiles.FileName;
                        // Written first because SKBitmap.Decode and MakeThumbnail both read the
                        // file from disk.
                        System.IO.File.WriteAllBytes(savePath, resourceImagesFiles.FileContent);
                        using (var image = SKBitmap.Decode(new SKFileStream(savePath)))
                        {
                            resourceImagesFiles.Width = image.Width;
                            resourceImagesFiles.Height = image.Height;
                            // The thumbnail name pureFileName_1.Extenstion is the one Delete2
                            // rebuilds when removing files.
                            _imageService.MakeThumbnail(_webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/", resourceImagesFiles.FileName, 0.5f, _webHostEnvironment.WebRootPath + resourceImagesFiles.RealyPath + Constants.OtherPath + "images/news/", pureFileName + "_1." + resourceImagesFiles.Extenstion);
                            resourceImagesFiles.SavePath = savePath;


                            // The file record is saved before the link is added, so the link
                            // points at a row that exists.
                            context.ResourceImagesFiles.Add(resourceImagesFiles);
                            context.SaveChanges();

                            context.NewsImage.Add(new NewsImage
                            {
                                ResourceImagesFilesId = resourceImagesFiles.ResourceImagesFilesId,
                                NewsImageId = Guid.NewGuid(),
                                NewsId = Id,
                                NewsKey = data.NewsKey,
                                ImageType = ImageType,

                            });
                            context.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
            // Reached after a full upload or a caught error, but not after a duplicate-name
            // return.
            await table2.ReloadServerData();
        }


        #endregion

        #region 關鍵字

        protected string[] states = { };
        /// <summary>
        /// Needs the article saved first. value1 is added as a tag only when this article lacks
        /// that exact name, and the success box shows either way.
        /// </summary>
        protected async Task AddKeyWord()
        {
            using var _context = new BrabeTiaContext(_dbOptions);
            try
            {
                if (!_context.News.Where(e => e.NewsId == Id).Any())
                {
                    await _dialogService.ShowMessageBox("", "請先儲存主檔後再加入", "OK");
                    return;
                }
                var user = _userService.getCurrentUser();
                var mData = _context.News.Where(e => e.NewsId == Id).FirstOrDefault();
                if (_context.NewsDataTag.Where(e => e.NewsKey == mData.NewsKey && e.NewsDataTagName == value1).Count() <= 0)
                {
                    _context.NewsDataTag.Add(new NewsDataTag
                    {
                        NewsKey = mData.NewsKey,
                        NewsDataTagName = value1,
                    });

                }
                await _context.SaveChangesAsync();
                await table3.ReloadServerData();
                await _dialogService.ShowMessageBox("", "加入成功", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
        }

        /// <summary>
        /// The short delay keeps the method asynchronous for the autocomplete. Empty input returns
        /// all suggestions. Otherwise the match is a culture-invariant, case-insensitive substring:
        /// "abc" matches "xABCx".
        /// </summary>
        protected async Task<IEnumerable<string>> Search1(string value)
        {
            await Task.Delay(5);
            if (string.IsNullOrEmpty(value))
                return states;
            return states.Where(x => x.Contains(value, StringComparison.InvariantCultureIgnoreCase));
        }



        protected MudTable<NewsDataTag> table3;
        /// <summary>
        /// Returns an empty TableData while data is null. Otherwise it lists this article's tags by
        /// joining NewsDataTag to News on NewsKey and filtering by Id.
        /// </summary>
        protected async Task<TableData<NewsDataTag>> ServerReload2(TableState state)
        {
            TableData<NewsDataTag> Quotes = new();
            if (data != null)
            {

                Quotes = await (
              from e in _context.NewsDataTag
              join c in _context.News on e.NewsKey equals c.NewsKey
              where c.NewsId == Id
              select new NewsDataTag
              {
                  NewsDataTagKey = e.NewsDataTagKey,
                  NewsDataTagName = e.NewsDataTagName,
                  NewsKey = e.NewsKey,
              }
              ).AsQueryable().ToMudTableDataAsync(state);
            }
            return Quotes;
        }
        protected void Delete3(NewsDataTag data)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                // The batch delete runs at once. The grid is then reloaded to drop the row.
                context.NewsDataTag.Where(e => e.NewsDataTagKey == data.NewsDataTagKey).Delete();
                context.SaveChanges();
                table3.ReloadServerData();
            }
        }

        /// <summary>
        /// Text bound to the keyword autocomplete; AddKeyWord saves it as the tag name.
        /// </summary>
        protected string value1;
        protected bool resetValueOnEmptyText = false;
        protected bool coerceText = false;
        // The keyword list holds only keywords already used, so a new one is taken as typed.
        protected bool coerceValue = true;
        #endregion

        #region 推薦方案
        /// <summary>
        /// Lists the article's relations of RelationType 0, each joined to a Product by RelationId
        /// and named with its ProductName. Relations whose product no longer exists are left out by
        /// the join.
        /// </summary>
        protected async Task<TableData<NewsRelated>> NewsRelatedReload(TableState state)
        {
            TableData<NewsRelated> Quotes = new();
            if (data != null)
            {
                Quotes = await (
              from a in _context.NewsRelated.Where(e => e.NewsKey == data.NewsKey && e.RelationType == 0)
              join b in _context.Product on a.RelationId equals b.ProductId
              orderby a.SortBy
              select new NewsRelated
              {
                  NewsRelatedKey = a.NewsRelatedKey,
                  NewsKey = a.NewsKey,
                  RelationKey = a.RelationKey,
                  RelationName = b.ProductName,
                  SortBy = a.SortBy,
              }
               ).AsQueryable().ToMudTableDataAsync(state);
            }
            return Quotes;
        }

        /// <summary>
        /// Product class ids picked in the multi-select; AddRelated expands them into products.
        /// </summary>
        protected IEnumerable<Guid> RelatedClass { get; set; } = new HashSet<Guid>();
        protected MudTable<NewsRelated> NewsRelatedTable;
        /// <summary>
        /// Deletes one relation row by its key. Errors are only logged, and the grid reloads either
        /// way.
        /// </summary>
        protected void DeleteRelated(NewsRelated data)
        {
            try
            {

                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    context.NewsRelated.Where(e => e.NewsRelatedKey == data.NewsRelatedKey).Delete();

                    context.SaveChanges();

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
            finally
            {
                NewsRelatedTable.ReloadServerData();
            }
        }

        /// <summary>
        /// Expands each selected class into its products through ProductToClass. The join runs in
        /// memory against the rows read from that table. New products are appended after the
        /// existing relations.
        /// </summary>
        protected async Task AddRelated()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var resultdate = new List<NewsRelated>();
                var JoinResult = RelatedClass.Join(context.ProductToClass, a => a, b => b.ProductClassId, (a, b) => new NewsRelated
                {
                    NewsKey = data.NewsKey,
                    RelationId = b.ProductId,

                }).ToList();
                // Existing relations in descending SortBy order, so the first holds the maximum.
                // Example: a maximum of 40 gives 50, 60 and so on; with no relations the new ones
                // start at 10.
                var aData = context.NewsRelated.Where(e => e.NewsKey == data.NewsKey && e.RelationType == 0).OrderByDescending(e => e.SortBy).ToList();
                var startSort = aData.Select(e => e.SortBy).FirstOrDefault() + 10;
                foreach (var item in JoinResult)
                {
                    // Skips a product already related to the article, and one reached through more
                    // than one selected class, so each product is added once.
                    if (!aData.Where(e => e.RelationId == item.RelationId).Any() && !resultdate.Any(e => e.RelationId == item.RelationId))
                    {
                        item.SortBy = startSort;
                        resultdate.Add(item);
                        startSort = startSort + 10;
                    }
                }
                context.NewsRelated.AddRange(resultdate);
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox("", "完成", "OK");
                await NewsRelatedTable.ReloadServerData();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK", null, null, null);
            }
        }


        /// <summary>
        /// Maps each selected class id string to its name, each followed by a comma: classes "A"
        /// and "B" give "A,B,". First throws when an id has no class in productClass.
        /// </summary>
        protected string GetMultiSelectionText(List<string> selectedValues)
        {
            var result = "";
            foreach (var item in selectedValues)
            {
                result += productClass.Where(e => e.ProductClassId.ToString() == item).Select(e => e.ProductClassName).First() + ",";
            }
            return result;
        }

        protected NewsRelated selectedRelated { get; set; }
        /// <summary>
        /// Writes only SortBy of the selected relation, then reloads the grid. With nothing
        /// selected it does nothing.
        /// </summary>
        protected void SaveRelated()
        {
            if (selectedRelated != null)
            {
                _context.NewsRelated.Where(e => e.NewsRelatedKey == selectedRelated.NewsRelatedKey).Update(e => new NewsRelated
                {
                    SortBy = selectedRelated.SortBy,
                });
                NewsRelatedTable.ReloadServerData();
            }

        }
        #endregion
    }
}
