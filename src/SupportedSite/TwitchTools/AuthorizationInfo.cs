namespace SupportedSite.TwitchTools
{
    /// <summary>
    /// The signed access token for one video; the two travel together.
    /// </summary>
    public class AuthorizationInfo
    {
        public string Sig { get; set; }
        public string Token { get; set; }
    }
}
