/*
 * EF Core context for the whole site, built on ASP.NET Core Identity with UserInfo as the user
 * type, IdentityRole<int> as the role type and int keys throughout. Each model table is a DbSet
 * property, and SeedData finds these properties by name to load its seed rows.
 * ConfigureConventions changes how every decimal and string column is stored. OnModelCreating lets
 * Identity configure its tables, moves each model's primary key onto its int key column, and then
 * adds three relationships that name their foreign key columns.
 */
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context
{
    /// <summary>
    /// With int as the key type for both users and roles, all of Identity's tables use int ids.
    /// </summary>
    public class BrabeTiaContext : IdentityDbContext<UserInfo, IdentityRole<int>, int>
    {
        public BrabeTiaContext(DbContextOptions<BrabeTiaContext> options) : base(options)
        {
        }

        /// <summary>
        /// The property names matter here, because SeedData finds a set by reflection from a
        /// top-level name in the seed file; a renamed set no longer picks up rows listed under its
        /// old name.
        /// </summary>
        public DbSet<BrabeTia.Models.SignUp.Activity> Activity { get; set; }
        public DbSet<BrabeTia.Models.SignUp.ActivityCharge> ActivityCharge { get; set; }
        public DbSet<BrabeTia.Models.SignUp.ActivityImage> ActivityImage { get; set; }
        public DbSet<BrabeTia.Models.SignUp.ActivitySetting> ActivitySetting { get; set; }
        public DbSet<BrabeTia.Models.WebSites.BannerForPages> BannerForPages { get; set; }
        public DbSet<BrabeTia.Models.WebSites.BannerItems> BannerItems { get; set; }
        public DbSet<BrabeTia.Models.WebSites.BannerTemplate> BannerTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Banners> Banners { get; set; }
        public DbSet<BrabeTia.Models.WebSites.BodyTemplate> BodyTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.BreadcrumbsTemplate> BreadcrumbsTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.City> City { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ClickedReacord> ClickedReacord { get; set; }
        public DbSet<BrabeTia.Models.WebSites.CopyWriting> CopyWriting { get; set; }
        public DbSet<BrabeTia.Models.Orders.CouponUsed> CouponUsed { get; set; }
        public DbSet<BrabeTia.Models.Customers.Customer> Customer { get; set; }
        public DbSet<BrabeTia.Models.Customers.CustomerClient> CustomerClient { get; set; }
        public DbSet<BrabeTia.Models.EPaper.EPaperTemplateAtt> EPaperTemplateAtt { get; set; }
        public DbSet<BrabeTia.Models.EPaper.EpaperTemplate> EpaperTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Folders> Folders { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Footer> Footer { get; set; }
        public DbSet<BrabeTia.Models.WebSites.FooterHtmlContent> FooterHtmlContent { get; set; }
        public DbSet<BrabeTia.Models.WebSites.GiftVoucher> GiftVoucher { get; set; }
        public DbSet<BrabeTia.Models.WebSites.GiftVoucherApplyMaster> GiftVoucherApplyMaster { get; set; }
        public DbSet<BrabeTia.Models.WebSites.GiftVoucherDebitHistory> GiftVoucherDebitHistory { get; set; }
        public DbSet<BrabeTia.Models.WebSites.GiftVoucherHistory> GiftVoucherHistory { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Header> Header { get; set; }
        public DbSet<BrabeTia.Models.WebSites.HeaderHtmlContent> HeaderHtmlContent { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Investors> Investors { get; set; }
        public DbSet<BrabeTia.Models.WebSites.InvestorsClass> InvestorsClass { get; set; }
        public DbSet<BrabeTia.Models.WebSites.InvestorsExtend> InvestorsExtend { get; set; }
        public DbSet<BrabeTia.Models.WebSites.JsOnInit> JsOnInit { get; set; }
        public DbSet<BrabeTia.Models.WebSites.MemberGroup> MemberGroup { get; set; }
        public DbSet<BrabeTia.Models.WebSites.MemberGroupDetail> MemberGroupDetail { get; set; }
        public DbSet<BrabeTia.Models.WebSites.MenuTemplate> MenuTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewItemContent> NewItemContent { get; set; }
        public DbSet<BrabeTia.Models.WebSites.News> News { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewsDataTag> NewsDataTag { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewsImage> NewsImage { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewsListTemplate> NewsListTemplate { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewsRelated> NewsRelated { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NewsTag> NewsTag { get; set; }
        public DbSet<BrabeTia.Models.WebSites.NumberInfo> NumberInfo { get; set; }
        public DbSet<BrabeTia.Models.Orders.OrderComplaint> OrderComplaint { get; set; }
        public DbSet<BrabeTia.Models.Orders.OrderDetail> OrderDetail { get; set; }
        public DbSet<BrabeTia.Models.EPaper.OrderEpaper> OrderEpaper { get; set; }
        public DbSet<BrabeTia.Models.Orders.OrderMaster> OrderMaster { get; set; }
        public DbSet<BrabeTia.Models.Orders.OrderQuestions> OrderQuestions { get; set; }
        public DbSet<BrabeTia.Models.WebSites.PageContent> PageContent { get; set; }
        public DbSet<BrabeTia.Models.WebSites.PageHtmlContent> PageHtmlContent { get; set; }
        public DbSet<BrabeTia.Models.WebSites.PageHtmlContentNews> PageHtmlContentNews { get; set; }
        public DbSet<BrabeTia.Models.WebSites.PageHtmlContentProtucts> PageHtmlContentProtucts { get; set; }
        public DbSet<BrabeTia.Models.Products.Product> Product { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductClass> ProductClass { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductDetail> ProductDetail { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductGroup> ProductGroup { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductGroupImage> ProductGroupImage { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ProductListTemplate> ProductListTemplate { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductStock> ProductStock { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductToClass> ProductToClass { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductToProductionArea> ProductToProductionArea { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductionArea> ProductionArea { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductionAreaClass> ProductionAreaClass { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductionAreaDataTag> ProductionAreaDataTag { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductionAreaDesc> ProductionAreaDesc { get; set; }
        public DbSet<BrabeTia.Models.ProductionArea.ProductionAreaExtend> ProductionAreaExtend { get; set; }
        /// <summary>
        /// SeedData also fills this set from RouteInit.GetPrograms, giving each entry a ProgramKey
        /// from the seed file's ProgramKeys map or counting up from 101.
        /// </summary>
        public DbSet<BrabeTia.Models.Core.Program> Program { get; set; }
        public DbSet<BrabeTia.Models.Orders.PromotinToProductGroup> PromotinToProductGroup { get; set; }
        public DbSet<BrabeTia.Models.Orders.Promotion> Promotion { get; set; }
        public DbSet<BrabeTia.Models.Orders.PromotionConflict> PromotionConflict { get; set; }
        public DbSet<BrabeTia.Models.Orders.PromotionDetail> PromotionDetail { get; set; }
        public DbSet<BrabeTia.Models.Orders.PromotionExcludes> PromotionExcludes { get; set; }
        public DbSet<BrabeTia.Models.Orders.PromotionPair> PromotionPair { get; set; }
        public DbSet<BrabeTia.Models.WebSites.QAndARecord> QAndARecord { get; set; }
        public DbSet<BrabeTia.Models.WebSites.QAndARecordClass> QAndARecordClass { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ResourceFiles> ResourceFiles { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ResourceImagesFiles> ResourceImagesFiles { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ResourceMediaFiles> ResourceMediaFiles { get; set; }
        public DbSet<BrabeTia.Models.EPaper.SendJob> SendJob { get; set; }
        public DbSet<BrabeTia.Models.EPaper.SendJobTos> SendJobTos { get; set; }
        public DbSet<BrabeTia.Models.Orders.SignUp> SignUp { get; set; }
        public DbSet<BrabeTia.Models.Orders.SignUpDetail> SignUpDetail { get; set; }
        public DbSet<BrabeTia.Models.WebSites.SiteMenu> SiteMenu { get; set; }
        public DbSet<BrabeTia.Models.WebSites.StaticImports> StaticImports { get; set; }
        public DbSet<BrabeTia.Models.Core.UserData> UserData { get; set; }
        public DbSet<BrabeTia.Models.WebSites.Zone> Zone { get; set; }
        public DbSet<BrabeTia.Models.WebSites.ShopCar> ShopCar { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductImage> ProductImage { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductDesc> ProductDesc { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductSeo> ProductSeo { get; set; }
        public DbSet<BrabeTia.Models.Products.ProductGroupItem> ProductGroupItem { get; set; }
        /// <summary>
        /// Setting is keyed by its Name string, as set in OnModelCreating, so each settings group
        /// name can appear only once.
        /// </summary>
        public DbSet<BrabeTia.Models.Core.Setting> Setting { get; set; }

        /// <summary>
        /// The members as a second name for Identity's Users set.
        /// </summary>
        public DbSet<UserInfo> UserInfo => Users;

        /// <summary>
        /// SQLite stands in for SQL Server: money is kept as REAL so the database can sum and order
        /// it, and text compares without case as SQL Server's default collation does.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Every decimal property is stored as a double, so a value keeps only about 15 to 17
            // significant digits and may not come back exactly as written; for example, 0.1 is
            // kept as the nearest binary fraction.
            configurationBuilder.Properties<decimal>().HaveConversion<double>();
            // NOCASE is SQLite's built-in collation and folds only ASCII letters, so 'ABC' equals
            // 'abc', but accented letters still compare with their case.
            configurationBuilder.Properties<string>().UseCollation("NOCASE");
        }

        /// <summary>
        /// Each table is keyed by its int "{Name}Key" column, numbered by the database; the Guid
        /// "{Name}Id" columns stay ordinary columns.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // This configures Identity's tables, keyed by the int Id of UserInfo and
            // IdentityRole<int>. UserInfo has no UserInfoKey property, so the loop below leaves
            // its key alone.
            base.OnModelCreating(builder);
            // Setting has no int key column, so its string Name serves as the key, and two rows
            // with the same Name cannot both be saved.
            builder.Entity<Setting>().HasKey(e => e.Name);
            // These three types need an explicit key because the loop builds the key name from the
            // class name. Banners, for example, gives "BannersKey", which does not match
            // BannerKey.
            builder.Entity<Models.WebSites.Banners>().HasKey(e => e.BannerKey);
            builder.Entity<Models.WebSites.BannerItems>().HasKey(e => e.BannerItemKey);
            builder.Entity<Models.WebSites.Folders>().HasKey(e => e.FolderKey);
            // The naming rule is that, for each type whose namespace starts with BrabeTia.Models,
            // a property named after the class with "Key" appended becomes the primary key. For
            // example, EF's Id convention would key Program by ProgramId; the loop finds
            // ProgramKey, moves the key there, and leaves ProgramId as an ordinary column.
            foreach (var entity in builder.Model.GetEntityTypes().Where(e => e.ClrType.Namespace.StartsWith("BrabeTia.Models")))
            {
                var key = entity.FindProperty(entity.ClrType.Name + "Key");
                // This skips types already keyed by that property, such as those given an explicit
                // HasKey above. A type with no key at all, where FindPrimaryKey returns null, is
                // keyed here too; UserData is one example, since no property of it fits EF's Id
                // naming.
                if (key != null && entity.FindPrimaryKey()?.Properties.Single() != key)
                {
                    entity.SetPrimaryKey(key);
                    // Marking the key as generated on insert means a new row left at 0 gets its
                    // number from the database. A non-zero value, such as the ProgramKey that
                    // SeedData assigns, is inserted as given.
                    key.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd;
                }
            }
            // These relationships name their int foreign keys explicitly, and each points at the
            // principal's primary key, which for Product is ProductKey after the loop. WithMany()
            // with no argument leaves Product without a collection pointing back to these rows.
            builder.Entity<Models.ProductionArea.ProductToProductionArea>().HasOne(e => e.Product).WithMany().HasForeignKey(e => e.ProductKey);
            // ProductionAreaExtend links to ResourceImagesFiles through ResourceImagesFilesKey,
            // again with no collection on the other side.
            builder.Entity<Models.ProductionArea.ProductionAreaExtend>().HasOne(e => e.ResourceImagesFiles).WithMany().HasForeignKey(e => e.ResourceImagesFilesKey);
            // Here the navigation runs the other way: ProductImage has none, while Product exposes
            // its images as ProductImg, joined on ProductImage.ProductKey.
            builder.Entity<Models.Products.ProductImage>().HasOne<Models.Products.Product>().WithMany(e => e.ProductImg).HasForeignKey(e => e.ProductKey);
        }
    }
}
