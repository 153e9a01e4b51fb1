using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// The headers of a server's reply. A header that was not sent reads as null.
    /// </summary>
    internal class ServerQueryHeaders
    {
        private HttpResponseMessage response;

        public ServerQueryHeaders(HttpResponseMessage response)
        {
            this.response = response;
        }

        public string this[string name]
        {
            get
            {
                IEnumerable<string> values;
                if (response.Headers.TryGetValues(name, out values) ||
                    (response.Content != null && response.Content.Headers.TryGetValues(name, out values)))
                {
                    return string.Join(",", values);
                }
                return null;
            }
        }
    }
}
