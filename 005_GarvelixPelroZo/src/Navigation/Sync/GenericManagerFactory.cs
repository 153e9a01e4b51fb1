/*
 * Remembers how to reach an install location, either over RAPI or through a Win32 drive letter,
 * and builds the matching file manager on request. The private constructor leaves CreateRapi and
 * CreateWin32 as the only ways to make one, and CreateManager returns a new manager on each call.
 */
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation.Sync
{
	internal class GenericManagerFactory
	{
		private GenericManagerFactory()
		{
		}

		public static GenericManagerFactory CreateRapi(string installLocation)
		{
			return new GenericManagerFactory() { rapi = true, installLocation = installLocation };
		}

		public static GenericManagerFactory CreateWin32(string driveLetter, string installLocation)
		{
			return new GenericManagerFactory() { driveLetter = driveLetter, installLocation = installLocation };
		}

		public GenericFileManagerBase CreateManager()
		{
			if (rapi)
			{
				return new RapiFileManager(new OpenNETCF.Desktop.Communication.RAPI());
			}
			else
			{
				return new Win32FileManager(driveLetter);
			}
		}

		private bool rapi;
		private string driveLetter;
		private string installLocation;

        public string InstallLocation
        {
            get { return installLocation; }
        }
	}
}
