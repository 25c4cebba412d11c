// Stand-in for the outside YouTube extraction library (YoutubeContentsExtractor): its signature
// decipher, handing on to the library's own Jint-based UltimateDecipher.
using SupportedSite.SitesCommon;
using ValriNo.SupportedSite.YouTube;

namespace YoutubeContentsExtractor.Decipher
{
    public class UltimateDecipherMultiplySignature : ISignatureDecipher
    {
        private readonly UltimateDecipher m_decipher;

        /// <summary>
        /// Without a player script: signatures are left as they are.
        /// </summary>
        public UltimateDecipherMultiplySignature()
        {
        }

        public UltimateDecipherMultiplySignature(string timestamp, string script)
        {
            m_decipher = new UltimateDecipher(timestamp, script);
        }

        public string Decipher(string signature)
        {
            return m_decipher == null ? signature : m_decipher.Decipher(signature);
        }
    }
}
