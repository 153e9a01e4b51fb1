/*
 * Builds a two-section settings table. One row closes popovers and starts a connect shell. The
 * other is a text field bound to the ConnectKey property of the PowerFlarm options.
 */
using System.Collections.Generic;

using Android.Content;

using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal class PowerFlarmSettingsScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		/// <summary>
		/// Set on each Go Flying tap, so a later tap replaces the reference with a new shell.
		/// </summary>
		private PowerFlarmConnectShell connectShell;

		public PowerFlarmSettingsScreen(ApplicationEnvironment environment, PlanningScreen mainScreen)
			: base(mainScreen.Context)
		{
			this.environment = environment;

			Title = "Flarm";
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonGoFlying) { Image = PelroZoGraphicResources.GoFlyingImage });
			// Attaches the handler to the last added item, which is the Go Flying row.
			items[items.Count - 1].Clicked += delegate { OnGoFlying(); };
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			// The property is named as a string, so renaming ConnectKey is not caught by the
			// compiler here.
			items.Add(new TableViewBoundTextFieldItem("Air Connect Key", this.environment.Options.PowerFlarmOptions,
				"ConnectKey") { Style = TableCellLayout.Value1 });

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		private void OnGoFlying()
		{
			UserInterfaceHelpers.DismissPopovers();

			this.connectShell = new PowerFlarmConnectShell(this.environment);
			this.connectShell.Go();
		}
	}
}
