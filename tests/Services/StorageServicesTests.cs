/*
 * Checks two behaviours of StorageServices after Initialize: the custom data folder lies under the
 * personal special folder and exists once its path has been read, and the device identifier
 * survives a second Initialize.
 */
using System;
using System.IO;
using Android.App;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Services
{
    public class StorageServicesTests
    {
        [Fact]
        public void FoldersAreMadeUnderTheAppsFilesFolderOnFirstUse()
        {
            StorageServices.Initialize(new Activity());
            string filesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string customData = Path.Combine(filesFolder, "CustomData");
            // An empty folder left by an earlier run is removed, so this use is the first.
            if (Directory.Exists(customData) && Directory.GetFileSystemEntries(customData).Length == 0)
                Directory.Delete(customData);

            // Reading this property is what must create the folder.
            string path = StorageServices.Instance.CustomDataPath;

            Assert.Equal(customData, path);
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public void TheDeviceIdentifierIsKeptFromOneStartToTheNext()
        {
            StorageServices.Initialize(new Activity());
            string identifier = StorageServices.Instance.UniqueDeviceIdentifier;

            // A second Initialize with a fresh activity must return the same identifier.
            StorageServices.Initialize(new Activity());

            Assert.Equal(identifier, StorageServices.Instance.UniqueDeviceIdentifier);
        }
    }
}
