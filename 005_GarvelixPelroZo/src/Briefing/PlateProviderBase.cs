using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A source of plates for the document browser's list: an AIP, a section of one, or a
	/// purchased plate product.
	/// </summary>
	internal abstract class PlateProviderBase
	{
		private ApplicationEnvironment environment;

		protected PlateProviderBase(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		public ApplicationEnvironment Environment
		{
			get { return environment; }
		}

		public string Title { get; protected set; }

		/// <summary>
		/// Shown instead of the list when it has no plates.
		/// </summary>
		public string EmptyText { get; protected set; }

		public abstract List<PlateResult> GetPlates();

		/// <summary>
		/// Called when the provider becomes the browser's selection.
		/// </summary>
		public virtual void OnAppearing()
		{
		}
	}
}
