using System.Collections.Generic;

using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Holds the headers of a chart file together with its entity packages.
	/// </summary>
	public class SkyDataPackage
	{
		/// <summary>
		/// Headers are fixed at construction. The entity package list starts empty and callers fill
		/// it through EntityPackages, which hands out the same mutable list.
		/// </summary>
		private SkyDataHeaders headers;
		private List<EntityPackageBase> packages;

		/// <summary>
		/// Initializes a new instance of SkyDataPackage.
		/// </summary>
		public SkyDataPackage(SkyDataHeaders headers)
		{
			this.headers = headers;
			this.packages = new List<EntityPackageBase>();
		}


        public SkyDataHeaders Headers
		{
			get { return this.headers; }
		}

        public IList<EntityPackageBase> EntityPackages
		{
			get { return this.packages; }
		}

	}
}
