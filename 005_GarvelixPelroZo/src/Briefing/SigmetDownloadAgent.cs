/*
 * Builds the binary requests for warning bulletins and hands decoded replies to SigmetService.
 * ProduceRequest takes the FIR list passed as state, or all registered FIRs when none is given,
 * and drops any FIR answered within the last five minutes. It stores the remaining list as the
 * request's State, and HandleResponse gets that same list back as its state, stamps each FIR with
 * the current UTC time and passes the container on. FIRs are stamped only after a reply
 * deserializes, so a failed or unanswered request does not hold back the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	internal class SigmetDownloadAgent : BulletinDownloadAgent
	{
		private SigmetService sigmetService;

		private Dictionary<IcaoEntity, DateTime> firsLastRequested;

		public override byte ResponsePackageType => 1;

		public override byte RequestPackageType => 3;

		public SigmetDownloadAgent(SigmetService sigmetService)
		{
			this.sigmetService = sigmetService;
			firsLastRequested = new Dictionary<IcaoEntity, DateTime>();
		}

		public override void HandleResponse(byte[] response, object state)
		{
			SigmetContainer sigmetContainer = new SigmetContainer();
			try
			{
				using (MemoryStream stream = new MemoryStream(response))
				{
					sigmetContainer.Deserialize(stream);
				}
			}
			catch
			{
				return;
			}
			foreach (IcaoEntity item in (List<IcaoEntity>)state)
			{
				firsLastRequested[item] = DateTime.UtcNow;
			}
			sigmetService.AdviseNewSigmetDataFromInternet(sigmetContainer);
		}

		public bool IsUpdateNeeded(IcaoEntity fir)
		{
			if (firsLastRequested.TryGetValue(fir, out var lastRequested) && (DateTime.UtcNow - lastRequested).TotalMinutes < 5.0)
			{
				return false;
			}
			return true;
		}

		public override BulletinRequest ProduceRequest(object state)
		{
			List<IcaoEntity> firs = state as List<IcaoEntity>;
			if (firs == null)
			{
				firs = new List<IcaoEntity>(Manager.RegisteredFirs.AllRegisteredEntities);
			}
			// Walks backward so RemoveAt does not shift entries that are still to be checked.
			for (int index = firs.Count - 1; index >= 0; index--)
			{
				if (!IsUpdateNeeded(firs[index]))
				{
					firs.RemoveAt(index);
				}
			}
			if (firs.Count == 0)
			{
				return null;
			}
			// The layout is a 4-byte count, then 3 bytes of identifier per FIR, then 3 bytes of
			// minutes per FIR; two FIRs give 4 + 6 + 6 = 16 bytes.
			byte[] requestData = new byte[4 + firs.Count * 3 + firs.Count * 3];
			Array.Copy(BitConverter.GetBytes(firs.Count), 0, requestData, 0, 4);
			int offset = 4;
			int minutesOffset = offset + firs.Count * 3;
			foreach (IcaoEntity item in firs)
			{
				item.ToBytes(requestData, offset);
				offset += 3;
				DateTime validityTimestamp = sigmetService.SigmetContainer.GetValidityTimestamp(item);
				// A FIR with no validity timestamp keeps its minutes slot at zero.
				if (validityTimestamp != DateTime.MinValue)
				{
					int minutes = BulletinDownloadManager.ConvertDateTimeToMinutes(validityTimestamp);
					BulletinDownloadManager.CopyMinutesToBuffer(requestData, minutes, minutesOffset);
				}
				minutesOffset += 3;
			}
			return new BulletinRequest(requestData)
			{
				State = firs
			};
		}
	}
}
