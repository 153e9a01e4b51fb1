namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A control that its host tells when it is about to appear, has appeared, is about to
	/// disappear and has disappeared.
	/// </summary>
	internal interface IAppearanceAwareControl
	{
		void OnAppearing();

		void OnAppeared();

		void OnDisappearing();

		void OnDisappeared();
	}
}
