using Jint;
using Jint.Native;
using SupportedSite.SitesCommon;

namespace ValriNo.SupportedSite.YouTube
{
    /// <summary>
    /// Deciphers signatures by running the player's own decipher code with Jint. The code is what
    /// DecipherExtractor.ExtractScript gives: an expression whose value is the decipher function.
    /// </summary>
    public class UltimateDecipher : ITimestampDependedSignatureDecipher
    {
        private readonly Engine m_engine = new Engine();
        private readonly JsValue m_decipher;

        public string Timestamp { get; }

        public string DecipherJsCode { get; }

        public UltimateDecipher(string timestamp, string decipherJsCode)
        {
            Timestamp = timestamp;
            DecipherJsCode = decipherJsCode;
            m_decipher = m_engine.Evaluate(decipherJsCode);
        }

        public string Decipher(string signature)
        {
            lock (m_engine)
            {
                return m_engine.Invoke(m_decipher, signature).AsString();
            }
        }
    }
}
