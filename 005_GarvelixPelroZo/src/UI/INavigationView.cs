namespace Garvelix.PelroZo.UI;

/// <summary>
/// Interface for an iOS-like navigation view controller.
/// </summary>
internal interface INavigationView
	{
		void OnAppearing();
		void OnAppeared();
		void OnDisappearing();
		void OnDisappeared();
	}
