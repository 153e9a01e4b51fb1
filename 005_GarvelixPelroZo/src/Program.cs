namespace Garvelix.PelroZo
{
	/// <summary>
	/// What the program keeps for the whole process, apart from any one activity.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Set when the user accepts a newer version of the software: the main activity closes
		/// and, as it goes, opens the app's page in the store, where the update is installed.
		/// </summary>
		public static bool ShowUpgradeUI { get; set; }

		/// <summary>
		/// The environment the desktop web views start their WebView2 core in; null is WebView2's default.
		/// </summary>
		public static Microsoft.Web.WebView2.Core.CoreWebView2Environment WebView2Environment { get; set; }
	}
}
