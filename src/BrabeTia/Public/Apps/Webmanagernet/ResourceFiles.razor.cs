/*
 * Code-behind for a Blazor page that lists stored resource files in a server-paged MudTable,
 * filters them by a file-name substring, and lets users upload or delete them. Each upload is
 * written both to a database row and to a folder under the web root, and a delete removes both.
 * The search text is shared state that ServerReload reads, so OnSearch, Delete and UploadFiles all
 * finish by reloading the table.
 */
using BrabeTia.Exts;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace  BrabeTia.Public.Apps.Webmanagernet
{
	public partial class ResourceFiles
	{
		List<BreadcrumbItem> items = new List<BreadcrumbItem>();
		private MudTable<Models.WebSites.ResourceFiles> table;
		private string searchString = "";

		//查詢
		private async Task<TableData<Models.WebSites.ResourceFiles>> ServerReload(TableState state)
		{
			var data = _context.ResourceFiles.Select(a => a).AsQueryable();

			// An empty search string applies no filter, so every row is listed.
			if (!string.IsNullOrEmpty(searchString))
			{
				data = data.Where(e => e.FileName.Contains(searchString));
			}
			// The filtered query and the table's state are passed to ToMudTableDataAsync, which
			// builds the page data.
			return await data.ToMudTableDataAsync(state);
		}

		//初始
		protected override void OnInitialized()
		{
			items = _commonService.GetBreadcrumbItem(67);
			base.OnInitialized();
		}

		//搜尋
		private void OnSearch(string text)
		{
			searchString = text;
			// This call runs ServerReload again, which picks up the new searchString.
			table.ReloadServerData();
		}

		protected async Task Delete(Models.WebSites.ResourceFiles data)
		{
			var dialog = await _dialogService.Show<BrabeTia.Shares.Shared.DeleteConfirmDialog>().Result;

			if (dialog.Canceled)
			{
				return;
			}
			using (var db = new Context.BrabeTiaContext(_dbOptions))
			{
				// The disk file goes first; if it is already missing, the row is still deleted.
				if (File.Exists(data.SavePath!))
				{
					File.Delete(data.SavePath!);
				}
				// A Z.EntityFramework.Plus batch delete that removes the row in the database by
				// its key.
				db.ResourceFiles.Where(e => e.ResourceFilesKey == data.ResourceFilesKey).Delete();
				db.SaveChanges();
			}
			await table.ReloadServerData();
		}

		private async Task UploadFiles(InputFileChangeEventArgs e)
		{
			var userInfo = _userService.getCurrentUser();
			using (var db = new Context.BrabeTiaContext(_dbOptions))
			{
				// At most 10 files are accepted; Blazor throws if more are selected.
				foreach (var file in e.GetMultipleFiles(10))
				{
					//重複檔名警告
					if (db.ResourceFiles.Where(e => e.FileName == file.Name).Count() > 0)
					{
						// This return ends the whole batch: files saved earlier stay saved, later
						// ones are skipped, and the table is not reloaded.
						await _dialogService.ShowMessageBox("", "檔案名稱重複", "OK");
						return;
					}

					var ResourceFiles = new Models.WebSites.ResourceFiles { ResourceFilesId = Guid.NewGuid() };
					ResourceFiles.LastUpdatedBy = userInfo.UserInfoId;
					ResourceFiles.CreatedBy = userInfo.UserInfoId;
					ResourceFiles.CreatedTime = DateTime.Now;
					ResourceFiles.LastUpdatedTime = DateTime.Now;
					// Used only for its extension, so "logo.png" gives "png" after the dot is
					// stripped.
					var fileres = new System.IO.FileInfo(file.Name);
					using (var stream = file.OpenReadStream(Common.Constants.MaxUploadSize))
					{
						using var memoryStream = new MemoryStream();
						await stream.CopyToAsync(memoryStream);

						ResourceFiles.FileContent = memoryStream.ToArray();
						ResourceFiles.FileName = file.Name;
						stream.Close();
					}
					ResourceFiles.Extenstion = fileres.Extension.Replace(".", "");
					ResourceFiles.ContentType = MimeMapping.MimeUtility.GetMimeMapping(ResourceFiles.FileName);
					// The folder path is built by plain concatenation, so RealyPath and OtherPath
					// must carry their own separators.
					var folderPath = _webHostEnvironment.WebRootPath + ResourceFiles.RealyPath + Common.Constants.OtherPath + "others/";
					var filePath = folderPath + ResourceFiles.FileName;
					//檔名須位於上傳資料夾內
					if (!IsDirectlyInFolder(folderPath, filePath))
					{
						await _dialogService.ShowMessageBox("", "檔案名稱不正確", "OK");
						return;
					}
					Directory.CreateDirectory(folderPath);
					System.IO.File.WriteAllBytes(filePath, ResourceFiles.FileContent);
					ResourceFiles.LoadPath = ResourceFiles.RealyPath + Common.Constants.OtherPath + "others/" + ResourceFiles.FileName;
					ResourceFiles.SavePath = filePath;
					db.ResourceFiles.Add(ResourceFiles);
					db.SaveChanges();
				}
			}
			await table.ReloadServerData();
		}

		/// <summary>
		/// Both paths are normalised, and the folder's trailing separator is trimmed to match
		/// GetDirectoryName output; the check is true only when the file sits directly in the
		/// folder, not in a subfolder, and has a non-empty name. The comparison is ordinal, so it
		/// is case-sensitive.
		/// </summary>
		private static bool IsDirectlyInFolder(string folder, string path)
		{
			var baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var fullPath = Path.GetFullPath(path);
			var dir = Path.GetDirectoryName(fullPath);
			return !string.IsNullOrEmpty(Path.GetFileName(fullPath)) && string.Equals(baseDir, dir, StringComparison.Ordinal);
		}
	}
}
