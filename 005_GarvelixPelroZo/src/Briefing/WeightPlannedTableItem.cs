/*
 * A numeric table row bound to the mass at one loading point in a journey's weight and balance. It
 * shows the formatted mass, redisplays it while visible whenever the results change, and parses
 * edits back through the mass formatter into the model.
 */
using System;
using Android.Text;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing;

internal class WeightPlannedTableItem : TableViewBoundTextFieldItem
	{
		Journey journey;
		WeightLoadingPoint loadingPoint;

		public WeightPlannedTableItem(Journey journey, WeightLoadingPoint loadingPoint)
			: base(loadingPoint.Name, null, null)
		{
			this.journey = journey;
			this.loadingPoint = loadingPoint;
			// Requests a decimal number keyboard for typing mass.
			InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
			ClearsOnFocus = true;
		}

		protected override void OnEditingCommitted()
		{
 			base.OnEditingCommitted();
			// After a commit the text is rewritten from the model, so it shows the value as stored
			// and formatted.
			NotifyBoundValueChanged();
			HasError = false;
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
			// This subscription matches the removal in OnDidDisappear, so only visible rows listen
			// for changes.
			journey.WeightBalanceFuel.ResultsChanged += OnDependentItemChanged;
		}

		protected override void OnDidDisappear(TableCell cell)
		{
			base.OnDidDisappear(cell);
			journey.WeightBalanceFuel.ResultsChanged -= OnDependentItemChanged;
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			NotifyBoundValueChanged();
		}

		protected override void NotifyBoundValueChanged()
		{
			((TextView)Control).Text = FormattingOptions.Default.FormatMass(journey.WeightBalanceFuel.GetLoadingPointValue(loadingPoint));
		}

		protected override void PushEditorValue(string valueString)
		{
			double mass = FormattingOptions.Default.ConvertMassBack(valueString);
			if (double.IsNaN(mass))
			{
				// An entry that cannot be parsed is reported by throwing instead of storing NaN in
				// the model.
				throw new Exception();
			}
			else
			{
				journey.WeightBalanceFuel.SetLoadingPointValue(loadingPoint, mass);
			}
		}
	}
