using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;

namespace Garvelix.PelroZo.Setup
{
	/// <summary>
	/// The scenery (.SKG) files of an installed chart package, stored one after another as a single
	/// run of bytes. DataSetup sends their hash and length with a chart download; a server that has
	/// the same scenery leaves it out of the new package and says where it goes, and the new
	/// package is then put together here from the download and these bytes.
	/// </summary>
	class ChartFileSceneryFiles
	{
		string chartPath;
		int offset;

		ChartFileSceneryFiles(string chartPath, int offset, int length, string hash)
		{
			this.chartPath = chartPath;
			this.offset = offset;
			this.Length = length;
			this.Hash = hash;
		}

		/// <summary>
		/// The SHA-1 of the scenery bytes, as hex digits.
		/// </summary>
		public string Hash { get; private set; }

		/// <summary>
		/// The length of the scenery bytes, from the first scenery entry's header to the end of the
		/// last one's contents.
		/// </summary>
		public int Length { get; private set; }

		/// <summary>
		/// Reads the chart's scenery off the UI thread. Returns null when the chart holds no
		/// scenery or its scenery entries are not stored together, so the whole chart is asked for.
		/// </summary>
		public static Task<ChartFileSceneryFiles> FromChartAsync(ChartFile chart)
		{
			return Task.Run(() => FromChart(chart));
		}

		static ChartFileSceneryFiles FromChart(ChartFile chart)
		{
			ChartFileEmbeddedFile[] files = chart.EmbeddedFiles.ToArray();
			int first = Array.FindIndex(files, f => IsScenery(f));
			if (first == -1)
			{
				return null;
			}
			int last = Array.FindLastIndex(files, f => IsScenery(f));
			for (int i = first; i <= last; i++)
			{
				if (!IsScenery(files[i]))
				{
					return null;
				}
			}

			int start = (int)files[first].ContentOffset - GetEntryHeaderLength(files[first].Filename);
			int end = (int)(files[last].ContentOffset + GetContentLength(files, last, chart.Size));
			using (Stream stream = FileSystem.OpenReadStream(chart.Filename))
			using (SHA1 sha1 = SHA1.Create())
			{
				if (stream == null)
				{
					return null;
				}
				byte[] hash = sha1.ComputeHash(new SubStream(stream, start, end - start, false));
				return new ChartFileSceneryFiles(chart.Filename, start, end - start, string.Concat(hash.Select(b => b.ToString("x2"))));
			}
		}

		static bool IsScenery(ChartFileEmbeddedFile file)
		{
			return file.Filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// An entry is a compressed flag, the name as a BinaryWriter string (a 7-bit encoded byte
		/// count and the UTF-8 bytes) and an Int32 content length, then the contents.
		/// </summary>
		static int GetEntryHeaderLength(string filename)
		{
			int nameBytes = Encoding.UTF8.GetByteCount(filename);
			int prefixBytes = 1;
			for (int n = nameBytes >> 7; n != 0; n >>= 7)
			{
				prefixBytes++;
			}
			return 1 + prefixBytes + nameBytes + 4;
		}

		/// <summary>
		/// The contents of an entry run up to the next entry's header, or to the end of the package.
		/// </summary>
		static long GetContentLength(ChartFileEmbeddedFile[] files, int index, long packageLength)
		{
			if (index + 1 < files.Length)
			{
				return files[index + 1].ContentOffset - GetEntryHeaderLength(files[index + 1].Filename) - files[index].ContentOffset;
			}
			return packageLength - files[index].ContentOffset;
		}

		/// <summary>
		/// Writes the new package to chartPath: the downloaded bytes up to sceneryOffset, then the
		/// installed chart's scenery, then the rest of the download.
		/// </summary>
		public void SynthesizeChartFileClientSide(string chartPath, string downloadedFile, int sceneryOffset)
		{
			string building = chartPath + ".part";
			using (Stream output = FileSystem.OpenWriteStream(building))
			{
				using (Stream download = FileSystem.OpenReadStream(downloadedFile))
				{
					if (sceneryOffset < 0 || sceneryOffset > download.Length)
					{
						throw new InvalidDataException("The data returned from the server was not valid.");
					}
					new SubStream(download, 0, sceneryOffset, false).CopyTo(output);
					using (Stream scenery = FileSystem.OpenReadStream(this.chartPath))
					{
						new SubStream(scenery, this.offset, this.Length, false).CopyTo(output);
					}
					new SubStream(download, sceneryOffset, (int)download.Length - sceneryOffset, false).CopyTo(output);
				}
			}
			if (FileSystem.FileExists(chartPath))
			{
				FileSystem.DeleteFile(chartPath);
			}
			FileSystem.MoveFile(building, chartPath);
		}
	}
}
