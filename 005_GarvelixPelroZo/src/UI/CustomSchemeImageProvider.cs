/*
 * Supplies in-memory responses for the custom scheme. FromImage encodes an image as PNG into a
 * MemoryStream once, and GetStream returns that same stream with a fixed PNG content type.
 */
using System.Drawing;
using System.Drawing.Imaging;

using System.IO;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Supplies the body and content type for one "pelrozo:" response.
    /// </summary>
    internal abstract class CustomSchemeResourceProvider
    {
        public abstract Stream GetStream();
        public abstract string ContentType { get; }
    }

    internal class CustomSchemeImageProvider : CustomSchemeResourceProvider
    {
        public Stream Stream { get; private set; }

        public static CustomSchemeImageProvider FromImage(Image image)
        {
            CustomSchemeImageProvider provider = new CustomSchemeImageProvider();
            provider.Stream = new MemoryStream();
            image.Save(provider.Stream, ImageFormat.Png);
            // Saving leaves the position at the end, so it is rewound to let a reader start from
            // the image's first byte.
            provider.Stream.Position = 0;
            return provider;
        }

        public override Stream GetStream()
        {
            return Stream;
        }

        public override string ContentType
        {
            get
            {
                return "image/png";
            }
        }
    }
}
