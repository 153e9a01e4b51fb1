using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public async Task NoNewSoftwareIsOfferedWhenTheServersLatestVersionIsTheProgramsOwn()
        {
            if (UserInterfaceServices.Instance == null)
                UserInterfaceServices.Instance = new UserInterfaceServices(new Android.App.Activity());
            // The connection names the program's version, as ApplicationEnvironment makes it.
            var own = new InternetConnectivity("PelroZo", ApplicationEnvironment.ProductVersion.ToString(), new LicensingService(Path.Combine(settings, PelroZoLicensing.PLANFILENAME)));
            var options = new LastDisplayOptions();
            var status = new StatusService(new DataManager(new Host(), settings, settings, string.Empty), own, null, options, null);

            // StatusService's chart check, as its timer runs it.
            ServerQueryFinishedEventArgs list = await new ServerQuery(InternetConnectivity.GetUrlForApi("Chart/List"), "application/x-skydemon-chartslist").ExecuteAsync(own, true);
            typeof(StatusService).GetMethod("ProcessChartUpdateCheckResults", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(status, new object[] { list });

            Assert.Equal(DateTime.MinValue, options.LastPromptedForSoftwareUpgrade);
        }
    }
}
