/*
 * Backs a Blazor page for browsing one folder tree and the image, document or media files stored
 * in it, with FileType choosing which tables, directory and script calls are used. The current
 * folder lives in pfolder (null is the root), and GetFolders rebuilds the shared `folders` list
 * from it and SearchString: child folders first, then files mapped into Folders objects. Uploads
 * write each file under the web root and add a row, deletes remove both the row and the file on
 * disk, and moves give the files in selectedFolders a new FolderKey picked from a cascader tree.
 * New folders are limited in depth by CountFolderLevel against imageManage.MaxFolderSize, so
 * OnInitialized must load imageManage before any folder is saved.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using BlazorContextMenu;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MimeMapping;
using MudBlazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Web;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps
{
    /// <summary>
    /// Page logic for the folder browser; the database contexts, dialog, user, JS and settings
    /// services it calls are inherited from BaseComponent.
    /// </summary>
    public class TinymceFoldersBase : BaseComponent
    {
        /// <summary>
        /// Expected to be "image", "file" or "media"; every switch branches on it, and folders are
        /// filtered by FolderType == FileType, so each kind has its own tree. With the default ""
        /// no switch case matches, so no files are listed, uploaded or selected.
        /// </summary>
        [Parameter]
        public string FileType { get; set; } = "";

        [Parameter]
        public string FromType { get; set; } = "0";

        protected MudForm form;
        protected bool success;
        protected string[] errors = Array.Empty<string>();
        /// <summary>
        /// True while the folder create/edit dialog is shown; AddOnclick, OnEditClick and
        /// EditOnClick set it, OnSend, OnCancel, ReturnRoot and Upper clear it.
        /// </summary>
        protected bool open;
        /// <summary>
        /// Filled once in OnInitialized from the common service.
        /// </summary>
        protected List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();
        /// <summary>
        /// Mixed listing: real folder rows keep their stored ListType, file rows are built in
        /// GetFolders with ListType file, their own table key in FolderKey, their Guid in FolderId
        /// and the owning folder key in PFoldersKey.
        /// </summary>
        protected List<Folders> folders { get; set; } = new List<Folders>();
        /// <summary>
        /// The item the dialog edits; a FolderKey of 0 tells OnSend to insert a new folder instead
        /// of updating one.
        /// </summary>
        protected Folders selected;

        [Inject]
        private ILogger<TinymceFoldersBase> _logger { get; set; }

        /// <summary>
        /// Folder currently shown; null means the root, where folders have PFoldersKey 0 and files
        /// FolderKey 0 or less.
        /// </summary>
        protected Folders pfolder;
        /// <summary>
        /// Substring filter on folder and file names, applied with SQL LIKE when GetFolders runs.
        /// </summary>
        protected string SearchString { get; set; } = "";
        protected InputFile test;

        /// <summary>
        /// Set by FoldersUploadFiles before an upload and cleared at the end of each upload method.
        /// </summary>
        protected bool OpenProgress;

        /// <summary>
        /// Items ticked for moving, keyed by FolderKey; for file rows that is the table key that
        /// OnClickMove joins on. GetFolders clears it, because its keys only describe the listing
        /// they came from.
        /// </summary>
        protected Dictionary<int, Folders> selectedFolders = new();

        protected bool openMove;

        /// <summary>
        /// Target folder key for a move; 0 matches the "0" placeholder option and means nothing was
        /// chosen.
        /// </summary>
        protected int MoveFolderKey;

        protected List<CascaderItem> MediaFolders { get; set; } = new List<CascaderItem>();

        /// <summary>
        /// Settings read in OnInitialized; MaxFolderSize caps folder depth in OnSend and
        /// CountFolderLevel.
        /// </summary>
        protected ImageManage imageManage { get; set; }


        /// <summary>
        /// Loads the settings and breadcrumbs, then builds the root listing, since pfolder is still
        /// null here.
        /// </summary>
        protected override void OnInitialized()
        {
            imageManage = _settingService.GetImageManage();
            items = _commonService.GetBreadcrumbItem(81);

            GetFolders();
            base.OnInitialized();
        }

        /// <summary>
        /// Context-menu delete. A folder row is removed with a Z.EntityFramework.Plus batch Delete,
        /// which runs at once in the database; for a file row the table is picked by FileType, the
        /// file on disk is removed if it exists, and then its row is deleted. Any FileType other
        /// than "file" or "media" falls to the image table.
        /// </summary>
        protected void DelOnClick(ItemClickEventArgs e)
        {
            Folders folder = e.Data as Folders;
            if (folder.ListType == (int)MediaFolderType.folder)
            {
                using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                {
                    _context.Folders.Where(e => e.FolderKey == folder.FolderKey).Delete();
                    _context.SaveChanges();
                }
            }
            else if (FileType == "file")
            {
                using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                {
                    // The item's FolderKey holds the ResourceFiles key here, because GetFolders
                    // maps file rows that way.
                    ResourceFiles fileSingle = _context.ResourceFiles.Where(e => e.ResourceFilesKey == folder.FolderKey).FirstOrDefault();
                    if (fileSingle != null)
                    {
                        if (System.IO.File.Exists(fileSingle.SavePath))
                            System.IO.File.Delete(fileSingle.SavePath);

                        _context.ResourceFiles.Where(e => e.ResourceFilesKey == folder.FolderKey).Delete();
                    }

                    // The batch Delete has already run, so this save has nothing tracked to write.
                    _context.SaveChanges();
                }
            }
            else if (FileType == "media")
            {
                using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                {
                    ResourceMediaFiles fileSingle = _context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesKey == folder.FolderKey).FirstOrDefault();
                    if (fileSingle != null)
                    {
                        if (System.IO.File.Exists(fileSingle.SavePath))
                            System.IO.File.Delete(fileSingle.SavePath);

                        _context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesKey == folder.FolderKey).Delete();
                    }

                    _context.SaveChanges();
                }
            }
            else
            {
                using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                {
                    ResourceImagesFiles fileSingle = _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == folder.FolderKey).FirstOrDefault();
                    if (fileSingle != null)
                    {
                        if (System.IO.File.Exists(fileSingle.SavePath))
                            System.IO.File.Delete(fileSingle.SavePath);

                        _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == folder.FolderKey).Delete();
                    }

                    _context.SaveChanges();
                }
            }
            // Updates the in-memory listing directly instead of reloading, and drops the edit
            // selection.
            folders.Remove(folder);
            selected = null;
            StateHasChanged();
        }

        /// <summary>
        /// Opens a folder from the context menu: making it the current folder and reloading lists
        /// its children.
        /// </summary>
        protected void ViewFolder(ItemClickEventArgs e)
        {
            Folders folder = e.Data as Folders;
            pfolder = folder;
            GetFolders();
            StateHasChanged();
        }

        /// <summary>
        /// Same as ViewFolder, but called with the item itself instead of menu event data.
        /// </summary>
        protected void ViewFolder2(Folders data)
        {
            pfolder = data;
            GetFolders();
            StateHasChanged();
        }

        /// <summary>
        /// Asks page script to click the element with the given id; the returned task is not
        /// awaited.
        /// </summary>
        protected void UploadFile()
        {
            _jSRuntime.InvokeVoidAsync("TriggerClick", "folderileInput");
        }

        /// <summary>
        /// Runs an immediate batch update that sets FolderName, matched by FolderId, to the name
        /// the item already holds, then opens the dialog; edits typed in the dialog are saved later
        /// by OnSend.
        /// </summary>
        protected void EditOnClick(ItemClickEventArgs e)
        {
            UserInfo user = _userService.getCurrentUser();
            selected = e.Data as Folders;
            using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
            {
                _context.Folders.Where(e => e.FolderId == selected.FolderId)
                .Update(e => new Folders
                {
                    FolderName = selected.FolderName
                });
                _context.SaveChanges();
            }
            open = true;
            StateHasChanged();
        }

        /// <summary>
        /// Goes back to the root listing and closes any open dialog.
        /// </summary>
        protected void ReturnRoot(ItemClickEventArgs e)
        {
            pfolder = null;
            GetFolders();
            open = false;
            StateHasChanged();
        }

        /// <summary>
        /// Moves one level up by looking up the parent through PFoldersKey. For a top-level folder
        /// PFoldersKey is 0, no folder has key 0, FirstOrDefault returns null, and the view falls
        /// back to the root.
        /// </summary>
        protected void Upper(ItemClickEventArgs e)
        {
            if (pfolder != null)
                this.pfolder = _context.Folders.Where(e => e.FolderKey == pfolder.PFoldersKey).FirstOrDefault();
            GetFolders();
            open = false;
            StateHasChanged();
        }

        /// <summary>
        /// Same as Upper, but callable without menu event data.
        /// </summary>
        protected void GoUpper()
        {
            if (pfolder != null)
                pfolder = _context.Folders.Where(e => e.FolderKey == pfolder.PFoldersKey).FirstOrDefault();
            GetFolders();
            open = false;
            StateHasChanged();
        }

        /// <summary>
        /// Saves the dialog. An existing folder gets its name and audit fields updated; a new
        /// folder is created under the current folder for this FileType once the depth check
        /// passes; a file row only has LastUpdatedTime and LastUpdatedBy written. Requires
        /// `selected` to be set, which AddOnclick or OnEditClick do first.
        /// </summary>
        protected void OnSend()
        {
            var user = _userService.getCurrentUser();
            using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
            {
                // 0 marks a root-level parent, which GetFolders reads as PFoldersKey == 0.
                int pfolderKey = 0;
                if (pfolder != null)
                {
                    pfolderKey = pfolder.FolderKey;
                }
                if (selected.ListType == (int)MediaFolderType.folder)
                {
                    // FolderKey 0 means the item came from AddOnclick and was never stored.
                    if (selected.FolderKey != 0)
                    {
                        _context.Folders.Where(e => e.FolderKey == selected.FolderKey)
                       .Update(e => new Folders
                       {
                           FolderName = selected.FolderName,
                           LastUpdatedBy = user.UserInfoId,
                           LastUpdatedTime = DateTime.Now,
                       });
                    }
                    else
                    {
                        Folders fav = new Folders()
                        {
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = DateTime.Now,
                            FolderId = Guid.NewGuid(),
                            FolderName = selected.FolderName,
                            PFoldersKey = pfolderKey,
                            FolderType = FileType,
                        };
                        // Folders made at the root need no depth check; only nested ones walk up
                        // the parent chain.
                        if (pfolderKey > 0)
                        {
                            // Loads every folder of this kind once, so CountFolderLevel can follow
                            // parents in memory.
                            List<Folders> SourceFolder = _context.Folders.Where(e => e.FolderType == FileType).ToList();
                            // The parent counts as level 1. With MaxFolderSize 3 and a chain
                            // C→B→A→root, adding under C visits C (1), B (2), then A at level 3
                            // and returns false; adding under B reaches key 0 at level 3 and
                            // returns true.
                            if (!CountFolderLevel(SourceFolder, pfolderKey, 1))
                            {
                                var nummm = imageManage.MaxFolderSize;
                                // Shows the maximum depth and returns before Add and SaveChanges,
                                // so nothing is inserted and the dialog stays open.
                                _dialogService.ShowMessageBox("", $"目錄最多{nummm}層", "OK");
                                return;
                            }
                        }
                        // Only tracked here; the insert happens at SaveChanges below.
                        _context.Folders.Add(fav);
                        selected = fav;
                    }
                }
                else
                {
                    // The file branches first check that the row exists, so a missing row updates
                    // nothing; the batch Update then runs at once.
                    switch (FileType)
                    {
                        case "file":
                            if (_context.ResourceFiles.Where(e => e.ResourceFilesKey == selected.FolderKey).FirstOrDefault() != null)
                                _context.ResourceFiles.Where(e => e.ResourceFilesKey == selected.FolderKey)
                             .Update(_ => new ResourceFiles()
                             {
                                 LastUpdatedTime = DateTime.Now,
                                 LastUpdatedBy = user.UserInfoId
                             });
                            break;
                        case "media":
                            if (_context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesKey == selected.FolderKey).FirstOrDefault() != null)
                                _context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesKey == selected.FolderKey)
                             .Update(_ => new ResourceMediaFiles()
                             {
                                 LastUpdatedTime = DateTime.Now,
                                 LastUpdatedBy = user.UserInfoId
                             });
                            break;
                        case "image":
                            if (_context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == selected.FolderKey).FirstOrDefault() != null)
                            {
                                _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == selected.FolderKey)
                               .Update(e => new ResourceImagesFiles
                               {
                                   LastUpdatedTime = DateTime.Now,
                                   LastUpdatedBy = user.UserInfoId
                               });
                            }
                            break;
                    }
                }

                // Persists a folder added above; the batch updates have already run by this point.
                _context.SaveChanges();
            }
            open = false;
            GetFolders();
            StateHasChanged();
            // Cleared after the re-render is requested, ending the edit session.
            selected = null;
        }

        /// <summary>
        /// Walks up the parent chain one folder per call, returning true once key 0 (the root) is
        /// reached and false if Level reaches MaxFolderSize first. A key missing from SourceFolder
        /// gives a parent of 0 and counts as the root. When MaxFolderSize is 0 or less, Level never
        /// equals it and only the root ends the walk.
        /// </summary>
        protected bool CountFolderLevel(List<Folders> SourceFolder, int pFolderKey, int Level)
        {
            if (pFolderKey != 0)
            {
                if (Level == imageManage.MaxFolderSize)
                    return false;
            }
            else
            {
                return true;
            }

            Level++;
            // FirstOrDefault on an int projection yields 0 when no folder matches.
            var nowdata = SourceFolder.Where(e => e.FolderKey == pFolderKey).Select(e => e.PFoldersKey).FirstOrDefault();

            return CountFolderLevel(SourceFolder, nowdata, Level);
        }

        /// <summary>
        /// Closes the dialog without saving; GetFolders is not called, so the listing is not
        /// reloaded.
        /// </summary>
        protected void OnCancel()
        {
            open = false;
            StateHasChanged();
            selected = null;
        }

        /// <summary>
        /// Starts a new folder: FolderKey is left at 0 so OnSend takes the insert path, and a fresh
        /// Guid is assigned up front.
        /// </summary>
        protected void AddOnclick()
        {
            selected = new Folders()
            {
                FolderId = Guid.NewGuid()
            };
            open = true;
            StateHasChanged();
        }

        /// <summary>
        /// Rebuilds `folders` for the current folder, FileType and SearchString. Folder rows come
        /// first, sorted by name; files of the current kind follow, newest first with ties broken
        /// by name. All three file queries are composed, but they are deferred, so only the one in
        /// the matching switch case is sent to the database.
        /// </summary>
        protected void GetFolders()
        {
            selectedFolders.Clear();
            // A short-lived context from the factory, disposed once the listing is read.
            using (var _context = _dbContextFactory.CreateDbContext())
            {
                var folderQuery = _context.Folders.Where(a => a.FolderType == FileType).OrderBy(a => a.FolderName).AsQueryable();
                var resFiles = _context.ResourceImagesFiles.AsQueryable();
                var resFiles2 = _context.ResourceFiles.AsQueryable();
                var resFiles3 = _context.ResourceMediaFiles.AsQueryable();
                if (pfolder != null)
                {
                    folderQuery = folderQuery.Where(e => e.PFoldersKey == pfolder.FolderKey);
                    resFiles = resFiles.Where(e => e.FolderKey == pfolder.FolderKey);
                    resFiles2 = resFiles2.Where(e => e.FolderKey == pfolder.FolderKey);
                    resFiles3 = resFiles3.Where(e => e.FolderKey == pfolder.FolderKey);
                }
                else
                {
                    // Root files are those with FolderKey 0 or less; uploads at the root store 0.
                    resFiles = resFiles.Where(e => e.FolderKey <= 0);
                    resFiles2 = resFiles2.Where(e => e.FolderKey <= 0);
                    resFiles3 = resFiles3.Where(e => e.FolderKey <= 0);
                    folderQuery = folderQuery.Where(e => e.PFoldersKey == 0);
                }
                if (!string.IsNullOrEmpty(this.SearchString))
                {
                    // The search text goes straight into the LIKE pattern, so % or _ typed by the
                    // user act as wildcards.
                    resFiles = resFiles.Where(e => EF.Functions.Like(e.FileName, "%"+ this.SearchString+ "%"));
                    resFiles2 = resFiles2.Where(e => EF.Functions.Like(e.FileName, "%" + this.SearchString + "%"));
                    resFiles3 = resFiles3.Where(e => EF.Functions.Like(e.FileName, "%" + this.SearchString + "%"));
                    folderQuery = folderQuery.Where(e => EF.Functions.Like(e.FolderName, "%" + this.SearchString + "%"));
                }
                // Folder rows are read here before any file rows are appended, which puts folders
                // ahead of files.
                folders = folderQuery.ToList();

                switch (FileType)
                {
                    case "image":
                        // Image rows carry Alt, Width and Height, which Select later passes to
                        // page script.
                        resFiles
                            .OrderByDescending(a => a.CreatedTime)
                            .ThenBy(a => a.FileName)
                            .Select(a => new Folders()
                            {
                                ListType = (int)MediaFolderType.file,
                                FolderId = a.ResourceImagesFilesId,
                                FolderKey = a.ResourceImagesFilesKey,
                                PFoldersKey = a.FolderKey,
                                FileName = a.FileName,
                                ContentType = a.ContentType,
                                Extenstion = a.Extenstion,
                                LoadPath = a.LoadPath,
                                RealPath = a.RealyPath,
                                CreatedTime = a.CreatedTime,
                                Alt = a.Alt,
                                Width = a.Width,
                                Height = a.Height
                            }).ToList().ForEach(folder =>
                            {
                                folders.Add(folder);
                            });

                        break;
                    case "file":

                        // Document rows have no Alt of their own, so the file name is used as Alt.
                        resFiles2
                            .OrderByDescending(a => a.CreatedTime)
                            .ThenBy(a => a.FileName)
                            .Select(a => new Folders()
                            {
                                ListType = (int)MediaFolderType.file,
                                FolderId = a.ResourceFilesId,
                                FolderKey = a.ResourceFilesKey,
                                PFoldersKey = a.FolderKey,
                                FileName = a.FileName,
                                ContentType = a.ContentType,
                                Extenstion = a.Extenstion,
                                LoadPath = a.LoadPath,
                                RealPath = a.RealyPath,
                                CreatedTime = a.CreatedTime,
                                Alt = a.FileName
                            }).ToList().ForEach(folder =>
                            {
                                folders.Add(folder);
                            });
                        break;
                    case "media":
                        // Media rows set no Alt; Select passes only LoadPath for media.
                        resFiles3
                            .OrderByDescending(a => a.CreatedTime)
                            .ThenBy(a => a.FileName)
                            .Select(a => new Folders()
                            {
                                ListType = (int)MediaFolderType.file,
                                FolderId = a.ResourceMediaFilesId,
                                FolderKey = a.ResourceMediaFilesKey,
                                PFoldersKey = a.FolderKey,
                                FileName = a.FileName,
                                ContentType = a.ContentType,
                                Extenstion = a.Extenstion,
                                LoadPath = a.LoadPath,
                                RealPath = a.RealyPath,
                                CreatedTime = a.CreatedTime,
                            }).ToList().ForEach(folder =>
                            {
                                folders.Add(folder);
                            });
                        break;

                }

            }
        }

        /// <summary>
        /// Entry point for the file input. More than 10 files are refused before any is read,
        /// because GetMultipleFiles(10) throws when there are more files than its limit. The upload
        /// method is picked by FileType; with any other value nothing is uploaded and OpenProgress
        /// stays true.
        /// </summary>
        protected async Task FoldersUploadFiles(InputFileChangeEventArgs e)
        {
            int maxFileLimit = 10;
            if (e.FileCount > maxFileLimit)
            {
                await _dialogService.ShowMessageBox(
                    "Error",
                    $"最多僅可以上傳{maxFileLimit}個檔案!!!!",
                    "OK");
                return;
            }
            OpenProgress = true;
            switch (FileType)
            {
                case "media":
                    await UploadMedias(e.GetMultipleFiles(10));
                    break;
                case "file":
                    await UploadFiles(e.GetMultipleFiles(10));
                    break;
                case "image":
                    await UploadImages(e.GetMultipleFiles(10));
                    break;
            }
            // Reloads so the new files show in the current folder.
            GetFolders();
        }

        /// <summary>
        /// Stores each chosen document under the "others/" directory and adds a ResourceFiles row
        /// for it. Each file is checked, read, written and saved on its own, so one failure is
        /// reported and skipped without stopping the rest of the batch.
        /// </summary>
        protected async Task UploadFiles(IReadOnlyList<IBrowserFile> files)
        {
            var user = _userService.getCurrentUser();
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                foreach (var file in files)
                {
                    // Rejects names carrying directory parts, so the save path built below stays
                    // inside the target directory.
                    if (!IsPlainFileName(file.Name))
                    {
                        await _dialogService.ShowMessageBox("", "上傳失敗", "OK");
                        continue;
                    }
                    // Names must be unique across the whole table, not per folder, because every
                    // document shares one directory on disk.
                    if (context.ResourceFiles.Where(e => e.FileName == file.Name).Count() > 0)
                    {
                        await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
                        continue;
                    }
                    // Failures anywhere in the try block are kept here, then logged and reported
                    // after it, and the loop moves on to the next file.
                    Exception exp = null;
                    try
                    {
                        var data = new ResourceFiles()
                        {
                            ResourceFilesId = Guid.NewGuid(),
                            LastUpdatedBy = user.UserInfoId,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdatedTime = DateTime.Now
                        };
                        var fileInfo = new FileInfo(file.Name);
                        Stream stream;
                        try
                        {
                            // OpenReadStream throws when the file is larger than MaxUploadSize;
                            // the catch reports that and skips the file.
                            stream = file.OpenReadStream(Common.Constants.MaxUploadSize);
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(ex.Message);
                            await _dialogService.ShowMessageBox(
                                "Error",
                                "檔案限制大小為4MB，請壓縮檔案大小後再上傳(" + file.Name + ")",
                                "OK");
                            continue;
                        }
                        // The whole file is buffered in memory, kept in FileContent and also
                        // written to disk below.
                        var ms = new MemoryStream();
                        await stream.CopyToAsync(ms);
                        data.FileContent = ms.ToArray();
                        // The file goes into the current folder, or gets key 0 at the root so the
                        // root filter in GetFolders finds it.
                        if (pfolder != null)
                        {
                            data.FolderKey = pfolder.FolderKey;
                        }
                        else
                        {
                            data.FolderKey = 0;
                        }
                        data.FileName = file.Name;
                        // Keeps the text before the first dot: "report.v2.pdf" gives "report",
                        // while the Extension below gives "pdf".
                        data.PureFileName = data.FileName.Split(".")[0];

                        stream.Close();

                        data.Extenstion = fileInfo.Extension.Replace(".", "");
                        // The MIME type is looked up from the file name's extension via
                        // MimeMapping.
                        data.ContentType = MimeUtility.GetMimeMapping(data.FileName);
                        // Paths are plain concatenations of WebRootPath, RealyPath, OtherPath and
                        // a subfolder; no separators are added between them.
                        if (!Directory.Exists(_webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "others/"))
                            Directory.CreateDirectory(_webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "others/");

                        string savepath = _webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "others/" + data.FileName;
                        // LoadPath is the same location without the web root; Select hands it to
                        // page script.
                        data.LoadPath = data.RealyPath + Common.Constants.OtherPath + "others/" + data.FileName;
                        data.PureLoadPath = data.RealyPath + Common.Constants.OtherPath + "others/";
                        // The file is written to disk before its row is saved.
                        System.IO.File.WriteAllBytes(savepath, data.FileContent);
                        data.SavePath = savepath;


                        context.ResourceFiles.Add(data);
                        // Saved per file, so earlier uploads stay stored if a later one fails.
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        exp = ex;
                    }
                    if (exp != null)
                    {
                        Log.Error(exp, "");
                        await _dialogService.ShowMessageBox("", "上傳失敗", "OK");
                    }
                }

                OpenProgress = false;
            }
        }

        /// <summary>
        /// Same flow as UploadFiles, but into "images/" and the ResourceImagesFiles table. There is
        /// no try around the copy, write and save, so an exception there leaves the method and ends
        /// the remaining batch.
        /// </summary>
        protected async Task UploadImages(IReadOnlyList<IBrowserFile> files)
        {
            var user = _userService.getCurrentUser();
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                foreach (var file in files)
                {
                    if (!IsPlainFileName(file.Name))
                    {
                        await _dialogService.ShowMessageBox("", "上傳失敗", "OK");
                        continue;
                    }
                    // Image names must be unique across the table, since all images share one
                    // directory.
                    if (context.ResourceImagesFiles.Where(e => e.FileName == file.Name).Count() > 0)
                    {
                        await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
                        continue;

                    }
                    var data = new ResourceImagesFiles()
                    {
                        ResourceImagesFilesId = Guid.NewGuid(),
                        LastUpdatedBy = user.UserInfoId,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedTime = DateTime.Now
                    };
                    var fileInfo = new FileInfo(file.Name);
                    Stream stream;
                    try
                    {
                        // Throws for files larger than MaxUploadSize; the catch reports it and
                        // skips the file.
                        stream = file.OpenReadStream(Common.Constants.MaxUploadSize);
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Error(e.Message);
                        await _dialogService.ShowMessageBox(
                            "Error",
                            "檔案限制大小為4MB，請壓縮檔案大小後再上傳(" + file.Name + ")",
                            "OK");
                        continue;
                    }
                    var ms = new MemoryStream();
                    await stream.CopyToAsync(ms);
                    data.FileContent = ms.ToArray();
                    if (pfolder != null)
                    {
                        data.FolderKey = pfolder.FolderKey;
                    }
                    else
                    {
                        data.FolderKey = 0;
                    }

                    data.FileName = file.Name;
                    // Text before the first dot, e.g. "logo.dark.png" gives "logo".
                    data.PureFileName = data.FileName.Split(".")[0];

                    stream.Close();

                    data.Extenstion = fileInfo.Extension.Replace(".", "");
                    data.ContentType = MimeUtility.GetMimeMapping(data.FileName);
                    string savepath = _webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "images/" + data.FileName;
                    if (!Directory.Exists(_webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "images/"))
                        Directory.CreateDirectory(
                            _webHostEnvironment.WebRootPath + data.RealyPath +
                            Common.Constants.OtherPath + "images/");
                    data.LoadPath = data.RealyPath + Common.Constants.OtherPath + "images/" + data.FileName;
                    data.PureLoadPath = data.RealyPath + Common.Constants.OtherPath + "images/";
                    // Writes to disk, then adds and saves the row for this file alone.
                    System.IO.File.WriteAllBytes(savepath, data.FileContent);
                    data.SavePath = savepath;

                    context.ResourceImagesFiles.Add(data);
                    context.SaveChanges();
                }

                OpenProgress = false;
            }
        }

        /// <summary>
        /// Same flow as UploadImages, storing files under "medias/" and in ResourceMediaFiles,
        /// again with no try around the write and save.
        /// </summary>
        protected async Task UploadMedias(IReadOnlyList<IBrowserFile> files)
        {
            var user = _userService.getCurrentUser();
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                foreach (var file in files)
                {
                    if (!IsPlainFileName(file.Name))
                    {
                        await _dialogService.ShowMessageBox("", "上傳失敗", "OK");
                        continue;
                    }
                    if (context.ResourceMediaFiles.Where(e => e.FileName == file.Name).Count() > 0)
                    {
                        await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
                        continue;
                    }
                    var data = new ResourceMediaFiles()
                    {
                        ResourceMediaFilesId = Guid.NewGuid(),
                        LastUpdatedBy = user.UserInfoId,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedTime = DateTime.Now
                    };
                    var fileInfo = new FileInfo(file.Name);
                    Stream stream;
                    try
                    {
                        // Files larger than MaxUploadSize fail here and are reported and skipped.
                        stream = file.OpenReadStream(Common.Constants.MaxUploadSize);
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex.Message);
                        await _dialogService.ShowMessageBox(
                        "Error",
                          "檔案限制大小為4MB，請壓縮檔案大小後再上傳(" + file.Name + ")",
                        "OK");
                        continue;
                    }
                    var ms = new MemoryStream();
                    await stream.CopyToAsync(ms);
                    data.FileContent = ms.ToArray();
                    if (pfolder != null)
                    {
                        data.FolderKey = pfolder.FolderKey;
                    }
                    else
                    {
                        data.FolderKey = 0;
                    }

                    data.FileName = file.Name;
                    data.PureFileName = data.FileName.Split(".")[0];

                    stream.Close();

                    data.Extenstion = fileInfo.Extension.Replace(".", "");
                    data.ContentType = MimeUtility.GetMimeMapping(data.FileName);
                    string savepath = _webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "medias/" + data.FileName;
                    if (!Directory.Exists(_webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "medias/"))
                        Directory.CreateDirectory(_webHostEnvironment.WebRootPath + data.RealyPath + Common.Constants.OtherPath + "medias/");

                    data.LoadPath = data.RealyPath + Common.Constants.OtherPath + "medias/" + data.FileName;
                    data.PureLoadPath = data.RealyPath + Common.Constants.OtherPath + "medias/";
                    // Written before the row is added and saved.
                    System.IO.File.WriteAllBytes(savepath, data.FileContent);
                    data.SavePath = savepath;


                    context.ResourceMediaFiles.Add(data);
                    context.SaveChanges();
                }

                OpenProgress = false;
            }
        }

        /// <summary>
        /// Opens the dialog on the listed object itself, so typing in the dialog changes the item
        /// shown in the list.
        /// </summary>
        protected void OnEditClick(Folders item)
        {
            UserInfo user = _userService.getCurrentUser();
            selected = item;
            open = true;
            StateHasChanged();
        }

        /// <summary>
        /// Passes the chosen item to page script; the arguments differ by kind: media gets LoadPath
        /// twice and an empty string, documents get LoadPath and the file name twice, images get
        /// LoadPath, Alt, height and width.
        /// </summary>
        protected async Task Select(Folders item)
        {
            switch (FileType)
            {
                case "media":
                    await _jSRuntime.InvokeVoidAsync("SelectMediaJS", item.LoadPath, item.LoadPath, "");
                    break;
                case "file":
                    await _jSRuntime.InvokeVoidAsync("SelectFileJS", item.LoadPath, item.Alt, item.Alt);
                    break;
                case "image":
                    await _jSRuntime.InvokeVoidAsync("SelectImgJS", item.LoadPath, item.Alt, item.Height, item.Width);
                    break;
            }
        }

        /// <summary>
        /// Deletes one item after confirmation. A folder row (ListType 0) is refused while it has
        /// subfolders or, for the current FileType, files in it. Files are found by FolderId, the
        /// resource Guid set by GetFolders; the row is batch-deleted and then its file on disk is
        /// removed if one is recorded and exists.
        /// </summary>
        protected async Task Delete(Folders data)
        {
            BrabeTiaContext _context = _dbContextFactory.CreateDbContext();

            // These checks run before the confirmation dialog, so a refused delete never asks the
            // user.
            if (data.ListType == 0)
            {
                var queryFolder = _context.Folders.Where(e => e.PFoldersKey == data.FolderKey).Any();
                if (queryFolder)
                {
                    await _dialogService.ShowMessageBox(
                    "Error",
                    "底下有文件夾無法刪除",
                    "OK");
                    return;
                }

                switch (FileType)
                {
                    case "media":
                        if (_context.ResourceMediaFiles.Where(e => e.FolderKey == data.FolderKey).Any())
                        {
                            await _dialogService.ShowMessageBox(
                            "Error",
                                "底下有文件無法刪除",
                             "OK");
                            return;
                        }
                        break;
                    case "file":
                        if (_context.ResourceFiles.Where(e => e.FolderKey == data.FolderKey).Any())
                        {
                            await _dialogService.ShowMessageBox(
                            "Error",
                                "底下有文件無法刪除",
                             "OK");
                            return;
                        }
                        break;
                    case "image":
                        if (_context.ResourceImagesFiles.Where(e => e.FolderKey == data.FolderKey).Any())
                        {
                            await _dialogService.ShowMessageBox(
                                "Error",
                                "底下有圖片無法刪除",
                                "OK");
                            return;
                        }
                        break;
                }
            }
            // Returns without changes if the user cancels the confirmation.
            IDialogReference dialog = _dialogService.Show<DeleteConfirmDialog>();
            var res = await dialog.Result;
            if (res.Canceled)
                return;

            if (data.ListType == 0)
            {
                // A key of 0 is never stored, so nothing is deleted for it.
                if (data.FolderKey != 0)
                    _context.Folders.Where(e => e.FolderKey == data.FolderKey).Delete();
            }
            else
            {
                // Any FileType other than "image" or "media" falls to the documents table.
                if (FileType == "image")
                {
                    var _img = _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == data.FolderId).FirstOrDefault();
                    _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == data.FolderId).Delete();
                    if (!string.IsNullOrEmpty(_img.SavePath))
                    {
                        if (System.IO.File.Exists(_img.SavePath))
                        {
                            System.IO.File.Delete(_img.SavePath);
                        }
                    }

                }
                else if (FileType == "media")
                {
                    var _media = _context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesId == data.FolderId).FirstOrDefault();
                    _context.ResourceMediaFiles.Where(e => e.ResourceMediaFilesId == data.FolderId).Delete();
                    if (!string.IsNullOrEmpty(_media.SavePath))
                    {
                        if (System.IO.File.Exists(_media.SavePath))
                        {
                            System.IO.File.Delete(_media.SavePath);
                        }
                    }
                }
                else
                {
                    var _file = _context.ResourceFiles.Where(e => e.ResourceFilesId == data.FolderId).FirstOrDefault();
                    _context.ResourceFiles.Where(e => e.ResourceFilesId == data.FolderId).Delete();
                    if (!string.IsNullOrEmpty(_file.SavePath))
                    {
                        if (System.IO.File.Exists(_file.SavePath))
                        {
                            System.IO.File.Delete(_file.SavePath);
                        }
                    }
                }
            }

            // The batch deletes have already run; the listing is then reloaded.
            await _context.SaveChangesAsync();
            GetFolders();
        }

        /// <summary>
        /// Checkbox handler for the move selection. Dictionary.Add throws if the same key is ticked
        /// twice without being removed; removing an absent key does nothing.
        /// </summary>
        protected void OnChanged(Folders item, bool value, bool isChangeState = false)
        {
            if (value)
            {
                selectedFolders.Add(item.FolderKey, item);
            }
            else
            {
                selectedFolders.Remove(item.FolderKey);
            }

            if (isChangeState)
                StateHasChanged();
        }

        /// <summary>
        /// Resets the move target to the placeholder and rebuilds the folder tree before the move
        /// dialog opens.
        /// </summary>
        protected void MoveFolder()
        {
            MoveFolderKey = 0;
            MediaFolders.Clear();
            MediaFolders = GetFolderOptions();
            openMove = true;
            StateHasChanged();
        }

        /// <summary>
        /// Moves the ticked files to MoveFolderKey. Only the file table for the current FileType is
        /// updated, so folder rows are never moved. The join runs in memory because the outer
        /// sequence is the dictionary, which loads the whole table and keeps only rows whose key
        /// was ticked. On success the listing is reloaded (which clears the selection) and the
        /// dialog closes; on failure the error is logged and the dialog stays open.
        /// </summary>
        protected async Task OnClickMove()
        {
            if (MoveFolderKey == 0)
            {
                await _dialogService.ShowMessageBox(
                      "Error",
                      "未選擇資料夾",
                      "OK");
                return;
            }
            BrabeTiaContext _context = _dbContextFactory.CreateDbContext();

            try
            {
                switch (FileType)
                {
                    case "file":
                        // The entities are tracked by _context, so setting FolderKey here is
                        // written by SaveChangesAsync.
                        foreach (ResourceFiles resFile in selectedFolders.Join(_context.ResourceFiles, a => a.Key, b => b.ResourceFilesKey, (a, b) => b).ToList())
                        {
                            resFile.FolderKey = MoveFolderKey;
                        }
                        break;
                    case "media":
                        foreach (ResourceMediaFiles resMedia in selectedFolders.Join(_context.ResourceMediaFiles, a => a.Key, b => b.ResourceMediaFilesKey, (a, b) => b).ToList())
                        {
                            resMedia.FolderKey = MoveFolderKey;
                        }
                        break;
                    case "image":
                        foreach (ResourceImagesFiles resIamge in selectedFolders.Join(_context.ResourceImagesFiles, a => a.Key, b => b.ResourceImagesFilesKey, (a, b) => b).ToList())
                        {
                            resIamge.FolderKey = MoveFolderKey;
                        }
                        break;
                }
                await _context.SaveChangesAsync();
                await _dialogService.ShowMessageBox(
                       "Success",
                       "變更成功",
                       "OK");
                GetFolders();
                openMove = false;
                StateHasChanged();
            }
            catch (System.Exception ex)
            {
                Log.Logger.Error(ex.Message);
                await _dialogService.ShowMessageBox(
                     "Error",
                     "變更失敗",
                     "OK");
            }
            finally
            {
                // The context was created here rather than by a using block, so it is disposed in
                // finally.
                _context?.Dispose();
            }
        }

        /// <summary>
        /// Builds the cascader options: a "0" placeholder first, then each top-level folder of this
        /// kind with its subtree. All folders are read once and the tree is built in memory; on
        /// error the failure is logged and the options built so far are returned.
        /// </summary>
        private List<CascaderItem> GetFolderOptions()
        {
            List<CascaderItem> result = new List<CascaderItem>();
            result.Add(new CascaderItem()
            {
                Value = "0",
                Text = "請選擇"
            });
            using (_dbContextFactory.CreateDbContext())
            {
                try
                {
                    List<Folders> SourceFolder = _context.Folders.Where(e => e.FolderType == FileType).ToList();
                    foreach (Folders folder in SourceFolder.Where(e => e.PFoldersKey == 0))
                    {
                        result.Add(GetFolderInnerOptions(folder, ref SourceFolder));
                    }
                }
                catch (System.Exception ex)
                {
                    _logger.LogError(ex.StackTrace);
                }
                return result;
            }


        }

        /// <summary>
        /// Recursive depth-first build of one node: the value is the folder key as text, and each
        /// folder whose parent is this one becomes a child. Folder A (key 5) holding B (key 9)
        /// gives node "5"/A containing node "9"/B.
        /// </summary>
        private CascaderItem GetFolderInnerOptions(Folders nowFolder, ref List<Folders> SourceData)
        {
            CascaderItem resultItem = new CascaderItem();
            resultItem.Value = nowFolder.FolderKey.ToString();
            resultItem.Text = nowFolder.FolderName;
            foreach (Folders info in SourceData.Where(e => e.PFoldersKey == nowFolder.FolderKey))
            {
                resultItem.AddItem(GetFolderInnerOptions(info, ref SourceData));
            }
            return resultItem;
        }

        /// <summary>
        /// Accepts only a bare file name. Path.GetFileName strips directory parts using the
        /// platform's separators, so "a/b.png" becomes "b.png", fails the equality check and is
        /// rejected; null, empty, "." and ".." are rejected as well.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name == Path.GetFileName(name)
                && name != "."
                && name != "..";
        }


    }
}
