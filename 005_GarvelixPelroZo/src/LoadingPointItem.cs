/*
 * Table row for one loading point that shows its name, allows deletion, and opens the owning list
 * screen's editor for that point when clicked.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
	internal class LoadingPointItem : TableViewDetailItem
	{
		#region Constructor

		public LoadingPointItem(LoadingPointsListScreen screen, LoadingPointBase loadingPoint) : base(loadingPoint.Name, string.Empty)
		{
			this.screen = screen;
			this.loadingPoint = loadingPoint;

			Style = TableCellLayout.Default;
			Accessory = TableCellAccessory.RightArrow;
			AllowDelete = true;
			Clicked += OnClicked;

			// Fuel tanks switch to a layout with a value column that shows the capacity formatted
			// by the screen's aircraft; other points keep the default style and an empty detail.
			FuelLoadingPoint fuelLoadingPoint = loadingPoint as FuelLoadingPoint;

			if (fuelLoadingPoint != null)
			{
				Style = TableCellLayout.Value1;
				Detail = screen.Aircraft.FormatFuel(fuelLoadingPoint.Capacity);
			}
		}

		#endregion Constructor

		#region Properties

		public LoadingPointBase LoadingPoint
		{
			get { return loadingPoint; }
		}

		#endregion Properties

		#region Event Handlers

		void OnClicked(object sender, System.EventArgs e)
		{
			screen.ShowLoadingPointEditor(loadingPoint);
		}
		#endregion Event Handlers

		#region Fields
		private LoadingPointsListScreen screen;

		private LoadingPointBase loadingPoint;
		#endregion Fields
	}
}
