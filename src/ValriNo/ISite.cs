/*
 * Defines a site contract that parses a URL into an AbstractInfo out value with a uint result,
 * plus members for site identity and login.
 */
using ValriNoSDK;

namespace ValriNo
{
    public interface ISite
    {
        uint Parse(string url, out AbstractInfo info);
        SiteID SiteID
        {
            get;
        }

        bool MandatoryLogin
        {
            get;
        }

        bool Login(string url);
        bool LoginInfoExists();
        
    }
}
