/*
 * Immutable record of one forecast file: its type, the layer it belongs to and its path, which
 * ModelEpoch.GetFile matches against.
 */
using System;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class ModelEpochFile
	{
		ModelEpochFileType type;
		string layer;
		string path;

		public ModelEpochFile(ModelEpochFileType type, string layer, string path)
		{
			this.type = type;
			this.layer = layer;
			this.path = path;
		}

		public ModelEpochFileType Type { get { return type; } }
		public string Layer { get { return layer; } }

		public string Path { get { return path; } }
	}
}
