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

        void WriteLicenseFile(params PelroZoLicense[] licenses)
        {
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(LicenseFile))
                PelroZoLicensing.WriteLicensesCore(licenses, stream);
        }

        [Fact]
        public void WithoutALicenceFileTheSoftwareDoesNotStart()
        {
            var service = new LicensingService(LicenseFile);

            Assert.False(service.CanStartSoftware);
            Assert.Null(service.DeviceLogin);
            Assert.Null(service.Licenses.PlanningLicense);
        }

        [Fact]
        public void ReadsTheLicenceFileThatPelroZoLicensingWrites()
        {
            var token = Guid.NewGuid();
            WriteLicenseFile(new PelroZoLicense(token, PelroZoLicensing.PlanningProductGuid, SkyDemonLicenseType.Evaluation, "A. Pilot", DateTime.UtcNow.AddDays(30)));

            var service = new LicensingService(LicenseFile);

            Assert.True(service.CanStartSoftware);
            Assert.Equal(token, service.DeviceLogin.AuthenticationToken);
            Assert.Equal(SkyDemonLicenseType.Evaluation, service.DeviceLogin.LicenseType);
            Assert.Equal("Trial version for A. Pilot", service.Licenses.FriendlyLicenseState);
            Assert.NotNull(service.Licenses.FindValidLicense(PelroZoLicensing.PlanningProductGuid));
        }

        [Fact]
        public void ATamperedLicenceFileDoesNotStartTheSoftware()
        {
            WriteLicenseFile(new PelroZoLicense(Guid.NewGuid(), PelroZoLicensing.PlanningProductGuid, SkyDemonLicenseType.Personal, "A. Pilot", DateTime.UtcNow.AddDays(30)));
            byte[] bytes = File.ReadAllBytes(LicenseFile);
            // The owner's name sits inside the hashed record; changing it breaks the SHA1 check.
            int i = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("A. Pilot");
            bytes[i] = (byte)'B';
            File.WriteAllBytes(LicenseFile, bytes);

            var service = new LicensingService(LicenseFile);

            Assert.False(service.CanStartSoftware);
            Assert.Null(service.Licenses.PlanningLicense);
        }

        [Fact]
        public void LoggingOutRemovesTheLicenceAndTellsListeners()
        {
            WriteLicenseFile(new PelroZoLicense(Guid.NewGuid(), PelroZoLicensing.PlanningProductGuid, SkyDemonLicenseType.Device, "Club", DateTime.UtcNow.AddDays(30)));
            var service = new LicensingService(LicenseFile);
            int changes = 0;
            service.LicensesChanged += delegate { changes++; };

            service.LogOut();

            Assert.Equal(1, changes);
            Assert.False(service.CanStartSoftware);
            Assert.False(File.Exists(LicenseFile));
        }
    }
}
