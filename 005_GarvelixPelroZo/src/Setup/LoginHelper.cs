/*
 * Handles the sign-in flow for password resets and device logins. It reports progress through Busy
 * and BusyChanged, and completion through LoginSucceeded. Login posts a JSON request.
 * AnalyseLicenseResult deserializes the reply into a DeviceLogin, and WriteLicensesAndReturn
 * passes it to the LicensingService and may then fetch the user's settings file from cloud
 * storage. The public entry points are async void, so every failure is shown through
 * UserInterfaceServices and not thrown to the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using LightJson;

namespace Garvelix.PelroZo.Setup
{
    class LoginHelper
    {
        /// <summary>
        /// Receives the new device login and decides, through CanStartSoftware, whether the cloud
        /// step runs.
        /// </summary>
        private LicensingService licensing;
        /// <summary>
        /// Applied to the reset query and to the login HttpClient handler; null leaves the default
        /// handler proxy.
        /// </summary>
        private WebProxy proxy;
        private bool busy;
        public event EventHandler BusyChanged;
        public event EventHandler LoginSucceeded;

        public LoginHelper(LicensingService licensing)
        {
            this.licensing = licensing;
        }

        /// <summary>
        /// Callers cannot await this method; the server's plain-text reply, or the exception text,
        /// is shown as the whole outcome.
        /// </summary>
        public async void ResetPassword(string login)
        {
            Busy = true;

            login = InternetConnectivity.UrlEncode(login);
            int random = new Random().Next(int.MaxValue);
            ServerQuery query = new ServerQuery("https://www.members-portal.example/members/forgotpassword.aspx?action=reset&email=" + login +
                "&random=" + random.ToString(CultureInfo.InvariantCulture), "text/plain");
            query.Proxy = proxy;
            query.UploadBytes = new byte[1];

            try
            {
                var result = await query.ExecuteAsync(null, true);
                string msg = Encoding.UTF8.GetString(result.DownloadedBytes);
                UserInterfaceServices.Instance.ShowMessage(msg);
            }
            catch (Exception ex)
            {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
            finally
            {
                Busy = false;
            }
        }

        /// <summary>
        /// Text after the first '/' is a slot number. "user/2" gives login "user" and slot 2.
        /// "user/x" or "a/b/c" keep the part before the slash and set slot to -1, as does a login
        /// with no slash.
        /// </summary>
        public async void Login(string login, string password)
        {
            int slot = -1;

            if (login.IndexOf('/') != -1)
            {
                string s = login.Substring(login.IndexOf('/') + 1);
                login = login.Substring(0, login.IndexOf('/'));

                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out slot))
                    slot = -1;
            }

            var json = new JsonObject()
                .Add("Login", login)
                .Add("Slot", slot)
                .Add("Password", password)
                .Add("DeviceIdentifier", StorageServices.Instance.UniqueDeviceIdentifier)
                .Add("DeviceType", StorageServices.Instance.DeviceType)
                .ToString(true);

            string address = InternetConnectivity.GetUrlForApi("Login/LoginDevice");

            // Busy is raised only after the request body is built, so an exception from
            // StorageServices before this point leaves Busy unchanged.
            Busy = true;

            byte[] result_bytes;

            HttpClientHandler handler = new HttpClientHandler();
            if (this.Proxy != null)
                handler.Proxy = this.Proxy;
            // A timeout after 20 seconds surfaces as the TaskCanceledException caught below.
            // Disposing the client also disposes the handler.
            using (HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) })
            {
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, address);
                message.Content = new StringContent(json, Encoding.UTF8, "application/json");

                try
                {
                    HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead);

                    // A 404 is read as carrying a readable error body, which is shown as-is and
                    // not as a generic HTTP failure.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        UserInterfaceServices.Instance.ShowErrorMessage(result);
                        return;
                    }

                    // Any other non-success status throws HttpRequestException, which the catch
                    // below formats together with its inner message.
                    response.EnsureSuccessStatusCode();

                    result_bytes = await response.Content.ReadAsByteArrayAsync();
                }
                catch (TaskCanceledException)
                {
                    UserInterfaceServices.Instance.ShowErrorMessage(LanguageStrings.NoticeCommunicationTimeout);
                    return;
                }
                catch (HttpRequestException ex)
                {
                    string msg = ex.Message;
                    if (ex.InnerException != null)
                        msg += " (" + ex.InnerException.Message + ")";
                    UserInterfaceServices.Instance.ShowErrorMessage(string.Format(LanguageStrings.NoticeHttpRequestException, msg));
                    return;
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                    return;
                }
                finally
                {
                    // Runs before each catch's return, so Busy is cleared on every path. Reaching
                    // the call after this block means result_bytes was assigned.
                    Busy = false;
                }
            }

            // Parsing happens after Busy is cleared and after the client is disposed.
            AnalyseLicenseResult(result_bytes);
        }

        /// <summary>
        /// The setter raises BusyChanged only on a real change, so setting true twice in a row
        /// fires once.
        /// </summary>
        public bool Busy
        {
            get { return busy; }
            private set
            {
                if (value != busy)
                {
                    busy = value;
                    OnBusyChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnBusyChanged(EventArgs e)
        {
            if (BusyChanged != null)
                BusyChanged(this, e);
        }

        protected virtual void OnLoginSucceeded(EventArgs e)
        {
            if (LoginSucceeded != null)
                LoginSucceeded(this, e);
        }

        public WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        /// <summary>
        /// A malformed reply is reported as "Login" data corruption, and the licensing step is
        /// skipped.
        /// </summary>
        private void AnalyseLicenseResult(byte[] result)
        {
            DeviceLogin newDeviceLogin = null;

            try
            {
                using (MemoryStream s = new MemoryStream(result))
                    newDeviceLogin = DeviceLogin.Deserialize(s);
            }
            catch
            {
                UserInterfaceServices.Instance.ShowErrorMessage(
                    string.Format(LanguageStrings.NoticeWebDataCorruption, "Login"));
                return;
            }

            WriteLicensesAndReturn(newDeviceLogin);
        }

        /// <summary>
        /// If saving the login fails, the method stops without raising LoginSucceeded. If the
        /// license does not allow a start, LoginSucceeded is still raised, but the cloud settings
        /// fetch is skipped. Errors in the cloud fetch are swallowed, so login still succeeds.
        /// </summary>
        private async void WriteLicensesAndReturn(DeviceLogin newDeviceLogin)
        {
            // Add to the LicensingService storage

            try
            {
                licensing.AdviseNewDeviceLoginFromInternet(newDeviceLogin);
            }
            catch (Exception ex)
            {
                string msg = "Failed to save your login data to disk." + Environment.NewLine + Environment.NewLine
                    + ex.Message;
                UserInterfaceServices.Instance.ShowErrorMessage(msg);
                return;
            }

            // Drop out now if the login doesn't allow the software to start

            if (!licensing.CanStartSoftware)
            {
                OnLoginSucceeded(EventArgs.Empty);
                return;
            }

            // Store login data used to talk to the cloud storage

            InternetConnectivity id = new InternetConnectivity(ApplicationEnvironment.ProductName,
                ApplicationEnvironment.ProductVersion.ToString(), licensing, null);
            // Asks for settings.xml from the user's cloud storage root.
            CloudStorageGetFilesJob job = new CloudStorageGetFilesJob(CloudStorageRoot.User, new string[] { "settings.xml" });

            // Busy goes true again after Login cleared it, covering the cloud fetch.
            Busy = true;

            try
            {
                var results = await job.ExecuteAsync(id);

                // If the user has a settings file stored in the cloud, write it immediately

                if (results.Length == 1)
                {
                    // One result means the file exists in the cloud; it overwrites any local
                    // settings.xml, and write errors are ignored.
                    string path = Path.Combine(StorageServices.Instance.SettingsPath, "settings.xml");

                    try
                    {
                        File.WriteAllBytes(path, results[0].Contents);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Busy = false;
            }

            // Success

            OnLoginSucceeded(EventArgs.Empty);
        }
    }
}
