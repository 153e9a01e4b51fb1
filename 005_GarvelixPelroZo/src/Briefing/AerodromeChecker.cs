/*
 * Two map highlighters decide which aerodromes to mark and draw a caption bubble above each marked
 * one. AirfieldPassesFilter returns null for no match, or a list that DrawSpeechBubble later
 * receives as its data argument and casts back to the same list type. The runway highlighter keeps
 * runways that meet a minimum length and, optionally, have a hard surface. The fuel highlighter
 * keeps the acceptable fuels and prefers live prices over static fuel entries. Its drawing colours
 * cheap and expensive prices using per-currency price lists that BeforeRenderPass collects, so
 * that method must run first in each pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing {

	/// <summary>
	/// Marks airfields that have at least one runway of RequiredLength or more, and when
	/// RequireHard is set that runway must also be asphalt or concrete.
	/// </summary>
	class RunwayAvailabilityAirfieldHighlighter : AirfieldHighlighter {

		private float requiredLength;

		private bool requireHard;

		public RunwayAvailabilityAirfieldHighlighter(float requiredLength, bool requireHard) {
			this.requiredLength = requiredLength;
			this.requireHard = requireHard;
		}

		/// <summary>
		/// Assigning a different value raises OnChanged, while assigning the current value raises
		/// nothing.
		/// </summary>
		public float RequiredLength {
			get { return requiredLength; }
			set {
				if (value != requiredLength) {
					requiredLength = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public bool RequireHard {
			get { return requireHard; }
			set {
				if (value != requireHard) {
					requireHard = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Runways that qualify are sorted shortest first. Example with RequiredLength 600 and
		/// RequireHard true: runways of 800 concrete, 700 grass and 500 asphalt leave only the 800
		/// concrete one.
		/// </summary>
		public override object AirfieldPassesFilter(Aerodrome airfield, AirfieldLiveData liveData) {
			List<Runway> runways = new List<Runway>();
			foreach (Runway runway in airfield.Runways) {
				if (runway.Length >= RequiredLength && (!RequireHard || IsSurfaceHard(runway.SurfaceType))) {
					runways.Add(runway);
				}
			}

			runways.Sort(delegate (Runway s1, Runway s2) { return s1.Length.CompareTo(s2.Length); });
			if (runways.Count == 0) {
				return null;
			} else {
				return runways;
			}
		}

		/// <summary>
		/// Every surface type other than asphalt and concrete counts as not hard.
		/// </summary>
		private static bool IsSurfaceHard(RunwaySurfaceType surface) {
			return (surface == RunwaySurfaceType.Asphalt)
				|| (surface == RunwaySurfaceType.Concrete);
		}

		/// <summary>
		/// data must be the List&lt;Runway&gt; built by AirfieldPassesFilter, otherwise the cast
		/// throws.
		/// </summary>
		public override Rectangle DrawSpeechBubble(DrawingContext context, PointF point, Font font, AirfieldLiveData liveData, float scale, object data) {
			List<Runway> runways = (List<Runway>) data;

			int padding = (int) (UIElementSize.StandardPadding * scale);

			Color bg1 = PelroZoColorTable.NotamItemEBackgroundColor1;
			Color bg2 = PelroZoColorTable.NotamItemEBackgroundColor2;
			Color fg = ColorUtility.Black;

			string[] strings = new string[runways.Count];
			for (int i = 0; i < runways.Count; i++) {
				strings[i] = (FormattingOptions.Default.FormatLength(runways[i].Length, true) + " " + runways[i].SurfaceType);
			}

			// The width is the widest line and the height is the sum of all line heights, each
			// plus padding on both sides. lineHeight keeps only the last measured height and is
			// used for every row. Example: lines of 40x12 and 55x12 with padding 4 give 63x32.
			Size sensible = new Size(0, 0);
			int lineHeight = 0;
			foreach (string s in strings) {
				Size measured = context.MeasureText(s, font);
				lineHeight = measured.Height;
				sensible.Width = Math.Max(sensible.Width, measured.Width);
				sensible.Height += measured.Height; // multi-lined
			}
			sensible.Width += (padding * 2);
			sensible.Height += (padding * 2);
			Size actual = sensible;

			// The bubble is centred horizontally on point, and its bottom edge sits 3 mm above
			// point, leaving room for the tail.
			Rectangle fullArea = new Rectangle(
				(int) point.X - (actual.Width / 2),
				(int) point.Y - actual.Height - (int) ScaledRendering.MM(3.0f),
				actual.Width,
				actual.Height
			);

			SpeechBubbles.DrawSpeechBubble(context, fullArea, point, padding, bg1, bg2, fg, Math.Max(ScaledRendering.MM(0.25f), 1.0f));

			// Rectangle is a struct, so this copy keeps the full bubble bounds for the return
			// value. The inflate then insets the text area by padding/2 on the left and right and
			// by padding on the top and bottom.
			Rectangle clippedArea = fullArea;
			fullArea.Inflate(-padding / 2, -padding);
			int y = fullArea.Y;
			for (int i = 0; i < runways.Count; i++) {
				Rectangle textArea = new Rectangle(fullArea.X, y, fullArea.Width, lineHeight);
				context.DrawText(strings[i], font, textArea, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black);
				y += lineHeight;
			}

			return clippedArea;
		}
	}

	/// <summary>
	/// Marks airfields that offer any of the acceptable fuel types and can colour each listed price
	/// by where it falls among prices seen elsewhere.
	/// </summary>
	class FuelPresenceAirfieldHighlighter : AirfieldHighlighter {

		private List<FuelType> acceptableFuelTypes;

		private string[] fuelDescriptions;

		/// <summary>
		/// Maps each currency to each fuel type's sorted list of distinct prices found in the
		/// current render pass.
		/// </summary>
		private Dictionary<CurrencyType, Dictionary<FuelType, List<decimal>>> priceRangesByCurrency;

		public FuelPresenceAirfieldHighlighter(IEnumerable<FuelType> acceptableFuelTypes) {
			this.acceptableFuelTypes = new List<FuelType>(acceptableFuelTypes);
			fuelDescriptions = new string[6];
			for (int i = 0; i < fuelDescriptions.Length; ++i) {
				fuelDescriptions[i] = WeightBalanceFuel.GetShortFuelType((FuelType) i);
			}
			priceRangesByCurrency = new Dictionary<CurrencyType, Dictionary<FuelType, List<decimal>>>();
		}

		/// <summary>
		/// Returns null when either the currency or the fuel type has no entry.
		/// </summary>
		public List<decimal> GetPriceRange(CurrencyType currency, FuelType fuelType) {
			Dictionary<FuelType, List<decimal>> byCurrency;
			if (!priceRangesByCurrency.TryGetValue(currency, out byCurrency)) {
				return null;
			}
			List<decimal> prices;
			if (!byCurrency.TryGetValue(fuelType, out prices)) {
				return null;
			}
			return prices;
		}

		/// <summary>
		/// airfields and liveDatas are parallel arrays read by the same index. Clearing first drops
		/// prices left from the previous pass. Prices are grouped by currency so that amounts in
		/// different currencies are never compared.
		/// </summary>
		public override void BeforeRenderPass(Aerodrome[] airfields, AirfieldLiveData[] liveDatas) {
			priceRangesByCurrency.Clear();
			for (int i = 0; i < airfields.Length; ++i) {
				Aerodrome airfield = airfields[i];
				AirfieldLiveData liveData = liveDatas[i];

				if (liveData == null) {
					continue;
				}

				Dictionary<FuelType, List<decimal>> priceRanges;
				if (!priceRangesByCurrency.TryGetValue(liveData.Currency, out priceRanges)) {
					priceRanges = new Dictionary<FuelType, List<decimal>>();
					priceRangesByCurrency[liveData.Currency] = priceRanges;
				}

				foreach (FuelType fuel in acceptableFuelTypes) {
					AirfieldFuelPrice fuelType = liveData.GetFuelPrice(fuel);
					if (fuelType == null) {
						continue;
					}

					List<decimal> priceList;
					if (!priceRanges.TryGetValue(fuel, out priceList)) {
						priceList = new List<decimal>();
						priceRanges[fuel] = priceList;
					}
					// Each distinct price is stored once, and the list is re-sorted after every
					// insert so that the quartile indexing in DrawSpeechBubble reads ordered
					// values.
					if (!priceList.Contains(fuelType.Price)) {
						priceList.Add(fuelType.Price);
					}
					priceList.Sort();
				}
			}
		}

		public IEnumerable<FuelType> AcceptableFuelTypes {
			get { return acceptableFuelTypes; }
		}

		public bool AvGas100LL {
			get { return acceptableFuelTypes.Contains(FuelType.AvGas100LL); }
			set { SetFuelType(FuelType.AvGas100LL, value); }
		}

		public bool AvGasUL91 {
			get { return acceptableFuelTypes.Contains(FuelType.AvGasUL91); }
			set { SetFuelType(FuelType.AvGasUL91, value); }
		}

		public bool Mogas {
			get { return acceptableFuelTypes.Contains(FuelType.Mogas); }
			set { SetFuelType(FuelType.Mogas, value); }
		}

		public bool JetA {
			get { return acceptableFuelTypes.Contains(FuelType.JetA); }
			set { SetFuelType(FuelType.JetA, value); }
		}

		public bool Diesel {
			get { return acceptableFuelTypes.Contains(FuelType.MoDiesel); }
			set { SetFuelType(FuelType.MoDiesel, value); }
		}

		public bool Electricity {
			get { return acceptableFuelTypes.Contains(FuelType.Electricity); }
			set { SetFuelType(FuelType.Electricity, value); }
		}

		/// <summary>
		/// Adds or removes the type as needed, and raises OnChanged on every call even when the
		/// list did not change.
		/// </summary>
		private void SetFuelType(FuelType fuelType, bool acceptable) {
			if (acceptable && !acceptableFuelTypes.Contains(fuelType)) {
				acceptableFuelTypes.Add(fuelType);
			} else if (!acceptable && acceptableFuelTypes.Contains(fuelType)) {
				acceptableFuelTypes.Remove(fuelType);
			}
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Live prices are added first. A static fuel entry is added only for a type that has no
		/// live price, so each type appears once. The list mixes AirfieldFuelPrice and AirfieldFuel
		/// objects.
		/// </summary>
		public override object AirfieldPassesFilter(Aerodrome airfield, AirfieldLiveData liveData) {
			List<object> fuels = new List<object>();
			List<FuelType> haveAdded = new List<FuelType>();
			if (liveData != null && liveData.HasFuelPrices) {
				foreach (AirfieldFuelPrice fuelPrice in liveData.FuelPrices) {
					if (acceptableFuelTypes.Contains(fuelPrice.FuelType)) {
						fuels.Add(fuelPrice);
						haveAdded.Add(fuelPrice.FuelType);
					}
				}
			}
			foreach (AirfieldFuel fuel in airfield.Fuel) {
				if (acceptableFuelTypes.Contains(fuel.Type) && !haveAdded.Contains(fuel.Type)) {
					fuels.Add(fuel);
					haveAdded.Add(fuel.Type);
				}
			}
			if (fuels.Count == 0) {
				return null;
			}
			return fuels;
		}

		public override Rectangle DrawSpeechBubble(DrawingContext context, PointF point, Font font, AirfieldLiveData liveData, float scale, object data) {
			List<object> fuels = (List<object>) data;

			int padding = (int) (UIElementSize.StandardPadding * scale);

			Color bg1 = PelroZoColorTable.NotamItemEBackgroundColor1;
			Color bg2 = PelroZoColorTable.NotamItemEBackgroundColor2;
			Color fg = ColorUtility.Black;

			bool specificPriceColours = false;

			// When the only listed fuel has a price, the whole bubble is tinted instead of a
			// single line.
			AirfieldFuelPrice priceFuel = fuels.Count == 1 ? fuels[0] as AirfieldFuelPrice : null;
			if (priceFuel != null) {
				List<decimal> range = GetPriceRange(liveData.Currency, priceFuel.FuelType);
				// At least two distinct prices are needed for a comparison. Example with prices
				// 1.80, 1.90, 2.00, 2.10 and 2.20: bottom is at index (int)1.25 = 1, giving 1.90,
				// and top is at index (int)3.75 = 3, giving 2.10. A price of 1.90 or less turns
				// green, 2.10 or more turns orange, and anything between keeps the default
				// colours.
				if (range.Count >= 2) {
					decimal bottom = range[(int)(range.Count * 0.25)];
					decimal top = range[(int) (range.Count * 0.75)];
					if (priceFuel.Price <= bottom) {
						bg1 = ColorUtility.FromArgb(223, 255, 53);
						bg2 = ColorUtility.FromArgb(120, 201, 0);
						fg = ColorUtility.FromArgb(17, 93, 0);
					} else if (priceFuel.Price >= top) {
						bg1 = ColorUtility.FromArgb(250, 167, 69);
						bg2 = ColorUtility.FromArgb(244, 113, 0);
						fg = ColorUtility.FromArgb(131, 53, 13);
					}
					// This flag is set even when the default colours are kept, and it stops the
					// per-line gradients below from being drawn.
					specificPriceColours = true;
				}
			}

			string[] strings = new string[fuels.Count];
			for (int i = 0; i < fuels.Count; ++i) {
				AirfieldFuelPrice fuelPrice = fuels[i] as AirfieldFuelPrice;
				AirfieldFuel fuel = fuels[i] as AirfieldFuel;
				if (fuelPrice != null) {
					// The price goes through ConvertLiquidVolumeBack before it is formatted in the
					// airfield's currency. Static fuel entries show only the short type name.
					strings[i] =
						WeightBalanceFuel.GetShortFuelType(fuelPrice.FuelType) + " " +
						CurrencyInformation.FormatCurrency(liveData.Currency, (decimal) FormattingOptions.Default.ConvertLiquidVolumeBack((double) fuelPrice.Price));
				} else {
					strings[i] = WeightBalanceFuel.GetShortFuelType(fuel.Type);
				}
			}

			Size sensible = new Size(0, 0);
			int lineHeight = 0;
			foreach (string s in strings) {
				Size measured = context.MeasureText(s, font);
				lineHeight = measured.Height;
				sensible.Width = Math.Max(sensible.Width, measured.Width);
				sensible.Height += measured.Height; // multi-lined
			}
			sensible.Width += (padding * 2);
			sensible.Height += (padding * 2);
			Size actual = sensible;

			Rectangle fullArea = new Rectangle(
				(int) point.X - (actual.Width / 2),
				(int) point.Y - actual.Height - (int) ScaledRendering.MM(3.0f),
				actual.Width,
				actual.Height
			);

			SpeechBubbles.DrawSpeechBubble(context, fullArea, point, padding, bg1, bg2, fg, Math.Max(ScaledRendering.MM(0.25f), 1.0f));

			Rectangle clippedArea = fullArea;
			fullArea.Inflate(-padding / 2, -padding);
			int y = fullArea.Y;
			for (int i = 0; i < fuels.Count; ++i) {
				Rectangle textArea = new Rectangle(fullArea.X, y, fullArea.Width, lineHeight);

				AirfieldFuelPrice fuelPrice = fuels[i] as AirfieldFuelPrice;
				// When several fuels are listed, each priced line gets its own green or orange
				// gradient behind the text, using the same quartile thresholds as the single-fuel
				// case.
				if (fuelPrice != null && !specificPriceColours) {
					List<decimal> range = GetPriceRange(liveData.Currency, fuelPrice.FuelType);
					if (range.Count >= 2) {
						decimal bottom = range[(int)(range.Count * 0.25)];
						decimal top = range[(int)(range.Count * 0.75)];
						if (fuelPrice.Price <= bottom) {
							context.DrawVerticalGradient(textArea, new Color[] { ColorUtility.FromArgb(223, 255, 53), ColorUtility.FromArgb(120, 201, 0) }, new float[] { 0, 1 });
						} else if (fuelPrice.Price >= top) {
							context.DrawVerticalGradient(textArea, new Color[] { ColorUtility.FromArgb(250, 167, 69), ColorUtility.FromArgb(244, 113, 0) }, new float[] { 0, 1 });
						}
					}
				}

				context.DrawText(strings[i], font, textArea, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black);
				y += lineHeight;
			}

			return clippedArea;
		}
	}
}
