using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The example images of one pixel size, drawn once for each entity and kept. Like the
	/// dictionary of sizes that holds it, it has no lock.
	/// </summary>
	internal class ExampleEntityImagesForSize
	{
		int imageSize;
		Dictionary<Entity, Bitmap> images = new Dictionary<Entity, Bitmap>();

		public ExampleEntityImagesForSize(int imageSize)
		{
			this.imageSize = imageSize;
		}

		/// <summary>
		/// The image of an entity, or null for an entity of a type that has no example image.
		/// </summary>
		public Bitmap GetOrCreateEntityImage(Entity entity)
		{
			Bitmap image;
			if (!images.TryGetValue(entity, out image))
			{
				image = ExampleMapImages.CreateEntityImage(entity, imageSize);
				images[entity] = image;
			}
			return image;
		}
	}
}
