using System.Collections.Generic;

using GlobalSettings;
using ValriNoSDK;

namespace ValriNo.Settings
{
    public class GlobalInfo
    {
        /// <summary>
        /// Sign-ins by (uint)SiteID.
        /// </summary>
        public Dictionary<uint, LoginInfo> Logins { get; } = new Dictionary<uint, LoginInfo>();

        /// <summary>
        /// The VK entry of Logins, null when there is none.
        /// </summary>
        public LoginInfo m_VkontakteInfo
        {
            get
            {
                LoginInfo info;
                return Logins.TryGetValue((uint)SiteID.O_VKONTAKTE, out info) ? info : null;
            }
        }
    }
}
