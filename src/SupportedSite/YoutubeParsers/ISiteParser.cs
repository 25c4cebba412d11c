/*
 * Defines a parser contract that turns page data into an AbstractInfo result.
 */
using ValriNo;
using ValriNoSDK;
using SupportedSite.SitesCommon;

namespace SupportedSite.YoutubeParsers
{
    public interface ISiteParser
    {
        AbstractInfo Parse(AbstractSite.PageData page);
        /// <summary>
        /// This overload also takes a timestamp-dependent signature decipher for the parse.
        /// </summary>
        AbstractInfo Parse(AbstractSite.PageData page, ITimestampDependedSignatureDecipher signatureDecipher);
    }
}
