using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A collection of results of a street address search.
	/// </summary>
	internal class StreetAddressResultsEventArgs : EventArgs
	{
		/// <summary>
		/// The list is held by reference, so changes made by the finder or by handlers are seen by
		/// everyone holding these args.
		/// </summary>
		private List<StreetAddressResult> results;

		/// <summary>
		/// Initializes a new instance of the StreetAddressResultsEventArgs class.
		/// </summary>
		/// <param name="results">The search results.</param>
		public StreetAddressResultsEventArgs(List<StreetAddressResult> results)
		{
			this.results = results;
		}

		/// <summary>
		/// Gets the search results.
		/// </summary>
		public List<StreetAddressResult> Results
		{
			get { return results; }
		}
	}
}
