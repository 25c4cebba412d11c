/*
 * Defines a login contract: given login details and HTTP operations, it reports success as a bool.
 */
using ValriNo;
using GlobalSettings;

namespace SupportedSite.SitesCommon
{
    public interface ILoginService
    {
        bool Login(LoginInfo info, IHttpOperations operations);
    }
}
