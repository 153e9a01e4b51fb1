using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Garvelix.Aviation;
using LightJson;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Files an ICAO flight plan through the server, which charges one credit a plan: the server
    /// works out the AFTN addresses from the plan and the FIRs the route crosses (or sends it to the
    /// departure ARO), then the plan is filed to those and any extra addresses the pilot gave.
    /// </summary>
    internal class FlightplanSubmission
    {
        private InternetConnectivity connectivity;
        private PenetrationCalculationResults penetrationResults;
        private FlightPlanGenerationOptions generationOptions;

        public FlightplanSubmission(InternetConnectivity connectivity, FlightPlan flightPlan, PenetrationCalculationResults penetrationResults, FlightPlanGenerationOptions generationOptions)
        {
            this.connectivity = connectivity;
            this.FlightPlan = flightPlan;
            this.penetrationResults = penetrationResults;
            this.generationOptions = generationOptions;
        }

        public FlightPlan FlightPlan { get; set; }

        /// <summary>
        /// The addresses the pilot added; null or empty for none.
        /// </summary>
        public string[] ExtraAddresses { get; set; }

        /// <summary>
        /// The addresses the server worked out; empty until GetCalculatedAddresses has finished.
        /// </summary>
        public string[] CalculatedAddresses { get; private set; } = new string[0];

        /// <summary>
        /// True when the plan goes to the departure aerodrome's ARO, which then addresses it.
        /// </summary>
        public bool SendingViaAro { get; private set; }

        /// <summary>
        /// The number of filing credits the user has left.
        /// </summary>
        public static async Task<int> GetCreditCount(InternetConnectivity connectivity)
        {
            ServerQuery query = new ServerQuery(InternetConnectivity.GetUrlForApi("Flightplan/Credits"), "text/plain");
            ServerQueryFinishedEventArgs result = await query.ExecuteAsync(connectivity);
            return int.Parse(Encoding.UTF8.GetString(result.DownloadedBytes).Trim(), CultureInfo.InvariantCulture);
        }

        public async Task GetCalculatedAddresses()
        {
            ServerQuery query = CreateQuery("Flightplan/Addresses", new JsonObject()
                .Add("FlightPlan", FlightPlan.Serialize())
                .Add("Firs", string.Join(" ", GetPenetratedFirs())));
            ServerQueryFinishedEventArgs result = await query.ExecuteAsync(connectivity);

            SendingViaAro = string.Equals(result.Headers["X-PelroZo-SendingViaAro"], "true", StringComparison.OrdinalIgnoreCase);
            CalculatedAddresses = SplitAddresses(Encoding.UTF8.GetString(result.DownloadedBytes));
        }

        /// <summary>
        /// Files the plan; a refusal by the server throws with its message.
        /// </summary>
        public async Task File(string journeyDescription)
        {
            List<string> addresses = new List<string>(CalculatedAddresses);
            if (ExtraAddresses != null)
            {
                addresses.AddRange(ExtraAddresses);
            }

            ServerQuery query = CreateQuery("Flightplan/File", new JsonObject()
                .Add("FlightPlan", FlightPlan.Serialize())
                .Add("Addresses", string.Join(" ", addresses))
                .Add("SendingViaAro", SendingViaAro)
                .Add("Description", journeyDescription)
                .Add("PilotTelephone", generationOptions.PilotTelephone));
            ServerQueryFinishedEventArgs result = await query.ExecuteAsync(connectivity);

            string error = result.Headers["X-PelroZo-Error"];
            if (error != null)
            {
                throw new InvalidOperationException(error);
            }
        }

        private static ServerQuery CreateQuery(string api, JsonObject payload)
        {
            ServerQuery query = new ServerQuery(InternetConnectivity.GetUrlForApi(api), "text/plain");
            query.UploadBytes = Encoding.UTF8.GetBytes(payload.ToString(true));
            query.ContentType = "application/json";
            return query;
        }

        private IEnumerable<IcaoEntity> GetPenetratedFirs()
        {
            if (penetrationResults == null)
            {
                return new IcaoEntity[0];
            }

            return PlanningPenetrationCalculation.GetPenetratedFirs(penetrationResults.GeometryEntityResults);
        }

        private static string[] SplitAddresses(string text)
        {
            return text.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
