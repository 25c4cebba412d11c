/*
 * Defines a contract that maps one signature string to another.
 */
namespace SupportedSite.SitesCommon
{
    public interface ISignatureDecipher
    {
        string Decipher(string signature);
    }

    /// <summary>
    /// Adds read-only Timestamp and DecipherJsCode strings to the base decipher contract.
    /// </summary>
    public interface ITimestampDependedSignatureDecipher : ISignatureDecipher
    {
        string Timestamp
        {
            get;
        }

        string DecipherJsCode
        {
            get;
        }
    }
}
