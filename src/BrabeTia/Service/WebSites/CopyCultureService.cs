using System.Globalization;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Service.WebSites
{
    public class CopyCultureService
    {
        public ViewCopySuccess CopyBanner(CultureInfo culture, HashSet<Banners> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyInvestors(CultureInfo culture, HashSet<Investors> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyInvestorsClass(CultureInfo culture, HashSet<InvestorsClass> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyNews(CultureInfo culture, HashSet<News> items, int newsTagKey) => throw new NotImplementedException();
        public ViewCopySuccess CopyNewsTag(CultureInfo culture, HashSet<NewsTag> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyPages(CultureInfo culture, HashSet<PageContent> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyQAClass(CultureInfo culture, HashSet<QAndARecordClass> items) => throw new NotImplementedException();
        public ViewCopySuccess CopyQARecord(CultureInfo culture, HashSet<QAndARecord> items) => throw new NotImplementedException();
    }
}
