/*
 * Fetches the whole airfield feedback package through the bulletin framework, at most once an hour
 * after a good reply. ProduceRequest sends the manager's last update as a 3-byte minutes stamp,
 * which stays all zeros when there is none. HandleResponse deserializes the reply and passes both
 * the parsed data and the raw bytes to the service, then moves the next download an hour ahead.
 */
using System;
using System.IO;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldFeedbackDownloadAgent : BulletinDownloadAgent
	{
		private AirfieldFeedbackService service;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first request is not delayed. A reply that fails to
		/// deserialize returns before this is moved, so the next cycle asks again.
		/// </summary>
		private DateTime nextDownloadScheduled;

		public AirfieldFeedbackDownloadAgent(AirfieldFeedbackService service)
		{
			this.service = service;
		}


		public override void HandleResponse(byte[] response, object state)
		{
            // Deserialize the new downloaded data
			AirfieldLiveDataManager loadedData;
			try
			{
				using (MemoryStream stream = new MemoryStream(response))
				{
					loadedData = AirfieldLiveDataManager.Deserialize(stream);
				}
			}
            catch
            {
                return;
            }

            service.AdviseNewDataFromInternet(loadedData, response);

			nextDownloadScheduled = DateTime.UtcNow.AddHours(1);
		}
		public override BulletinRequest ProduceRequest(object state)
		{
			if (DateTime.UtcNow < nextDownloadScheduled)
				return null;
			
			byte[] serialized = new byte[3];
            // MinValue marks no data yet, and the buffer then stays zero.
            if (service.Manager.LastUpdated != DateTime.MinValue)
                BulletinDownloadManager.CopyMinutesToBuffer(serialized, BulletinDownloadManager.ConvertDateTimeToMinutes(service.Manager.LastUpdated), 0);

            return new BulletinRequest(serialized);
		}

		public override byte ResponsePackageType
		{
			get { return 8; }
		}
		public override byte RequestPackageType
		{
			get { return 9; }
		}
	}
}
