/*
 * Keeps site settings as JSON in Setting rows, one row per name, read through the memory cache
 * under "setting:" plus the name. The first read fills the cache. A save writes the row, adding it
 * if absent, and then drops the cache entry so the next read reloads it. The name defaults to the
 * type's name, so each settings class maps to one row.
 */
using System.Text.Json;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace BrabeTia.Service.Core
{
    /// <summary>
    /// Reads and saves the site settings; each group is read from the database once and then
    /// served from memory until it is saved again.
    /// </summary>
    public class SettingService(IDbContextFactory<BrabeTiaContext> dbContextFactory, IMemoryCache cache)
    {
        T Get<T>(string name = null) where T : new()
        {
            // GetContactUsSetting passes its own name, because typeof(T).Name for a list would be
            // "List`1".
            name ??= typeof(T).Name;
            return cache.GetOrCreate("setting:" + name, _ =>
            {
                using var context = dbContextFactory.CreateDbContext();
                var json = context.Setting.Where(e => e.Name == name).Select(e => e.Json).FirstOrDefault();
                // A missing row yields a new T, and that default is cached like a real value.
                return json == null ? new T() : JsonSerializer.Deserialize<T>(json);
            });
        }

        async Task<bool> Save<T>(T value, string name = null)
        {
            name ??= typeof(T).Name;
            using var context = dbContextFactory.CreateDbContext();
            var row = await context.Setting.FirstOrDefaultAsync(e => e.Name == name);
            if (row == null)
                context.Setting.Add(row = new Setting { Name = name });
            // Replaces the whole JSON, so the saved object must be complete.
            row.Json = JsonSerializer.Serialize(value);
            await context.SaveChangesAsync();
            // The cache entry is dropped only after SaveChangesAsync succeeds; if the save throws,
            // the old cached value stays.
            cache.Remove("setting:" + name);
            return true;
        }

        public AppSetting GetSetting() => Get<AppSetting>();
        public Task<bool> SaveSetting(AppSetting setting) => Save(setting);

        public GiftVoucherSetting GetGiftVoucherSetting() => Get<GiftVoucherSetting>();
        public Task<bool> SaveGiftVoucherSetting(GiftVoucherSetting setting) => Save(setting);

        public ImageManage GetImageManage() => Get<ImageManage>();
        public Task<bool> SaveImageManage(ImageManage setting) => Save(setting);

        public ShipSettings GetShipSettings() => Get<ShipSettings>();
        public SignUpSetting GetSignUpSetting() => Get<SignUpSetting>();
        public ContentSettings GetContentSettings() => Get<ContentSettings>();
        public List<ContactUsSetting> GetContactUsSetting() => Get<List<ContactUsSetting>>(nameof(ContactUsSetting));
    }
}
