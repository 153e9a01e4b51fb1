/*
 * Holds proxy address and credential settings. GetProxy turns them into a WebProxy, or returns
 * null when no address is set, which tells the connection code to go without a proxy.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Garvelix.PelroZo
{
    public class ProxyServerOptions
    {
        /// <summary>
        /// Every field starts as an empty string so GetProxy can test Length without a null check.
        /// </summary>
        public ProxyServerOptions()
        {
            ProxyAddress = String.Empty;
            ProxyUsername = String.Empty;
            ProxyPassword = String.Empty;
            ProxyDomain = String.Empty;
        }

        [NoCloud]
        public string ProxyAddress
        {
            get { return proxyAddress; }
            set { proxyAddress = value; }
        }

        [NoCloud]
        public string ProxyUsername
        {
            get { return proxyUsername; }
            set { proxyUsername = value; }
        }

        [NoCloud]
        public string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        [NoCloud]
        public string ProxyDomain
        {
            get { return proxyDomain; }
            set { proxyDomain = value; }
        }

        /// <summary>
        /// Builds a new WebProxy on each call, with credentials made from the username, password
        /// and domain even when they are empty. An empty address returns null.
        /// </summary>
        public WebProxy GetProxy()
        {
            if (ProxyAddress.Length > 0)
            {
                return new WebProxy(ProxyAddress)
                {
                    Credentials = new NetworkCredential(ProxyUsername, ProxyPassword, ProxyDomain)
                };
            }

            return null;
        }

        private string proxyAddress;
        private string proxyUsername;
        private string proxyPassword;
        private string proxyDomain;
    }
}
