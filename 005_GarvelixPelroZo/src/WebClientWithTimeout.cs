using System;
using System.Net;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Subclass of WebClient with a timeout.
    /// </summary>
    class WebClientWithTimeout : WebClient
    {
        /// <summary>
        /// Whole seconds, applied to every request this client creates.
        /// </summary>
        int timeoutSeconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebClientWithTimeout"/> class.
        /// </summary>
        /// <param name="timeoutSeconds">The timeout seconds.</param>
        public WebClientWithTimeout(int timeoutSeconds)
        {
            this.timeoutSeconds = timeoutSeconds;
        }

        /// <summary>
        /// Returns a <see cref="T:System.Net.WebRequest"/> object for the specified resource.
        /// </summary>
        /// <param name="address">A <see cref="T:System.Uri"/> that identifies the resource to request.</param>
        /// <returns>
        /// A new <see cref="T:System.Net.WebRequest"/> object for the specified resource.
        /// </returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // WebRequest.Timeout is in milliseconds, so a 30 second timeout becomes 30000. A large
            // enough second count overflows the int multiplication.
            webRequest.Timeout = timeoutSeconds * 1000;
            return webRequest;
        }
    }
}
