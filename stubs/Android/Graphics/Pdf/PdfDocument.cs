// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Pdf.PdfDocument. Each
// page's Canvas draws (through System.Drawing) on a white bitmap at three pixels per point, and WriteTo
// writes a plain PDF with one JPEG image of each finished page.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Android.Graphics.Pdf
{
	public class PdfDocument : Java.Lang.Object
	{
		const int PixelsPerPoint = 3;

		readonly List<FinishedPage> finishedPages = new List<FinishedPage>();

		class FinishedPage
		{
			public int Width, Height, PixelWidth, PixelHeight;
			public byte[] Jpeg;
		}

		/// <summary>
		/// Starting a page while another is still open is not checked here, where Android throws in
		/// that case and after Close.
		/// </summary>
		public Page StartPage(PageInfo pageInfo)
		{
			Bitmap bitmap = Bitmap.CreateBitmap(pageInfo.PageWidth * PixelsPerPoint, pageInfo.PageHeight * PixelsPerPoint, Bitmap.Config.Argb8888);
			bitmap.EraseColor(Color.White.ToArgb());
			var canvas = new Canvas(bitmap);
			canvas.Scale(PixelsPerPoint, PixelsPerPoint);
			return new Page(pageInfo, bitmap, canvas);
		}

		public void FinishPage(Page page)
		{
			page.Canvas.Dispose();
			using (var jpeg = new MemoryStream())
			{
				page.Bitmap.Image.Save(jpeg, ImageFormat.Jpeg);
				finishedPages.Add(new FinishedPage
				{
					Width = page.Info.PageWidth,
					Height = page.Info.PageHeight,
					PixelWidth = page.Bitmap.Width,
					PixelHeight = page.Bitmap.Height,
					Jpeg = jpeg.ToArray()
				});
			}
			page.Bitmap.Dispose();
		}

		public void WriteTo(Stream output)
		{
			// Objects: 1 catalog, 2 page tree, then per page its page, content and image objects.
			var offsets = new List<long>();
			long position = 0;
			Action<string> write = text =>
			{
				byte[] bytes = Encoding.ASCII.GetBytes(text);
				output.Write(bytes, 0, bytes.Length);
				position += bytes.Length;
			};
			Action<string> beginObject = text =>
			{
				offsets.Add(position);
				write(offsets.Count + " 0 obj\n" + text);
			};

			write("%PDF-1.4\n");
			beginObject("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
			var kids = new StringBuilder();
			for (int i = 0; i < finishedPages.Count; i++)
				kids.Append(3 + i * 3).Append(" 0 R ");
			beginObject("<< /Type /Pages /Kids [" + kids + "] /Count " + finishedPages.Count + " >>\nendobj\n");

			for (int i = 0; i < finishedPages.Count; i++)
			{
				FinishedPage page = finishedPages[i];
				int pageObject = 3 + i * 3;
				beginObject("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + page.Width + " " + page.Height + "]"
					+ " /Resources << /XObject << /Im0 " + (pageObject + 2) + " 0 R >> >> /Contents " + (pageObject + 1) + " 0 R >>\nendobj\n");
				string content = string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 0 cm /Im0 Do Q", page.Width, page.Height);
				beginObject("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream\nendobj\n");
				beginObject("<< /Type /XObject /Subtype /Image /Width " + page.PixelWidth + " /Height " + page.PixelHeight
					+ " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + page.Jpeg.Length + " >>\nstream\n");
				output.Write(page.Jpeg, 0, page.Jpeg.Length);
				position += page.Jpeg.Length;
				write("\nendstream\nendobj\n");
			}

			long xref = position;
			var table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
			foreach (long offset in offsets)
				table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
			write(table.ToString());
			write("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
		}

		/// <summary>
		/// Close only drops the finished pages, so a later WriteTo writes a document with no pages,
		/// where Android refuses to write a closed document.
		/// </summary>
		public void Close()
		{
			finishedPages.Clear();
		}

		public sealed class Page : Java.Lang.Object
		{
			internal Page(PageInfo info, Bitmap bitmap, Canvas canvas)
			{
				Info = info;
				Bitmap = bitmap;
				Canvas = canvas;
			}

			internal PageInfo Info { get; private set; }
			internal Bitmap Bitmap { get; private set; }

			public Canvas Canvas { get; private set; }
		}

		public sealed class PageInfo : Java.Lang.Object
		{
			PageInfo(int pageWidth, int pageHeight, int pageNumber)
			{
				PageWidth = pageWidth;
				PageHeight = pageHeight;
				PageNumber = pageNumber;
			}

			public int PageWidth { get; private set; }
			public int PageHeight { get; private set; }
			public int PageNumber { get; private set; }

			public sealed class Builder : Java.Lang.Object
			{
				readonly int pageWidth, pageHeight, pageNumber;

				/// <summary>
				/// Sizes and page numbers are taken as given here, where Android's builder rejects
				/// a width or height that is not positive and a negative page number.
				/// </summary>
				public Builder(int pageWidth, int pageHeight, int pageNumber)
				{
					this.pageWidth = pageWidth;
					this.pageHeight = pageHeight;
					this.pageNumber = pageNumber;
				}

				public PageInfo Create()
				{
					return new PageInfo(pageWidth, pageHeight, pageNumber);
				}
			}
		}
	}
}
