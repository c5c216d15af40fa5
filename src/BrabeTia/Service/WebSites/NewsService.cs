/*
 * An empty class, meeting INewsService, which declares nothing.
 */
using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites
{
    public class NewsService : INewsService
    {
    }
}
