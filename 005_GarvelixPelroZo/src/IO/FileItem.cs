/*
 * Presents one cloud storage file as a deletable table row. Its text, last-modified detail and
 * icon come from the file, and a click hands the file back to the owning CloudStorageFileSelector
 * through OnFileSelected.
 */
using System.IO;

using Android.Graphics;
using Path = System.IO.Path;

using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO
{
	class FileItem : TableViewDetailItem
	{
		private CloudStorageFileSelector screen;
		private CloudStorageFile file;

		public FileItem(CloudStorageFileSelector screen, CloudStorageFile file) : base(string.Empty, string.Empty)
		{
			this.screen = screen;
			this.file = file;
			// A display-name delegate on the selector receives the name with its extension;
			// without one the extension is dropped, so "Trip.flightplan" shows as "Trip".
			if (screen.GetDisplayFilename != null)
			{
				Text = screen.GetDisplayFilename(Path.GetFileName(file.Name));
			}
			else
			{
				Text = Path.GetFileNameWithoutExtension(file.Name);
			}
			Detail = FormattingOptions.Default.FormatDateTime(file.LastModified);
			AllowDelete = true;
			Clicked += OnClicked;

			// The extension is lower-cased so ".FlightPlan" also matches; any other extension
			// leaves the row without an image.
			switch (Path.GetExtension(file.Name).ToLower())
			{
				case ".flightplan":
					Image = Drawing.DrawingContext.ToAndroidBitmap(PelroZoGraphicResources.FlightPlanFileImage, 255);
					break;
				case ".aircraft":
				{
					// Aircraft files that carry an airframe type get a matching picture at the
					// standard row height; others use a generic aircraft document image.
					if (file is CloudStorageAircraftFile)
					{
						var cloudStorageAircraftFile = (CloudStorageAircraftFile)file;
						var image = AircraftSelectionScreen.GetOrCreateImageForAirframeType(cloudStorageAircraftFile.AirframeType, SimpleTableViewController.IdealImageHeight);
						Image = image;
					}
					else
					{
						Image = PelroZoGraphicResources.DocumentAircraftImage;
					}
					break;
				}
			}
		}

		public CloudStorageFile File
		{
			get
			{
				return file;
			}
		}

		private void OnClicked(object sender, System.EventArgs e)
		{
			screen.OnFileSelected(file);
		}
	}
}
