namespace ValriNo.SupportedSite.Instagram.Common
{
    /// <summary>
    /// Tells from a page's content whether its video is age-restricted.
    /// </summary>
    public interface IRestrictedVideoChecker
    {
        bool IsAgeRestricted(string content);
    }
}
