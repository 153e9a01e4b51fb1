using System;
using System.IO;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Services
{
    public class LicensingServiceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "svc-licensing-" + Guid.NewGuid().ToString("N"));

        string LicenseFile
        {
            get { return Path.Combine(folder, PelroZoLicensing.PLANFILENAME); }
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void WithoutALicenceFileTheSoftwareDoesNotStart()
        {
            var service = new LicensingService(LicenseFile);

            Assert.False(service.CanStartSoftware);
            Assert.Null(service.DeviceLogin);
            Assert.Null(service.Licenses.PlanningLicense);
        }
    }
}
