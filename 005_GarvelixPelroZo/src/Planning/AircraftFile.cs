/*
 * Pairs an aircraft file path with its last-modified time and either the aircraft parsed from it
 * or the exception that stopped parsing. LoadFrom is the only way to build one: it reads the
 * timestamp first, then fills a blank aircraft from the first Aircraft element of the XML. A
 * failure at either step is caught and stored in LoadingException rather than thrown, and Aircraft
 * is then null, so callers must check both. Title falls back to the bare file name when no
 * aircraft loaded.
 */
using System;
using System.IO;
using System.Xml;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
    public class AircraftFile
    {
        private string file;
        private DateTime fileModified;
        private Aircraft aircraft;
        private Exception loadingException;

        private AircraftFile()
        {
        }

        /// <summary>
        /// Reads into the existing aircraft object in place, so aircraft must already be set; it
        /// throws when no Aircraft element is found or parsing fails, and it updates neither
        /// fileModified nor loadingException.
        /// </summary>
        internal void RefreshFromDisk()
        {
            using (Stream stream = FileSystem.OpenReadStream(file))
            {
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                if (!reader.ReadToFollowing("Aircraft"))
                    throw new Exception("File corrupt.");
                AircraftSerializationServices.DeserializeAircraft(aircraft, reader);
            }
        }

        public static AircraftFile LoadFrom(string path)
        {
            AircraftFile file = new AircraftFile { file = path };
            try
            {
                file.fileModified = FileSystem.GetLastModifiedUtc(path);
            }
            catch (Exception ex)
            {
                file.loadingException = ex;
                return file;
            }

            // The blank aircraft is the target that RefreshFromDisk deserializes into; it is
            // dropped again below if loading fails.
            file.aircraft = Aircraft.CreateBasic(string.Empty);
            try
            {
                file.RefreshFromDisk();
            }
            catch (Exception ex)
            {
                file.loadingException = ex;
                file.aircraft = null;
            }

            return file;
        }

        public string Title
        {
            get
            {
                if (aircraft != null)
                    return aircraft.FriendlyNameAndRegistration;
                else
                    return Path.GetFileNameWithoutExtension(File);
            }
        }

        public string File
        {
            get { return file; }
            internal set { file = value; }
        }

        public DateTime FileModified
        {
            get { return fileModified; }
            internal set { fileModified = value; }
        }

        public Aircraft Aircraft
        {
            get { return aircraft; }
            internal set { aircraft = value; }
        }

        public Exception LoadingException
        {
            get { return loadingException; }
        }
    }
}
