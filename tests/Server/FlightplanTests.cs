using System.Threading.Tasks;
using Garvelix.PelroZo.Planning;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public async Task TheFlightPlanFormIsToldThatThereAreNoFilingCredits()
        {
            // What FlightPlanPrepScreen asks as it opens; credits are bought, and none are.
            Assert.Equal(0, await FlightplanSubmission.GetCreditCount(connectivity));
        }
    }
}
