/*
 * Declares no members; InvestorsService implements it as it stands.
 */
namespace BrabeTia.Service.WebSites.InterFaces
{
    public interface IInvestorsService
    {
    }
}
