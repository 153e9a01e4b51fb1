/*
 * Asks the server which FIR NOTAM briefings have changed since the copies held locally, and hands
 * each answer to a NotamDownloadManager. ProduceRequest lists the FIRs whose stored package is
 * missing or at least 15 minutes old, each with that package's last database change time.
 * HandleResponse reads back one record per FIR and reports it as unsupported, still valid, or a
 * new briefing.
 */
namespace Garvelix.PelroZo.Briefing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Garvelix.Aviation;

    class NotamDownloadDifferencesAgent : BulletinDownloadAgent
    {
        public NotamDownloadDifferencesAgent(NotamDownloadManager notamDownloadManager)
        {
            this.notamDownloadManager = notamDownloadManager;
        }

        /// <summary>
        /// This tag byte starts each FIR record in the response and decides what follows it:
        /// nothing, a 32-bit time in seconds, or a 32-bit length followed by that many briefing
        /// bytes.
        /// </summary>
        enum NotamDifferenceForFir : byte
        {
            NotSupported = 0,
            StillValid = 1,
            NewBriefing = 2,
        };

        /// <summary>
        /// Records are read strictly in sequence, so each case must consume exactly its own fields.
        /// An unknown tag ends the method at once and leaves later records unread, since the size
        /// of that record cannot be known.
        /// </summary>
        public override void HandleResponse(byte[] response, object state)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(response), Encoding.UTF8);
            ushort count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                IcaoEntity fir = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
                NotamDifferenceForFir differenceType = (NotamDifferenceForFir)reader.ReadByte();
                if (differenceType == NotamDifferenceForFir.NotSupported)
                {
                    notamDownloadManager.AdviseFirNotSupported(fir);
                }
                else if (differenceType == NotamDifferenceForFir.StillValid)
                {
                    DateTime lastChanged = BulletinDownloadManager.ConvertSecondsToDateTime(reader.ReadUInt32());
                    notamDownloadManager.AdviseFirStillValid(fir, lastChanged);
                }
                else if (differenceType == NotamDifferenceForFir.NewBriefing)
                {                
                    int length = reader.ReadInt32();
                    byte[] fullResponse = reader.ReadBytes(length);
                    notamDownloadManager.AdviseNewBriefing(fir, fullResponse);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A FIR needs updating unless it has a stored package whose ValidAt is less than 15
        /// minutes before now. For example, a package valid at 10:00 is skipped at 10:14 and
        /// requested again from 10:15.
        /// </summary>
        public bool IsUpdateNeeded(IcaoEntity fir)
        {
            DiskFirBriefing existingPackage = notamDownloadManager.NotamManager.GetPackageForFir(fir);
            if (existingPackage != null)
            {
                if ((DateTime.UtcNow - existingPackage.ValidAt).TotalMinutes < 15)
                {
                    return false;
                }
            }
            return true;
        }

        public override BulletinRequest ProduceRequest(object state)
        {
            // A list passed in by the caller is pruned in place. Otherwise a fresh copy of every
            // registered FIR is built, so the registry itself is never altered.
            List<IcaoEntity> firsToDiff = state as List<IcaoEntity>;

            // If no interested FIRs given, consider all registered FIRs.
            if (firsToDiff == null)
                firsToDiff = new List<IcaoEntity>(Manager.RegisteredFirs.AllRegisteredEntities);

            // Eliminate FIRs that don't need updating.
            for (int i = firsToDiff.Count - 1; i >= 0; i--)
            {
                if (!IsUpdateNeeded(firsToDiff[i]))
                    firsToDiff.RemoveAt(i);
            }

            // None to update - no requests required.
            if (firsToDiff.Count == 0)
                return null;

            // The layout is a 16-bit FIR count, a version byte, then for each FIR its identifier
            // bytes and the stored package's last database change in seconds, or 0 when nothing is
            // stored. Unlike the plate agent, no State is attached to the request.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                writer.Write((ushort)firsToDiff.Count);
                writer.Write((byte)4); // Use version 4 briefings.
                foreach (IcaoEntity entity in firsToDiff)
                {
                    writer.Write(entity.ToBytes());
                    DiskFirBriefing existingPackage = notamDownloadManager.NotamManager.GetPackageForFir(entity);
                    if (existingPackage != null)
                    {
                        writer.Write(BulletinDownloadManager.ConvertDateTimeToSeconds(existingPackage.LastDatabaseChanged));
                    }
                    else
                    {
                        writer.Write((uint)0);
                    }
                }
                
                return new BulletinRequest(stream.ToArray());
            }
        }

        NotamDownloadManager notamDownloadManager;

        public override byte ResponsePackageType { get { return 7; } }
        public override byte RequestPackageType { get { return 8; } }
    }
}
