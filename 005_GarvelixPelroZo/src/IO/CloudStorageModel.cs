/*
 * Client jobs for a remote file store that delete, move, fetch, list and upload files. Each job
 * subclass builds its request in CreateDownloadDataJob, and its ExecuteAsync calls the shared
 * GoAsync. GoAsync creates and runs that request, turns HTTP status codes and the error header
 * into CloudException, and records the timestamps the server reports. Delete, move, fetch and list
 * requests send JSON bodies, while uploads send a binary stream. Fetched contents come back as
 * binary records and listings as XML, which the jobs parse into CloudStorageFile objects and their
 * flight-log and aircraft subclasses. Properties read while building the request, such as
 * VerifyTimestamp and IncludeDeleted, must be set before ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.IO
{
	partial class CloudStorageDeleteFileJob
		: CloudStorageJob
	{
        private CloudStorageDeleteFileModel[] files;

		/// <summary>
		/// Deletion always targets the User root.
		/// </summary>
		public CloudStorageDeleteFileJob(CloudStorageDeleteFileModel[] files)
			: base(CloudStorageRoot.User)
		{
            this.files = files;
		}

        public CloudStorageDeleteFileJob(string filename)
            : this(new CloudStorageDeleteFileModel[] { new CloudStorageDeleteFileModel(filename) }) { }

        public CloudStorageDeleteFileJob(string filename, DateTime deletedTimestamp)
            : this(new CloudStorageDeleteFileModel[] { new CloudStorageDeleteFileModel(filename, deletedTimestamp) }) { }

        /// <summary>
        /// Returns the array passed to the constructor, not a copy.
        /// </summary>
        public CloudStorageDeleteFileModel[] Files
        {
            get
            {
                return files;
            }
        }

        /// <summary>
        /// The body is a JSON object whose Files array has one entry per model, with its filename
        /// and deletion timestamp. ContentType is then set to application/json, replacing the type
        /// given to the ServerQuery constructor.
        /// </summary>
        protected override ServerQuery CreateDownloadDataJob()
			{
            ServerQuery deleteFilesQuery =
                new ServerQuery(InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "DeleteFiles?na" + ServiceUrlSuffix, "application/x-skydemon-cloud");

            var files = new LightJson.JsonValue[Files.Length];

            for (int i = 0; i < files.Length; i++)
            {
                files[i] = new LightJson.JsonObject()
                                    .Add("Filename", Files[i].Filename)
                                    .Add("DeletedTimestamp", (LightJson.JsonValue?)Files[i].DeletedTimestamp);
            }

            var json =
                new LightJson.JsonObject()
                    .Add("Files", new LightJson.JsonArray(files))
                    .ToString(formatted: true);

            deleteFilesQuery.UploadBytes = Encoding.UTF8.GetBytes(json);
            deleteFilesQuery.ContentType = "application/json";

            return deleteFilesQuery;
		}

		/// <summary>
		/// Completes when GoAsync does. Failures arrive as CloudException, TaskCanceledException or
		/// the original HTTP exception.
		/// </summary>
		public async Task ExecuteAsync(InternetConnectivity connectivity)
		{
            await GoAsync(connectivity);
		}
	}

	partial class CloudStorageMoveFileJob
		: CloudStorageJob
	{
		private string oldFilename;
		private string newFilename;

		public CloudStorageMoveFileJob(string oldFilename, string newFilename)
			: base(CloudStorageRoot.User)
		{
			this.oldFilename = oldFilename;
			this.newFilename = newFilename;
		}

		public string OldFilename
		{
			get
			{
				return oldFilename;
			}
		}

		public string NewFilename
		{
			get
			{
				return newFilename;
			}
		}

		/// <summary>
		/// Sends the old and new names as JSON, using the same URL pattern and suffix as the other
		/// jobs.
		/// </summary>
		protected override ServerQuery CreateDownloadDataJob()
		{
			ServerQuery query =
				new ServerQuery(InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "MoveFile?na" + ServiceUrlSuffix, "application/x-skydemon-cloud");

            string json =
                new LightJson.JsonObject()
                    .Add("OldFilename", oldFilename)
                    .Add("NewFilename", newFilename)
                    .ToString(formatted: true);

			query.UploadBytes = Encoding.UTF8.GetBytes(json);
            query.ContentType = "application/json";

            return query;
		}

        public async Task ExecuteAsync(InternetConnectivity connectivity)
        {
            await GoAsync(connectivity);
        }
    }

	partial class CloudStorageGetFilesJob : CloudStorageJob
	{
		private string[] filenames;
		private CloudStorageFile[] downloadedFiles;

		/// <summary>
		/// The order and count of filenames set the size of the array ParseResponse fills.
		/// </summary>
		public CloudStorageGetFilesJob(CloudStorageRoot root, string[] filenames)
			: base(root)
		{
			this.filenames = filenames;
		}

		protected override ServerQuery CreateDownloadDataJob()
		{
			ServerQuery getFilesQuery =
                new ServerQuery(InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "GetFiles?na" + ServiceUrlSuffix, "application/x-skydemon-cloud");

			var jsonValues = new LightJson.JsonValue[filenames.Length];

			for (int i = 0; i < jsonValues.Length; i++)
			{
				// Each name becomes a JSON string in the Filenames array.
				jsonValues[i] = filenames[i];
			}

			var json =
				new LightJson.JsonObject()
					.Add("Filenames", new LightJson.JsonArray(jsonValues))
					.ToString(formatted: true);

			getFilesQuery.UploadBytes = Encoding.UTF8.GetBytes(json);
			getFilesQuery.ContentType = "application/json";

			return getFilesQuery;
		}

        /// <summary>
        /// A response that cannot be parsed surfaces as ConnectionOrSubscriptionError, not as the
        /// parse exception.
        /// </summary>
        public async Task<CloudStorageFile[]> ExecuteAsync(InternetConnectivity connectivity)
        {
            var response = await GoAsync(connectivity);

            if (!ParseResponse(response.DownloadedBytes))
            {
                throw new CloudException(CloudStorageResponseType.ConnectionOrSubscriptionError);
            }

            return DownloadedFiles;
        }

        /// <summary>
        /// Reads records until the stream ends. Each record is a length-prefixed UTF-8 name, an
        /// Int32 size, an Int64 Windows file time and then size content bytes. The array has one
        /// slot per requested name, so fewer records leave trailing nulls, while extra records
        /// overflow it and make this return false. A truncated record also returns false, and
        /// downloadedFiles is then left unchanged.
        /// </summary>
        private bool ParseResponse(byte[] response)
		{
			try
			{
				CloudStorageFile[] files = new CloudStorageFile[filenames.Length];

				using (var stream = new BinaryReader(new MemoryStream(response), Encoding.UTF8))
				{
					int i = 0;
					while (stream.BaseStream.Position < stream.BaseStream.Length)
					{
						string name = stream.ReadString();
						int size = stream.ReadInt32();
						DateTime lastModified = DateTime.FromFileTimeUtc(stream.ReadInt64());
						var contents = stream.ReadBytes(size);

						files[i++] = new CloudStorageFile(name, size, lastModified)
						{
							Contents = contents
						};
					}
				}

				downloadedFiles = files;
				return true;
			}
			catch { return false; }
		}

		public CloudStorageFile[] DownloadedFiles
		{
			get
			{
				return downloadedFiles;
			}
		}
	}

	partial class CloudStorageListFilesJob : CloudStorageJob
	{
		private CloudStorageRoot root;
		private string directory;
		private string pattern;

		private CloudStorageFile[] files;
		private CloudStorageFile[] deletedFiles;

		/// <summary>
		/// root also goes to the base class, which uses it to choose the URL path.
		/// </summary>
		public CloudStorageListFilesJob(CloudStorageRoot root, string directory, string pattern, bool extendedProperties)
			: base(root)
		{
			this.root = root;
			this.directory = directory;
			this.pattern = pattern;
			this.ExtendedProperties = extendedProperties;
		}

		public bool ExtendedProperties
		{
			get;
			set;
		}

		/// <summary>
		/// Read both when the request is built and when the reply is parsed.
		/// </summary>
		public bool IncludeDeleted
		{
			get;
			set;
		}

		public CloudStorageFile[] Files
		{
			get
			{
				return files;
			}
		}

		public CloudStorageFile[] DeletedFiles
		{
			get
			{
				return deletedFiles;
			}
		}

		/// <summary>
		/// Pattern and IncludeDeleted appear both in the query string, where IncludeDeleted is
		/// written as "True" or "False", and in the JSON body. ExtendedProperties appears only in
		/// the body.
		/// </summary>
		protected override ServerQuery CreateDownloadDataJob()
		{
            ServerQuery listFilesQuery =
                new ServerQuery(
                    InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "ListFiles?pattern=" + pattern + "&includedeleted=" + IncludeDeleted.ToString() + ServiceUrlSuffix,
                    "application/x-skydemon-cloud");

            string json =
                new LightJson.JsonObject()
                    .Add("Pattern", pattern)
                    .Add("IncludeDeleted", IncludeDeleted)
                    .Add("ExtendedProperties", ExtendedProperties)
                    .ToString(formatted: true);

            listFilesQuery.UploadBytes = Encoding.UTF8.GetBytes(json);
            listFilesQuery.ContentType = "application/json";

            return listFilesQuery;
		}

        public async Task<CloudStorageFile[]> ExecuteAsync(InternetConnectivity connectivity)
        {
            // status starts at OK and changes only if parsing fails. Files is returned only when
            // it is still OK.
            ServerQueryFinishedEventArgs e = await GoAsync(connectivity);

            var status = CloudStorageResponseType.OK;
            ParseResponse(e.DownloadedBytes, ref status);

            if (status != CloudStorageResponseType.OK)
            {
                throw new CloudException(status);
            }

            return Files;
        }

		/// <summary>
		/// Any exception, from a missing CloudStorageResults element to a malformed attribute
		/// inside ParseFileList, becomes ConnectionOrSubscriptionError. files and deletedFiles are
		/// assigned only at the end of ParseFileList, so they keep earlier values on failure.
		/// </summary>
		private void ParseResponse(byte[] downloadedData, ref CloudStorageResponseType status)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(downloadedData))
				{
					var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });

					if (!reader.ReadToFollowing("CloudStorageResults"))
						throw new Exception();

					ParseFileList(reader);
				}
			}
			catch
			{
				status = CloudStorageResponseType.ConnectionOrSubscriptionError;
			}
		}

		private void ParseFileList(XmlReader reader)
		{
			var filesList = new List<CloudStorageFile>();
			// This list exists only when IncludeDeleted is set.
			var deletedFilesList = (IncludeDeleted ? new List<CloudStorageFile>() : null);

			// Reads until the closing CloudStorageResults tag or the end of input. Elements with
			// other names are skipped.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CloudStorageResults")
					break;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "CloudStorageFile")
				{
					string fName = reader.GetAttribute("Name");
					// Numeric attributes use invariant culture. Time attributes are Windows file
					// times, in 100-nanosecond ticks since 1601 UTC.
					long fSize = long.Parse(reader.GetAttribute("Size"), CultureInfo.InvariantCulture);
					DateTime fLastModified = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("LastModified"), CultureInfo.InvariantCulture));

					// The checks run in order: all three log attributes make a flight log,
					// otherwise AirframeType makes an aircraft file, otherwise the entry is a
					// plain file. A file carrying both kinds of attribute therefore becomes a
					// flight log.
					if (reader.GetAttribute("LogStartTime") != null
						&& reader.GetAttribute("LogAircraftRegistration") != null
						&& reader.GetAttribute("LogTotalDistance") != null)
					{
						DateTime fLogStartTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("LogStartTime"), CultureInfo.InvariantCulture)), DateTimeKind.Utc);
						string fAircraftRegistration = reader.GetAttribute("LogAircraftRegistration");
						double fTotalDistance = double.Parse(reader.GetAttribute("LogTotalDistance"), CultureInfo.InvariantCulture);

						filesList.Add(new CloudStorageFlightLogFile(fName, fSize, fLastModified, fLogStartTime, fAircraftRegistration, fTotalDistance));
					}
					else if (reader.GetAttribute("AirframeType") != null)
					{
						// The integer is cast to the enum without a range check, so an unlisted
						// number yields an undefined enum value.
						var fAirframeType =
							(Garvelix.Aviation.AircraftSymbolType)
								int.Parse(
									reader.GetAttribute("AirframeType"),
									CultureInfo.InvariantCulture
								);

						filesList.Add(new CloudStorageAircraftFile(fName, fSize, fLastModified, fAirframeType));
					}
					else
					{
						filesList.Add(new CloudStorageFile(fName, fSize, fLastModified));
					}
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "CloudStorageDeletedFile")
				{
					string fName = reader.GetAttribute("Name");
					DateTime fDeleted = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("Deleted"), CultureInfo.InvariantCulture));

					// Deleted entries reuse CloudStorageFile with size −1, and LastModified holds
					// the deletion time.
					deletedFilesList.Add(new CloudStorageFile(fName, -1, fDeleted));
				}
			}

			files = filesList.ToArray();
			// DeletedFiles stays null when IncludeDeleted is off.
			deletedFiles = (IncludeDeleted ? deletedFilesList.ToArray() : null);
		}
	}

	class CloudStorageAircraftFile : CloudStorageFile
	{
		private Garvelix.Aviation.AircraftSymbolType airframeType;

		public CloudStorageAircraftFile(string name, long size, DateTime lastModified, Garvelix.Aviation.AircraftSymbolType airframeType)
			: base(name, size, lastModified)
		{
			this.airframeType = airframeType;
		}

		public Garvelix.Aviation.AircraftSymbolType AirframeType { get { return airframeType; } }
	}

	class CloudStorageFlightLogFile : CloudStorageFile
	{
		private DateTime logStartTime;
		private string aircraftRegistration;
		private double totalDistance;

		public CloudStorageFlightLogFile(string name, long size, DateTime lastModified, DateTime logStartTime, string aircraftRegistration, double totalDistance)
			: base(name, size, lastModified)
		{
			this.logStartTime = logStartTime;
			this.aircraftRegistration = aircraftRegistration;
			this.totalDistance = totalDistance;
		}

		public DateTime LogStartTime { get { return logStartTime; } }
		public string AircraftRegistration { get { return aircraftRegistration; } }
		public double TotalDistance { get { return totalDistance; } }
	}

    /// <summary>
    /// Name, size and timestamp come from a listing or a fetch. Contents is filled only by the
    /// fetch job.
    /// </summary>
    class CloudStorageFile
	{
		private string name;
		private long size;
		private DateTime lastModified;
		private byte[] contents;

		public CloudStorageFile(string name, long size, DateTime lastModified)
		{
			this.name = name;
			this.size = size;
			this.lastModified = lastModified;
		}

		/// <summary>
		/// Two times count as equivalent when they differ by under 10 seconds in either direction.
		/// For example, 12:00:00 and 12:00:09.5 match, but 12:00:00 and 12:00:10 do not.
		/// Subtraction ignores DateTimeKind, so both values should use the same kind.
		/// </summary>
		public static bool AreFileLastModifiedDatesEquivalent(
			DateTime cloudFileLastModified,
			DateTime localFileLastModified
			)
		{
			return Math.Abs((cloudFileLastModified - localFileLastModified).TotalSeconds) < 10;
		}

		public string Name { get { return name; } }
		public long Size { get { return size; } }
		public DateTime LastModified { get { return lastModified; } }
		public byte[] Contents { get { return contents; } set { contents = value; } }
	}

	internal class CloudStorageDeleteFileModel
	{
		/// <summary>
		/// This constructor leaves DeletedTimestamp at DateTime.MinValue.
		/// </summary>
		public CloudStorageDeleteFileModel(string filename)
		{
			this.Filename = filename;
		}

		public CloudStorageDeleteFileModel(string filename, DateTime deletedTimestamp)
		{
			this.Filename = filename;
			this.DeletedTimestamp = deletedTimestamp;
		}

		public string Filename { get; set; }
		public DateTime DeletedTimestamp { get; set; }
	}

    internal class CloudStoragePutFileModel
    {
        public string Name { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public byte[] Contents { get; set; }

        public CloudStoragePutFileModel(string filename, byte[] contents, DateTime lastModified)
        {
            this.Name = filename;
            this.Contents = contents;
            this.LastWriteTimeUtc = lastModified;
        }

        private CloudStoragePutFileModel() { }

        /// <summary>
        /// Name keeps only the file name, without its directory. The whole file is read into
        /// memory, and the timestamp is the file system's UTC last-write time.
        /// </summary>
        public static CloudStoragePutFileModel FromFile(string file)
        {
            return new CloudStoragePutFileModel
            {
                Name = Path.GetFileName(file),
                LastWriteTimeUtc = File.GetLastWriteTimeUtc(file),
                Contents = File.ReadAllBytes(file)
            };
        }
    }

    partial class CloudStoragePutFileJob
		: CloudStorageJob
	{
		CloudStoragePutFileModel[] Files;

		public CloudStoragePutFileJob(CloudStoragePutFileModel[] files)
			: base(CloudStorageRoot.User)
		{
			Files = files;
		}

		public CloudStoragePutFileJob(string filename, byte[] contents, DateTime lastModified)
            : this(new CloudStoragePutFileModel[] { new CloudStoragePutFileModel(filename, contents, lastModified) }) { }

		/// <summary>
		/// The upload body is an Int32 file count, then for each file a length-prefixed UTF-8 name,
		/// an Int64 file-time timestamp, an Int32 length and the raw bytes. The timestamp comes
		/// before the length here, while the fetch response puts the size before the timestamp.
		/// </summary>
		protected override ServerQuery CreateDownloadDataJob()
		{
            ServerQuery putFilesQuery = new ServerQuery(InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "PutFiles?na" + ServiceUrlSuffix, "application/x-skydemon-cloud");

            // Build the upload bytes
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

                // First write file count
                writer.Write(Files.Length);

                // Then write each file
                foreach (var file in Files)
                {
                    writer.Write(file.Name);
                    writer.Write(file.LastWriteTimeUtc.ToFileTimeUtc());
                    writer.Write(file.Contents.Length);
                    writer.Write(file.Contents);
                }

                // Pushes any bytes the BinaryWriter still holds into the MemoryStream before
                // ToArray copies it.
                writer.Flush();

                putFilesQuery.UploadBytes = stream.ToArray();
            }

			return putFilesQuery;
		}

        public async Task ExecuteAsync(InternetConnectivity connectivity)
        {
            await GoAsync(connectivity);
        }
    }

	abstract partial class CloudStorageJob
	{
		private CloudStorageRoot root;
		private ServerQuery dataJob;

		/// <summary>
		/// DateTime.MinValue means the verification parameter is left out of the URL.
		/// </summary>
		private DateTime verifyTimestamp;

		/// <summary>
		/// Stays at DateTime.MinValue until a successful response carries the matching header.
		/// </summary>
		private DateTime cloudTimestamp;
		private DateTime serverTime;

		private bool cancelled;

		protected abstract ServerQuery CreateDownloadDataJob();

		protected CloudStorageJob(CloudStorageRoot root)
		{
			this.root = root;
		}

		/// <summary>
		/// Only sets a flag. GoAsync checks it after the request returns, and then throws
		/// TaskCanceledException instead of returning the response.
		/// </summary>
		public void Cancel()
		{
			this.cancelled = true;
		}

		/// <summary>
		/// Steps run in this order: build the request, execute it, map HTTP errors, check for
		/// cancellation, read timestamps, then check the error header. Status codes 500, 404, 503
		/// and 412 become CloudException; any other HTTP error is rethrown unchanged with its
		/// stack.
		/// </summary>
		protected async Task<ServerQueryFinishedEventArgs> GoAsync(InternetConnectivity connectivity)
		{
            dataJob = CreateDownloadDataJob();

			ServerQueryFinishedEventArgs dataJobResponse;

			try
			{
                dataJobResponse = await dataJob.ExecuteAsync(connectivity, downloadAsFileOnIPhone: true);
            }
            catch (HttpStatusCodeException httpStatusCodeException)
            {
                switch (httpStatusCodeException.StatusCode)
                {
                    case HttpStatusCode.InternalServerError: // 500
                        throw new CloudException(CloudStorageResponseType.IOError);

                    case HttpStatusCode.NotFound: // 404
						throw new CloudException(CloudStorageResponseType.NotFoundError);

					case HttpStatusCode.ServiceUnavailable: // 503
						throw new CloudException(CloudStorageResponseType.CloudNotAvailable);

					case HttpStatusCode.PreconditionFailed: // 412
						throw new CloudException(CloudStorageResponseType.TimestampMismatch);

					default:
						throw;
                }
            }

			if (cancelled)
				throw new TaskCanceledException();

			if (dataJobResponse.Success)
			{
				long val;

				// Header values are Int64 Windows file times. A missing or unparsable header
				// leaves the field unchanged.
				if (dataJobResponse.Headers["X-SkyDemon-CloudStorageTimestamp"] != null
					&& long.TryParse(dataJobResponse.Headers["X-SkyDemon-CloudStorageTimestamp"], NumberStyles.Integer, CultureInfo.InvariantCulture, out val)
					)
					cloudTimestamp = DateTime.FromFileTimeUtc(val);

				if (dataJobResponse.Headers["X-SkyDemon-ServerTime"] != null
					&& long.TryParse(dataJobResponse.Headers["X-SkyDemon-ServerTime"], NumberStyles.Integer, CultureInfo.InvariantCulture, out val)
					)
					serverTime = DateTime.FromFileTimeUtc(val);
			}

            // This check runs whether or not Success is true, so a response marked successful
            // still throws if it carries an error header.
            var responseType = GetResponseType(dataJobResponse.Headers);
            if (responseType != CloudStorageResponseType.OK)
            {
                throw new CloudException(responseType);
			}

            return dataJobResponse;
        }

        protected string ServiceUrlNew
        {
            get
            {
                // Any root other than User maps to the Public path.
                return "Cloud/" + (root == CloudStorageRoot.User ? "User" : "Public") + "/";
            }
        }

        protected string ServiceUrlSuffix
		{
			get
			{
				// The suffix starts with '&' because each request URL already has a parameter
				// before it. The "o" format writes round-trip ISO 8601 text.
				if (VerifyTimestamp != DateTime.MinValue)
					return "&verifyclientlastmodified=" + VerifyTimestamp.ToString("o");
				else
					return string.Empty;
			}
        }

        /// <summary>
        /// No error header means OK. A known code maps to its type, and any other value becomes
        /// IOError.
        /// </summary>
        public static CloudStorageResponseType GetResponseType(ServerQueryHeaders headers)
        {
            string status = headers["X-SkyDemon-CloudStorageError"];
            if (status != null)
            {
                switch (status)
                {
                    case "io":
                        return CloudStorageResponseType.IOError;

                    case "filename_malformed":
                        return CloudStorageResponseType.FilenameMalformedError;

                    case "filesize":
                        return CloudStorageResponseType.FileSizeError;

                    case "notfound":
                        return CloudStorageResponseType.NotFoundError;

                    case "lastmodified":
                        return CloudStorageResponseType.TimestampMismatch;

                    case "notavailable":
                        return CloudStorageResponseType.CloudNotAvailable;
                }

                return CloudStorageResponseType.IOError;
            }

            return CloudStorageResponseType.OK;
        }

		public DateTime VerifyTimestamp { get { return verifyTimestamp; } set { verifyTimestamp = value; } }
		public DateTime CloudTimestamp { get { return cloudTimestamp; } }
		public DateTime ServerTime { get { return serverTime; } }

        /// <summary>
        /// Any status not listed, including TimestampMismatch, IOError and
        /// ConnectionOrSubscriptionError, gets the general I/O message. The not-available text is
        /// fixed English rather than a language string.
        /// </summary>
        public static string GetCloudStorageErrorMessage(CloudStorageResponseType status)
        {
            switch (status)
            {
                case CloudStorageResponseType.FilenameMalformedError:
                    return LanguageStrings.NoticeMalformedFilename;

                case CloudStorageResponseType.FileSizeError:
                    return LanguageStrings.NoticeFileSizeTooBig;

                case CloudStorageResponseType.NotFoundError:
                    return LanguageStrings.NoticeFileNotFound;

                case CloudStorageResponseType.CloudNotAvailable:
                    return "Cloud storage is not currently available.";

                default:
                    return LanguageStrings.NoticeCloudStorageIOError;
            }
        }
    }

	/// <summary>
	/// The message comes from GetCloudStorageErrorMessage, and ResponseType keeps the code so
	/// callers can branch on it.
	/// </summary>
	class CloudException : Exception
    {
        public CloudException(CloudStorageResponseType responseType)
            : base(CloudStorageJob.GetCloudStorageErrorMessage(responseType))
        {
            ResponseType = responseType;
        }

        public CloudStorageResponseType ResponseType { get; }
    }
}
