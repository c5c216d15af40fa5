/*
 * Runs at start to create the database file's folder and schema. Only when the database has just
 * been created does it go on to load the seed JSON, number the back-office menu entries, save it
 * all in one SaveChanges, and then add the admin and member accounts through Identity. Each
 * top-level seed name must be Settings, ProgramKeys or the name of a DbSet property on
 * BrabeTiaContext.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Public;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context
{
    /// <summary>
    /// Creates the database at start and, when it is new, fills it from the seed file: the rows the
    /// public pages read and no admin page creates, the settings, the back-office menu entries, and
    /// the admin and member accounts named in the settings.
    /// </summary>
    public static class SeedData
    {
        /// <summary>
        /// Matching is case-insensitive, so seed rows may spell property names in any case; for
        /// example, "productKey" fills ProductKey.
        /// </summary>
        static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

        public static void Initialize(IServiceProvider services, IConfiguration configuration, IWebHostEnvironment environment)
        {
            using var scope = services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>();
            // For SQLite, the connection's DataSource is the database file path, and a bare file
            // name has no folder to create.
            var file = context.Database.GetDbConnection().DataSource;
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(file)))
                Directory.CreateDirectory(Path.GetDirectoryName(file));
            // EnsureCreated returns false when the database already exists, so an existing
            // database is never seeded again.
            if (!context.Database.EnsureCreated())
                return;

            // SeedFile is read relative to the content root, and its content must be a JSON
            // object.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(environment.ContentRootPath, configuration["SeedFile"]))).AsObject();
            foreach (var (name, rows) in seed)
            {
                if (name == "Settings")
                {
                    foreach (var (setting, value) in rows.AsObject())
                        context.Setting.Add(new Setting { Name = setting, Json = value.ToJsonString() });
                    continue;
                }
                if (name == "ProgramKeys")
                    continue;
                // A name with no matching property yields null here, and the next line then
                // throws, stopping start-up.
                var set = typeof(BrabeTiaContext).GetProperty(name);
                var type = set.PropertyType.GetGenericArguments()[0];
                foreach (var row in rows.AsArray())
                    context.Add(row.Deserialize(type, Json));
            }

            // The breadcrumbs read the menu entries by the keys the pages ask for.
            var keys = seed["ProgramKeys"].Deserialize<Dictionary<int, int>>();
            // Menu entries missing from ProgramKeys are numbered 101, 102 and so on, in list
            // order.
            var next = 101;
            // GetPrograms rebuilds a list shared by every site of the process (tests start several).
            var programs = new List<Models.Core.Program>();
            lock (typeof(RouteInit))
                programs.AddRange(RouteInit.GetPrograms().DistinctBy(e => e.ProgramId));
            foreach (var program in programs)
            {
                program.ProgramKey = keys.TryGetValue(program.ProgramId, out var key) ? key : next++;
                context.Program.Add(program);
            }
            // Data rows and menu entries are saved before the accounts are made, because the
            // member account reads a NumberInfo row.
            context.SaveChanges();

            AddUser(scope.ServiceProvider, configuration.GetSection("Seed:Admin"), "Admin", null).GetAwaiter().GetResult();
            // This takes the NumberInfo with the smallest key; First throws when the seed added
            // none.
            var member = context.NumberInfo.OrderBy(e => e.NumberInfoKey).First();
            AddUser(scope.ServiceProvider, configuration.GetSection("Seed:Member"), "Member", member).GetAwaiter().GetResult();
        }

        static async Task AddUser(IServiceProvider services, IConfigurationSection account, string role, NumberInfo member)
        {
            var roles = services.GetRequiredService<RoleManager<IdentityRole<int>>>();
            if (!await roles.RoleExistsAsync(role))
                await roles.CreateAsync(new IdentityRole<int>(role));
            var users = services.GetRequiredService<UserManager<UserInfo>>();
            var user = new UserInfo
            {
                UserName = account["UserName"],
                Email = account["Email"],
                EmailConfirmed = true,
                CanLogin = true,
                UserInfoId = Guid.NewGuid(),
                MemberId = member?.NumberInfoId,
                MemberKey = member?.NumberInfoKey,
            };
            // Identity checks the password against its rules, and any failure throws with all the
            // error descriptions joined by spaces.
            var result = await users.CreateAsync(user, account["Password"]);
            if (!result.Succeeded)
                throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
            await users.AddToRoleAsync(user, role);
        }
    }
}
