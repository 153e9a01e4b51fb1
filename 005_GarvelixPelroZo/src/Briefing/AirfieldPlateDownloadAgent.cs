/*
 * Runs the binary plate-update exchange for a PlateDownloadManager. ProduceRequest keeps only the
 * airfields whose plates are stale and packs each one as identifier bytes plus a position.
 * HandleResponse deserializes the reply into plate results and hands them back to the manager. The
 * pruned airfield list is attached to the request as its State.
 */
namespace Garvelix.PelroZo.Briefing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Garvelix.Aviation;
    using Garvelix.Mapping;

    class AirfieldPlateDownloadAgent : BulletinDownloadAgent
    {
        public AirfieldPlateDownloadAgent(PlateDownloadManager service)
        {
            this.service = service;
        }

        /// <summary>
        /// Any exception while deserializing the reply or passing it to the manager is caught and
        /// ignored, so the caller learns nothing of a bad reply.
        /// </summary>
        public override void HandleResponse(byte[] response, object state)
        {
            try
            {
                List<AirfieldPlateResults> results = AirfieldPlateContainer.Deserialize(new MemoryStream(response));
                service.AdviseNewResultsFromInternet(results);
            }
            catch
            {
            }
        }

        public override BulletinRequest ProduceRequest(object state)
        {
            // A list passed in by the caller is pruned in place by the loop below. Without one, a
            // copy of the manager's interested airfields is made, so the removals never touch the
            // manager's own list.
            List<Aerodrome> registeredAirfields = state as List<Aerodrome>;
            if (registeredAirfields == null)
            {
                registeredAirfields = new List<Aerodrome>(service.InterestedAirfields);
            }

            // Eliminate airfields that don't need updating.
            for (int i = registeredAirfields.Count - 1; i >= 0; i--)
            {
                if (!service.AirfieldNeedsUpdating(registeredAirfields[i]))
                    registeredAirfields.RemoveAt(i);
            }

            // None to update - no requests required.
            if (registeredAirfields.Count == 0)
                return null;

            // Each record is the identifier's bytes, or three zero bytes when there is none,
            // followed by the position converted to a long. Unlike the NOTAM request, no count
            // prefix is written.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                foreach (Aerodrome entity in registeredAirfields)
                {
                    if (entity.IcaoEntity != null)
                    {
                        writer.Write(entity.IcaoEntity.ToBytes());
                    }
                    else
                    {
                        writer.Write(new byte[3]);
                    }
                    writer.Write(EarthPosition.ConvertToLong(entity.Position));
                }

                return new BulletinRequest(stream.ToArray())
                    { State = registeredAirfields };
            }
        }

        PlateDownloadManager service;

        public override byte ResponsePackageType { get { return 10; } }
        public override byte RequestPackageType  { get { return 11; } }
    }
}
