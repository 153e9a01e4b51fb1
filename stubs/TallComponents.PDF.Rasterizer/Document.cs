// A plain stand-in for TallComponents.PDF.Rasterizer, a commercial PDF renderer: there is no PDF renderer
// here, so opening a document fails with NotSupportedException, which the plate renderer returns as a
// failed plate. Pages and Page are the members the program calls.
using System;
using System.Drawing;
using System.IO;

namespace TallComponents.PDF.Rasterizer
{
	public class Document
	{
		public Document(Stream stream)
		{
			throw new NotSupportedException("PDF plates can't be rendered: no PDF renderer is available.");
		}

		public Page[] Pages { get; }
	}

	public class Page
	{
		Page()
		{
		}

		/// <summary>
		/// In points (1/72 inch).
		/// </summary>
		public float Width { get; }

		public float Height { get; }

		public void Draw(Graphics graphics)
		{
			throw new NotSupportedException("PDF plates can't be rendered: no PDF renderer is available.");
		}
	}
}
