/*
 * A class with no members, which is enough for IInvestorsService, since that declares none.
 */
using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites
{
    public class InvestorsService : IInvestorsService
    {
    }
}
