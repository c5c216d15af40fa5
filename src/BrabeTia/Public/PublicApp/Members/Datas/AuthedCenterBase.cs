namespace BrabeTia.Public.PublicApp.Members.Datas
{
    public class AuthedCenterBase : PublicBase
    {
    }
}
