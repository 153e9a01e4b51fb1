using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// The server marked a reply with X-PelroZo-DataInvalid: the device's login is no longer
    /// accepted (for example the user has logged in on another device), so the user must log in
    /// again. The message is the server's own when it sends one.
    /// </summary>
    internal class DataTokenInvalidException : Exception
    {
        public DataTokenInvalidException(string message)
            : base(message ?? Properties.LanguageStrings.NoticeDataTokenInvalid2)
        {
        }
    }
}
