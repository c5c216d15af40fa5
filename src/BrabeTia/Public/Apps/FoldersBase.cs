/*
 * Lets a user browse a tree of image folders and the files uploaded into them, one level at a
 * time. pfolder holds the open folder (null for the root). GetFolders rebuilds the single folders
 * list from the subfolders and files under it, marking file entries with ListType 1 and putting
 * the file's own key in FolderKey. Handlers that change level, upload or save call GetFolders
 * afterwards, while deletion removes the entry from the list in place. Adding and renaming go
 * through a dialog: AddOnclick or EditOnClick fill selected and set open, then OnSend saves or
 * OnCancel discards.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Shared;
using BlazorContextMenu;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using MimeMapping;
using MudBlazor;
using SkiaSharp;
using System.Runtime;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps
{
    public class FoldersBase : BaseComponent
    {
        #region parameters

        protected string[] errors = new string[] { };
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        protected MudForm form;
        protected bool success;
        /// <summary>
        /// The current listing: subfolders sorted by name, then files sorted by file name, all as
        /// Folders objects that ListType tells apart.
        /// </summary>
        protected List<Folders> folders { get; set; } = new();

        protected bool open;
        /// <summary>
        /// The folder or file entry held by the dialog; OnSend, OnCancel and DelOnClick set it back
        /// to null.
        /// </summary>
        protected Folders selected;

        /// <summary>
        /// The folder whose contents are listed; null means the root, where folders with
        /// PFoldersKey 0 and files with FolderKey 0 or less are shown.
        /// </summary>
        protected Folders pfolder;
        protected InputFile test;

        #endregion parameters

        #region methods

        protected override void OnInitialized()
        {
            // The listing is loaded here once for the root, since pfolder starts out null.
            items = _commonService.GetBreadcrumbItem(81);
            GetFolders();
            base.OnInitialized();
        }

        protected void DelOnClick(ItemClickEventArgs e)
        {
            Folders folder = e.Data as Folders;

            // ListType 0 is a real folder row; any other value is a file entry built by
            // GetFolders, whose FolderKey holds the ResourceImagesFilesKey.
            if (folder.ListType == 0)
            {
                using (var db = new BrabeTiaContext(_dbOptions))
                {
                    // Delete() from Z.EntityFramework.Plus sends one DELETE straight to the
                    // database without loading the row.
                    db.Folders.Where(e => e.FolderKey == folder.FolderKey).Delete();
                    db.SaveChanges();
                }
            }
            else
            {
                using (var db = new BrabeTiaContext(_dbOptions))
                {
                    var item = db.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == folder.FolderKey).FirstOrDefault();
                    if (item != null)
                    {
                        // The disk file is removed only if it exists, so a missing file does not
                        // stop the row from being deleted.
                        if (File.Exists(item.SavePath))
                        {
                            File.Delete(item.SavePath);
                        }
                        db.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == folder.FolderKey).Delete();
                    }
                    db.SaveChanges();
                }
            }
            // The entry is dropped from the in-memory list instead of reloading, and selected is
            // cleared in case the dialog held it.
            folders.Remove(folder);
            selected = null;
            StateHasChanged();
        }

        protected void ViewFolder(ItemClickEventArgs e)
        {
            Folders folder = e.Data as Folders;
            // The clicked entry becomes the current level; GetFolders then lists whatever is keyed
            // to its FolderKey.
            pfolder = folder;
            GetFolders();
            StateHasChanged();
        }

        protected void UploadFile()
        {
            // Asks the browser-side TriggerClick function to click the element with id
            // folderileInput; the returned task is not awaited.
            _jSRuntime.InvokeAsync<string>("TriggerClick", "folderileInput");
        }

        protected async Task FoldersUploadFiles(InputFileChangeEventArgs e)
        {
            var user = _userService.getCurrentUser();
            using (var _context = new BrabeTiaContext(_dbOptions))
            {
                // GetMultipleFiles(10) throws if more than ten files were chosen; each file is
                // checked and saved on its own.
                foreach (var file in e.GetMultipleFiles(10))
                {
                    // GetFileName keeps only the last segment of the name the browser sent.
                    var fileName = Path.GetFileName(file.Name);

                    // Names must be unique across all stored files, not only in the current
                    // folder; a duplicate shows a message and is skipped.
                    if (_context.ResourceImagesFiles.Where(e => e.FileName == fileName).Count() > 0)
                    {
                        await _dialogService.ShowMessageBox(
                        "",
                        "檔案名稱重複",
                        yesText: "OK");

                        continue;
                    }

                    ResourceImagesFiles resource = new ResourceImagesFiles()
                    {
                        ResourceImagesFilesId = Guid.NewGuid(),
                        LastUpdatedBy = user.UserInfoId,

                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,

                        LastUpdatedTime = DateTime.Now

                    };

                    FileInfo fileInfo = new FileInfo(fileName);

                    // OpenReadStream throws once the upload exceeds Constants.MaxUploadSize, which
                    // ends the method for the remaining files while earlier files stay saved.
                    using var stream =
                       file.OpenReadStream(Constants.MaxUploadSize);

                    var memoryStream = new MemoryStream();
                    await stream.CopyToAsync(memoryStream);

                    // The bytes are kept both in the row's FileContent and in the file written
                    // below.
                    resource.FileContent = memoryStream.ToArray();

                    if (pfolder != null)
                    {
                        resource.FolderKey = pfolder.FolderKey;
                    }
                    else
                    {
                        // Files uploaded at the root get FolderKey 0, which GetFolders matches
                        // with FolderKey <= 0.
                        resource.FolderKey = 0;
                    }

                    resource.FileName = fileName;
                    // PureFileName is the text before the first dot and Extenstion the text after
                    // the last one: for photo.v2.png they are photo and png.
                    resource.PureFileName = resource.FileName.Split(".")[0];
                    stream.Close();
                    resource.Extenstion = fileInfo.Extension.Replace(".", "");

                    resource.ContentType = MimeUtility.GetMimeMapping(resource.FileName);

                    // The target directory is the web root followed by RealyPath,
                    // Constants.OtherPath and images/; LoadPath below names the same place
                    // relative to the web root.
                    var folderPath = $@"{_webHostEnvironment.WebRootPath}" + resource.RealyPath + $"{Constants.OtherPath}" + $"images/";
                    var path = folderPath + resource.FileName;

                    // A name that resolves outside folderPath, such as .., is skipped without a
                    // message.
                    if (!IsInsideFolder(folderPath, path))
                    {
                        continue;
                    }
                    Directory.CreateDirectory(folderPath);
                    resource.LoadPath = resource.RealyPath + $"{Constants.OtherPath}" + $"images/" + resource.FileName;
                    resource.PureLoadPath = resource.RealyPath + $"{Constants.OtherPath}" + $"images/";

                    // WriteAllBytes replaces any disk file that already has this name.
                    File.WriteAllBytes(path, resource.FileContent);

                    resource.SavePath = path;

                    _context.ResourceImagesFiles.Add(resource);

                    // Saving per file makes each row permanent before the next file is read.
                    _context.SaveChanges();
                }
            }
            GetFolders();
        }

        /// <summary>
        /// Returns true only when path resolves to an entry strictly inside folder. The base gets
        /// exactly one trailing separator, so a sibling such as images2 cannot pass as a prefix of
        /// images. Example: folder /w/images/ and path /w/images/.. resolve to /w/images/ and /w,
        /// and /w does not start with /w/images/, so the result is false; the length check also
        /// rejects a path equal to the folder.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var baseFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal) && full.Length > baseFull.Length;
        }

        protected void EditOnClick(ItemClickEventArgs e)
        {
            var user = _userService.getCurrentUser();
            selected = e.Data as Folders;
            using (var db = new BrabeTiaContext(_dbOptions))
            {
                db.Folders.Where(e => e.FolderId == selected.FolderId).Update(e => new Folders()
                {
                    FolderName = selected.FolderName,
                });
                db.SaveChanges();
            }

            // With selected holding the clicked entry, an existing folder's non-zero FolderKey
            // sends OnSend down its rename branch.
            open = true;
            StateHasChanged();
        }

        protected void ReturnRoot(ItemClickEventArgs e)
        {
            pfolder = null;
            GetFolders();
            open = false;
            StateHasChanged();
        }

        protected void Upper(ItemClickEventArgs e)
        {
            // Moves up through PFoldersKey; when no folder has that key, as for a top-level
            // folder, FirstOrDefault yields null and the root is shown.
            if (pfolder != null)
                pfolder = _context.Folders.Where(e => e.FolderKey == pfolder.PFoldersKey).FirstOrDefault();
            GetFolders();
            open = false;
            StateHasChanged();
        }

        protected void OnSend()
        {
            var user = _userService.getCurrentUser();
            using (var db = new BrabeTiaContext(_dbOptions))
            {
                // Parent key for a new folder: the open folder's key, or 0 at the root.
                int key = 0;

                if (pfolder != null)
                {
                    key = pfolder.FolderKey;
                }

                // selected must have been set by AddOnclick or EditOnClick before OnSend runs.
                if (selected.ListType == 0)
                {
                    // A non-zero FolderKey marks an existing folder, renamed in place; a new one
                    // from AddOnclick still has key 0 and is inserted under key.
                    if (selected.FolderKey != 0)
                    {
                        db.Folders.Where(e => e.FolderKey == selected.FolderKey).Update(e => new Folders()
                        {
                            FolderName = selected.FolderName,
                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = DateTime.Now
                        });
                    }
                    else
                    {
                        Folders folder = new Folders()
                        {
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            FolderId = Guid.NewGuid(),
                            FolderName = selected.FolderName,
                            PFoldersKey = key,
                            FolderType = "image",
                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = DateTime.Now
                        };
                        db.Folders.Add(folder);
                        selected = folder;
                    }
                }
                else
                {
                    // For file entries FolderKey carries the file's key; only the update time and
                    // user are changed, through _context rather than db.
                    if (_context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == selected.FolderKey).FirstOrDefault() != null)
                    {
                        _context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == selected.FolderKey).Update(e => new ResourceImagesFiles()
                        {
                            LastUpdatedTime = DateTime.Now,
                            LastUpdatedBy = user.UserInfoId,
                        });
                    }
                }
                // SaveChanges commits an added folder; the batch updates above have already run.
                db.SaveChanges();
                open = false;
            }

            GetFolders();
            StateHasChanged();
            selected = null;
        }

        protected void OnCancel()
        {
            open = false;
            StateHasChanged();
            selected = null;
        }

        protected void AddOnclick()
        {
            // A fresh Folders has the default FolderKey and ListType of 0, which OnSend treats as
            // a new folder; an existing selection is reopened as it is.
            if (selected == null)
            {
                //選擇createFolders
                selected = new Folders()
                {
                    FolderId = Guid.NewGuid()
                };
            }

            open = true;
            StateHasChanged();
        }

        #endregion methods

        #region datasearch
        protected void GetFolders()
        {
            using (var db = _dbContextFactory.CreateDbContext())
            {
                var currentf = db.Folders.OrderBy(a => a.FolderName).AsQueryable();

                var resourceimagefile = db.ResourceImagesFiles.AsQueryable();

                // Inside a folder, subfolders match by PFoldersKey and files by FolderKey.
                if (pfolder != null)
                {
                    currentf = currentf.Where(e => e.PFoldersKey == pfolder.FolderKey).AsQueryable();
                    resourceimagefile = resourceimagefile.Where(e => e.FolderKey == pfolder.FolderKey).AsQueryable();
                }
                else
                {
                    currentf = currentf.Where(e => e.PFoldersKey == 0).AsQueryable();
                    resourceimagefile = resourceimagefile.Where(e => e.FolderKey <= 0);
                }
                folders = currentf.ToList();

                // Files become Folders with ListType 1, FolderKey set to the file's own key and
                // PFoldersKey to its folder, so one list and one set of handlers serve both kinds.
                List<Folders> rfl = resourceimagefile.OrderBy(a => a.FileName).Select(a => new Models.WebSites.Folders()
                {
                    ListType = 1,
                    FolderId = a.ResourceImagesFilesId,
                    FolderKey = a.ResourceImagesFilesKey,
                    PFoldersKey = a.FolderKey,
                    FileName = a.FileName,
                    ContentType = a.ContentType,
                    Extenstion = a.Extenstion,
                    LoadPath = a.LoadPath,
                    RealPath = a.RealyPath
                }).ToList();
                // Files go after the folders, keeping the two sorted groups apart.
                folders.AddRange(rfl);
            }
        }
        #endregion datasearch
    }
}
