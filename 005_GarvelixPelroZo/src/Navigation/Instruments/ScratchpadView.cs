/*
 * Stores freehand sketch pages as lists of strokes, each stroke being a list of points, and keeps
 * each page in its own binary file named pageN.bin under one folder. ScratchpadData creates the
 * pages and numbers their files in order. Each ScratchpadPage reads its strokes from its file on
 * the first read of Data and writes them back whenever Data is assigned. UnloadData drops the copy
 * in memory, so the next read loads from disk again. Read and write errors are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class ScratchpadData
	{
		public ScratchpadData(string path)
		{
			this.path = path;
			this.pages = new List<ScratchpadPage>();
			// The pad always starts with one page, backed by page0.bin.
			AddNewPage();
		}

		private string path;

		/// <summary>Adds a new blank sketch page to the page collection.</summary>
		/// <returns>The new page.</returns>
		public ScratchpadPage AddNewPage()
		{
			// The file index equals the current page count, so with two pages the new page gets
			// page2.bin.
			int pageNumber = this.pages.Count;
			ScratchpadPage page = new ScratchpadPage(Path.Combine(this.path, "page" + pageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin"));
			this.pages.Add(page);

			return page;
		}

		private List<ScratchpadPage> pages;

		public List<ScratchpadPage> Pages
		{
			get { return this.pages; }
		}
	}

	internal class ScratchpadPage
	{
		public ScratchpadPage(string file)
		{
			this.file = file;
		}

		private string file;
		private List<List<PointF>> data;

		public List<List<PointF>> Data
		{
			get
			{
				EnsureData();
				return this.data;
			}
			set
			{
				this.data = value;
				// Assigning the list writes it to disk at once, while changes made in place to the
				// returned list are not saved.
				Serialize();
			}
		}

		private void EnsureData()
		{
			if (this.data != null)
				return;

			// The empty list is set before reading, so a missing file gives an empty page and a
			// failed read keeps the strokes read so far.
			this.data = new List<List<PointF>>();

			try
			{
				if (File.Exists(this.file))
				{
					using (FileStream stream = File.OpenRead(this.file))
					using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
					{
						// File layout is an Int32 stroke count, then for each stroke an Int32
						// point count followed by X and Y as Singles.
						int strokeCount = reader.ReadInt32();
						for (int strokeIndex = 0; strokeIndex < strokeCount; ++strokeIndex)
						{
							int pointCount = reader.ReadInt32();
							List<PointF> points = new List<PointF>(pointCount);
							for (int pointIndex = 0; pointIndex < pointCount; ++pointIndex)
							{
								PointF point = new PointF(reader.ReadSingle(), reader.ReadSingle());
								points.Add(point);
							}

							this.data.Add(points);
						}
					}
				}
			}
			catch
			{ }
		}

		public void UnloadData()
		{
			this.data = null;
		}

		public void Serialize()
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(this.file));
				// An empty page deletes its file instead of writing a zero count.
				if (this.data.Count == 0)
				{
					File.Delete(this.file);
					return;
				}

				using (FileStream stream = File.Create(this.file))
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					writer.Write(this.data.Count);
					foreach (List<PointF> points in this.data)
					{
						writer.Write(points.Count);
						foreach (PointF point in points)
						{
							writer.Write(point.X);
							writer.Write(point.Y);
						}
					}
				}
			}
			catch
			{ }
		}
	}
}
