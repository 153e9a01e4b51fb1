/*
 * Keeps an aircraft library in step with a directory of ".aircraft" XML files. All methods share
 * one static directory and a dictionary that maps each Aircraft object to its file path.
 * SetAircraftDirectory has to run before Load or Delete, which throw while the directory is null.
 * Load fills the dictionary from the files it reads, SaveAircraft adds an entry the first time it
 * writes an aircraft, and Rename and Delete look up and update the recorded path.
 */
namespace Garvelix.PelroZo.Planning
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Xml;
	using Garvelix.Aviation;

	
	internal static class AircraftLibraryFileOperations
    {
		static AircraftLibraryFileOperations()
		{
			filenames = new Dictionary<Aircraft, string>();
		}
		
		/// <summary>
		/// Creates the directory if it is missing, so later reads and writes have a place to go,
		/// then stores the path as given.
		/// </summary>
		public static void SetAircraftDirectory(string directory)
		{
			if(!FileSystem.DirectoryExists(directory))
				FileSystem.CreateDirectory(directory);
			aircraftDirectory = directory;
		}
		
		public static string AircraftDirectory
		{
			get { return aircraftDirectory; }
		}
		
		public static void Load(AircraftLibrary library)
		{
			if(library == null)
				throw new ArgumentNullException("library");
			if(AircraftLibraryFileOperations.aircraftDirectory == null)
				throw new ArgumentNullException("aircraftDirectory");
			
			// Clear existing library
			library.Clear();
			
			// Find a list of aircraft config files
			List<string> filenames = new List<string>(FileSystem.GetFiles(aircraftDirectory, "*.aircraft"));
			// Sorting the paths makes aircraft enter the library in file-name order, not in
			// whatever order the file system returns them.
			filenames.Sort();
			
			// Open all aircraft configuration files
			foreach(string filename in filenames)
			{
				// A failure while reading one file is swallowed and the loop moves on, so one bad
				// file doesn't stop the rest; aircraft already added from that file before the
				// failure stay in the library.
				try
				{
					using(Stream stream = FileSystem.OpenReadStream(filename))
					{
						XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });
						// One file may hold several Aircraft elements; each becomes its own
						// library entry mapped to this file.
						while(reader.Read())
						{
							if(reader.NodeType != XmlNodeType.Element || reader.Name != "Aircraft")
								continue;
							Aircraft newAircraft = Aircraft.CreateBasic("temp");
							AircraftSerializationServices.DeserializeAircraft(newAircraft, reader);
							library.Add(newAircraft);
							AircraftLibraryFileOperations.filenames[newAircraft] = filename;
						}
					}
				}
				catch {}
			}
		}
		
		public static string GetFilename(Aircraft aircraft)
		{
			if(filenames.ContainsKey(aircraft))
				return filenames[aircraft];
			return null;
		}
		
		/// <summary>
		/// Returns true when there is nothing to move (no recorded file, or the file is gone).
		/// Returns false when the target name already exists or the move throws. Example: the name
		/// "My Plane", after GetValidFilename, becomes "My Plane.aircraft" in the aircraft
		/// directory.
		/// </summary>
		public static bool Rename(Aircraft aircraft, string newName)
		{
			if(!filenames.ContainsKey(aircraft))
				return true;
			string oldPathname = filenames[aircraft];
			
			if(!FileSystem.FileExists(oldPathname))
				return true;
			
			try
			{
				string newPathname = System.IO.Path.Combine(aircraftDirectory, AircraftLibraryFileOperations.GetValidFilename(newName) + ".aircraft");
				if(FileSystem.FileExists(newPathname))
					return false;
				FileSystem.MoveFile(oldPathname, newPathname);
				filenames[aircraft] = newPathname;
				return true;
			}
			catch
			{
				return false;
			}			
		}
		
		/// <summary>
		/// As in Rename, a missing entry or missing file counts as success; the dictionary entry is
		/// dropped only after the file is deleted.
		/// </summary>
		public static bool Delete(Aircraft aircraft)
		{
			if(aircraftDirectory == null)
				throw new InvalidOperationException();
			if(!filenames.ContainsKey(aircraft))
				return true;
			string pathname = filenames[aircraft];
			
			if(!FileSystem.FileExists(pathname))
				return true;
			
			try
			{
				FileSystem.DeleteFile(pathname);
				filenames.Remove(aircraft);
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		public static string GetValidFilename(string proposedFilename)
		{
			return FileSystem.GetValidFilename(proposedFilename);
		}
		
		/// <summary>
		/// An aircraft with no recorded path gets one built from its name, recorded before writing,
		/// so the entry stays even if the write fails. Later saves reuse that path even if the
		/// aircraft's Name has changed since.
		/// </summary>
		public static bool SaveAircraft(Aircraft aircraft)
		{
			string pathname;
			if(!filenames.TryGetValue(aircraft, out pathname))
            {
				pathname = System.IO.Path.Combine(aircraftDirectory, AircraftLibraryFileOperations.GetValidFilename(aircraft.Name) + ".aircraft");
				filenames[aircraft] = pathname;
			}
			
			try
			{
				using(Stream stream = FileSystem.OpenWriteStream(pathname))
                {
		            XmlWriterSettings xmlTextWriterSettings = new XmlWriterSettings();
		            xmlTextWriterSettings.Indent = true;
		            xmlTextWriterSettings.Encoding = Encoding.UTF8;
										
					using(XmlWriter writer = XmlWriter.Create(stream, xmlTextWriterSettings))
					{
						writer.WriteStartDocument();
						AircraftSerializationServices.SerializeAircraft(aircraft, writer, "Aircraft");
						writer.WriteEndDocument();
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		private static string aircraftDirectory;
		private static Dictionary<Aircraft, string> filenames;
	}	
}
