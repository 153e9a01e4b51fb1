/*
 * Polls a server for dynamic data packages through the bulletin mechanism. ProduceRequest sends
 * the hash of the package the manager currently holds, or an empty array when it holds none.
 * HandleResponse parses any returned bytes and hands a valid package to the manager. Any response
 * delays the next request by thirty minutes, and ProduceRequest returns null until then.
 */
using System;
using System.Security.Cryptography;

namespace Garvelix.PelroZo.Briefing
{
	class DynamicDataDownloadAgent : BulletinDownloadAgent
	{
		private DynamicDataManager dynamicDataManager;

		private DateTime nextDownloadScheduled = DateTime.MinValue;

		public DynamicDataDownloadAgent(DynamicDataManager dynamicDataManager)
		{
			this.dynamicDataManager = dynamicDataManager;
		}

		public override void HandleResponse(byte[] response, object state)
		{
			// This is set before any check, so empty and unparsable responses also start the
			// thirty-minute wait.
			nextDownloadScheduled = DateTime.UtcNow.AddMinutes(30);

			if (response.Length == 0)
			{
				// Server already has the latest data.
				return;
			}

			DynamicDataPackage package;

			try
			{
				package = DynamicDataPackage.FromBytes(response);

				if (package == null)
				{
					throw new Exception();
				}
			}
			catch
			{
				// Unexpected data received.
				return;
			}

			// The raw bytes go along with the parsed package.
			dynamicDataManager.AdviseNewDynamicDataFromInternet(package, response);
		}

		public override BulletinRequest ProduceRequest(object state)
		{
			if (DateTime.UtcNow < nextDownloadScheduled)
			{
				return null;
			}

			if (dynamicDataManager.CurrentPackage != null)
			{
				return new BulletinRequest(dynamicDataManager.CurrentPackage.HashBytes);
			}

			return new BulletinRequest(new byte[0]);
		}

		public override byte ResponsePackageType => 3;
		public override byte RequestPackageType => 4;
	}
}
