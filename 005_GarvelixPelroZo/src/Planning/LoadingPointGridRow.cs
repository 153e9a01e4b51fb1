/*
 * Shows one loading point as a list row with two columns: its name, and its LeverArmLon as
 * two-decimal text in the current culture, so 1.5 becomes "1.50".
 */
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
    class LoadingPointGridRow : DataListViewItem
    {
        LoadingPointBase loadingPoint;

        public LoadingPointGridRow(LoadingPointBase loadingPoint)
        {
            this.loadingPoint = loadingPoint;
            Refresh();
        }

        public LoadingPointBase LoadingPoint
        {
            get { return loadingPoint; }
        }

        protected override void CreateSubItems()
        {
            SetColumnText(new string[] { loadingPoint.Name, loadingPoint.LeverArmLon.ToString("f2") });
        }
    }
}
