/*
 * Shows one airfield's details in a table, switching between an approach view and an admin view
 * with a two-button radio group in the header. The approach view lists elevation with a pressure
 * difference, circuits, frequencies and active runways. The admin view lists recorded fuel prices,
 * contact rows, sunrise and sunset, fuel availability, hours, remarks and operator. The
 * InformationType setter keeps the radio buttons in step and calls Populate, and PopulateCore
 * builds the categories for whichever type is current. Contact rows open the dialer, a browser or
 * a mail link through click handlers or the EmailItem row type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;
using Garvelix.PelroZo;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Briefing;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Planning
{
	internal class AdminInformationScreen : SimpleTableViewController
	{
		#region Private members...

		/// <summary>
		/// Starts at the enum's default value, and the constructor reads it to decide which button
		/// is checked first.
		/// </summary>
		private AirfieldInformationType informationType;
		
		private Aerodrome airfield;
		private FuelPriceManager fuelPriceManager;
		
		private RadioGroup radioGroup;
		private RadioButton buttonAdmin;
		private RadioButton buttonApproach;

		#endregion
		#region Life and Death...

		/// <summary>
		/// Instantiates a new AdminInformationScreen.
		/// </summary>
		public AdminInformationScreen( Context context, Aerodrome airfield, FuelPriceManager fuelPriceManager ): base( context )
		{
			this.airfield = airfield;
			this.fuelPriceManager = fuelPriceManager;
			
			// When an ICAO entity exists, its identifier is put in front of the name, separated by
			// a space.
			this.Title = airfield.Name;
			
			if ( airfield.IcaoEntity != null )
				Title = airfield.IcaoEntity.Identifier + " " + Title;
			
			ToolBar.Visibility = ViewStates.Gone;
			
			radioGroup = new RadioGroup( Context ) { Orientation = Orientation.Horizontal };
			radioGroup.SetHorizontalGravity( GravityFlags.Center );
			
			buttonAdmin = new RadioButton( Context ) { Text = "Admin" };
			buttonAdmin.SetTextColor( Android.Graphics.Color.Black );
			buttonAdmin.SetTextSize( ComplexUnitType.Dip, FontSizing.ScaleFontSize( 26 ) );
			
			buttonApproach = new RadioButton( Context ) { Text = "Approach" };
			buttonApproach.SetTextColor( Android.Graphics.Color.Black );
			buttonApproach.SetTextSize( ComplexUnitType.Dip, FontSizing.ScaleFontSize( 26 ) );
			
			radioGroup.AddView( buttonAdmin );
			radioGroup.AddView( buttonApproach );
			
			// The handler is attached before the initial Checked assignments below, so any check
			// events they raise go through the setter, whose equality guard stops them from
			// repopulating when the type is unchanged.
			this.radioGroup.CheckedChange += OnRadioGroupValueChanged;
			
			buttonAdmin.Checked = InformationType == AirfieldInformationType.Admin;
			buttonApproach.Checked = InformationType == AirfieldInformationType.Approach;
			
			HeaderView = radioGroup;
		}
		
		private void OnRadioGroupValueChanged( object sender, RadioGroup.CheckedChangeEventArgs e )
		{
			// Any change in the group maps to Admin when the admin button is checked, and to
			// Approach otherwise.
			if ( buttonAdmin.Checked )
				InformationType = AirfieldInformationType.Admin;
			else
				InformationType = AirfieldInformationType.Approach;
		}

		#endregion
		#region Public interface...
		
		/// <summary>
		/// Gets or sets the type of the airfield information displayed.
		/// </summary>
		/// <value>The type of the information.</value>
		public AirfieldInformationType InformationType
		{
			get { return informationType; }
			set
			{
				// This guard ends the loop: checking a button below raises CheckedChange, which
				// calls this setter again with the same value and returns here.
				if ( value == informationType )
					return;
				
				informationType = value;
				
				// Checking one button inside the RadioGroup unchecks the other, so only the
				// matching button stays selected.
				if ( value == AirfieldInformationType.Admin )
					buttonAdmin.Checked = true;
				else
					buttonApproach.Checked = true;
				
				Populate();
			}
		}
		
		/// <summary>
		/// Categories are appended in a fixed order. Each block tests InformationType, so only the
		/// approach blocks or only the admin blocks contribute to a given build.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> cats = new List<TableViewCategory>();
			List<TableViewItem> items;
			
			// A NaN elevation means it is unknown, so the elevation row is left out.
			if ( InformationType == AirfieldInformationType.Approach && ( ! float.IsNaN( airfield.Elevation ) ) )
			{
				items = new List<TableViewItem>();
				
				string h = FormattingOptions.Default.FormatVerticalDistance( airfield.Elevation );
				// p is 1013.25 hPa minus the pressure that Altimetry gives for the elevation. "n0"
				// then rounds it to a whole number with group separators, so 12.6 shows as "13
				// hPa".
				float p = 1013.25f - (float) Altimetry.ConvertAltitudeToPressure( airfield.Elevation );
				
				h += ", " + p.ToString( "n0" ) + " hPa";
				
				items.Add( new TableViewDetailItem( LanguageStrings.HeadingElevation, h ) { Style = TableCellLayout.Value1 } );
				
				cats.Add( new TableViewCategory( null, items ) );
			}

			if ( airfield.Circuits.Length > 0 && InformationType == AirfieldInformationType.Approach )
			{
				items = new List<TableViewItem>();
				
				items.Add( new TableViewTextItem( airfield.Circuits ) );
				
				cats.Add( new TableViewCategory( "Circuits", items ) );
			}
			
			if ( airfield.Frequencies.Count > 0 && InformationType == AirfieldInformationType.Approach )
			{
				
				items = new List<TableViewItem>();

				foreach ( RadioStation f in airfield.Frequencies )
				{
					// Frequencies are padded to three digits on each side of the point, so 118.5
					// shows as "118.500".
					items.Add( new TableViewThreeItem( GetCallsign( f ), f.Qualifier, f.FrequencyMhz.ToString( "000.000" ), System.Drawing.Color.Transparent ) );
				}
				
				cats.Add( new TableViewCategory( LanguageStrings.HeadingFrequencies, items ) );
			}
			
			if ( InformationType == AirfieldInformationType.Approach )
			{
				// Only active runways are shown, and each one gets its own category titled with
				// its identifier.
				foreach ( Runway r in airfield.Runways )
				{
					if ( r.Active )
					{
						items = new List<TableViewItem>();

						// With length 1200 and width 30 this gives "1,200m x 30m" (the separator
						// depends on culture). A NaN width leaves just "1,200m".
						string d = r.Length.ToString( "n0" ) + "m";
						
						if ( ! float.IsNaN( r.Width ) )
							d += " x " + r.Width.ToString( "n0" ) + "m";

						items.Add( new TableViewDetailItem( "Dimensions", d ) { Style = TableCellLayout.Value1 } );
						items.Add( new TableViewDetailItem( "Surface", r.SurfaceType.ToString() ) { Style = TableCellLayout.Value1 } );

						if ( r.Notes.Length > 0 )
							items.Add( new TableViewDetailItem( "Notes", r.Notes ) { Style = TableCellLayout.Value1 } );
						
						cats.Add( new TableViewCategory( "Runway " + r.Identifier, items ) );
					}
				}
			}
			
			if ( InformationType == AirfieldInformationType.Admin )
			{
				items = new List<TableViewItem>();

				foreach ( FuelPriceEntry p in fuelPriceManager.FindPrices( airfield.Position ) )
				{
					string fuelType = WeightBalanceFuel.GetFriendlyFuelType( p.FuelType );
					// The stored price goes through ConvertLiquidVolumeBack, so it matches the
					// volume unit named in the category heading.
					string price =  CurrencyInformation.FormatCurrency( p.Currency, (decimal) FormattingOptions.Default.ConvertLiquidVolumeBack( (double) p.Price ) );
					
					TimeSpan age = DateTime.UtcNow - p.Recorded;
					
					System.Drawing.Color highlight;
					
					// Age buckets: under 7 days gets a green tint blended with white, 7 to under
					// 30 days gets no tint, and 30 days or more gets a red tint. An age of 10.5
					// days is untinted and reads "Recorded 10 days ago", because the cast
					// truncates.
					if ( age.TotalDays < 7 )
					{
						highlight = ColorUtility.InterpolateColors( ColorUtility.Green, ColorUtility.White, 0.8f );
					}
					else if ( age.TotalDays < 30 )
					{
						highlight = ColorUtility.Transparent;
					}
					else
					{
						highlight = ColorUtility.InterpolateColors( ColorUtility.Red, ColorUtility.White, 0.8f );
					}
					
					string comment = "Recorded " + ( (int) age.TotalDays ).ToString() + " days ago";

					items.Add( new TableViewThreeItem( fuelType, comment, price, highlight ) );
				}

				// A placeholder row keeps the fuel price category and its footer visible when no
				// prices are found.
				if ( items.Count == 0 )
					items.Add( new TableViewItem( LanguageStrings.DataNone ) );
				
				cats.Add( new TableViewCategory( LanguageStrings.HeadingFuelPrices + " (" + FormattingOptions.Default.GetLiquidVolumeUnits() + ")", items ) );
				
				// The last category at this point is the fuel price category just added, so the
				// footer lands on it.
				cats[ cats.Count - 1 ].Footer = "To share a fuel price for this airfield, touch and hold on the map";
			}

			if ( InformationType == AirfieldInformationType.Admin )
			{
			
				items = new List<TableViewItem>();
				
				if ( airfield.Telephone.Length > 0 )
				{
					items.Add( new TwoLineDetailItem( "Telephone", airfield.Telephone ) { Style = TableCellLayout.Value2 } );
					// The last item is the one just added, so the dial handler is attached to the
					// telephone row.
					items[ items.Count - 1 ].Clicked += OnPprClicked;
				}
				
				if ( airfield.Url.Length > 0 )
				{
					items.Add( new TableViewDetailItem( "Website", airfield.Url ) { Style = TableCellLayout.Value2 } );
					items[ items.Count - 1 ].Clicked += OnWebsiteClicked;
				}
				
				if ( airfield.Email.Length > 0 )
				{
					// No Clicked handler is attached because EmailItem handles clicks itself in
					// OnClicked.
					items.Add( new EmailItem( "Email", airfield.Email ) { Style = TableCellLayout.Value2 } );
				}

				if ( airfield.LandingFee.Length > 0 )
					items.Add( new TwoLineDetailItem( "Landing Fee", airfield.LandingFee ) { Style = TableCellLayout.Value2 } );

				DateTime time = DateTime.UtcNow;
				
				// The two calculations use the same position and UTC time and differ only in their
				// final flag. Each row below needs both results.
				SunCalculations sun = SunCalculations.ForDate( airfield.Position.LatitudeInDegrees, airfield.Position.LongitudeInDegrees, time, false );
				SunCalculations summersun = SunCalculations.ForDate( airfield.Position.LatitudeInDegrees, airfield.Position.LongitudeInDegrees, time, true );

				// DateTime.MinValue is treated as having no sunrise. The row lists summersun first
				// and then sun, and any time falling on a different date from now is shown with
				// its date.
				if ( sun.Sunrise != DateTime.MinValue && summersun.Sunrise != DateTime.MinValue )
				{
					string riseString = ( summersun.Sunrise.Date != time.Date ) ? FormattingOptions.Default.FormatDateTime( summersun.Sunrise, false ) : FormattingOptions.Default.FormatTime( summersun.Sunrise );
					riseString += ", " + ( ( sun.Sunrise.Date != time.Date ) ? FormattingOptions.Default.FormatDateTime( sun.Sunrise, false ) : FormattingOptions.Default.FormatTime( sun.Sunrise ) );
					
					items.Add( new TableViewDetailItem( SettingsScreen.TrimColon( LanguageStrings.LabelSunrise ), riseString ) { Style = TableCellLayout.Value2 } );
				}
				
				if ( sun.Sunset != DateTime.MinValue && summersun.Sunset != DateTime.MinValue )
				{
					// Sunset is listed in the opposite order to sunrise: sun first, then
					// summersun.
					string setString = ( sun.Sunset.Date != time.Date ) ? FormattingOptions.Default.FormatDateTime( sun.Sunset, false ) : FormattingOptions.Default.FormatTime( sun.Sunset );
					setString += ", " + ( ( summersun.Sunset.Date != time.Date ) ? FormattingOptions.Default.FormatDateTime( summersun.Sunset, false ) : FormattingOptions.Default.FormatTime( summersun.Sunset ) );
					
					items.Add( new TableViewDetailItem( SettingsScreen.TrimColon( LanguageStrings.LabelSunset ), setString ) { Style = TableCellLayout.Value2 } );
				}

				// This untitled category is added even when it holds no items.
				cats.Add( new TableViewCategory( null, items ) );
			}
			

			if ( InformationType == AirfieldInformationType.Admin )
			{
				if ( airfield.Fuel.Length > 0 )
				{
					items = new List<TableViewItem>();
					
					foreach ( AirfieldFuel f in airfield.Fuel )
					{
						string fuelType = WeightBalanceFuel.GetFriendlyFuelType( f.Type );
						items.Add( new TableViewDetailItem( fuelType, f.Comments ) { Style = TableCellLayout.Value1 } );
					}
					
					cats.Add( new TableViewCategory( "Fuel Availability", items ) );
				}
			}
			
			if ( InformationType == AirfieldInformationType.Admin )
			{
				if ( airfield.OpeningHours.Length > 0 )
				{
					items = new List<TableViewItem>();
					items.Add( new TableViewTextItem( airfield.OpeningHours ) );
					cats.Add( new TableViewCategory( "Hours", items ) );
				}

				if ( airfield.Remarks.Length > 0 )
				{
					items = new List<TableViewItem>();
					items.Add( new TableViewTextItem( airfield.Remarks ) );
					cats.Add( new TableViewCategory( "Remarks", items ) );
				}
				
				if ( airfield.Operator.Length > 0 )
				{
					items = new List<TableViewItem>();
					items.Add( new TableViewTextItem( airfield.Operator ) );
					cats.Add( new TableViewCategory( "Operator", items ) );
				}
			}
			
			return new TableViewItemSource( cats );
		}
		
		/// <summary>
		/// A designation of exactly "ATIS" is returned as it is. Otherwise a non-empty callsign
		/// wins, and an empty callsign falls back to the designation, so a station with no callsign
		/// and designation "TWR" shows "TWR".
		/// </summary>
		private string GetCallsign( RadioStation f )
		{
			if ( f.Designation == "ATIS" )
				return f.Designation;
			else if ( f.Callsign.Length > 0 )
			{
				if ( f.Designation == "ATIS" && !f.Callsign.EndsWith( "information", StringComparison.OrdinalIgnoreCase ) && !f.Callsign.EndsWith( "atis", StringComparison.OrdinalIgnoreCase ) )
					return f.Callsign + " ATIS";
				
				return f.Callsign;
			}
			else
				return f.Designation;
		}
		
		private void OnPprClicked( object sender, EventArgs e )
		{
			// ActionDial opens the dialer with the number filled in but does not place the call.
			Intent intent = new Intent( Intent.ActionDial );
			string uri = "tel:" + airfield.Telephone;
			
			intent.SetData( Android.Net.Uri.Parse( uri ) );
			
			// A failure to start the activity, such as no app handling the intent, is swallowed
			// and nothing happens.
			try { Context.StartActivity( intent ); } catch {}
		}
		
		private void OnWebsiteClicked( object sender, EventArgs e )
		{
			string uri = airfield.Url;
			
			if ( ! uri.StartsWith( "http://", StringComparison.InvariantCultureIgnoreCase ) && ! uri.StartsWith( "https://", StringComparison.InvariantCultureIgnoreCase ) )
				uri = "http://" + uri;
			
			UserInterfaceServices.Instance.OpenUrl( uri );
		}
		
		#endregion
	}
	
	/// <summary>
	/// Row that shows a label with an address. On a click it dismisses popovers, then opens a
	/// mailto link when the value contains '@', or opens the value itself as a URL otherwise.
	/// </summary>
	internal class EmailItem : TwoLineDetailItem
	{
		private string email;
		
		public EmailItem( string text, string email ) : base( text, email )
		{
			this.email = email;
		}

		protected internal override void OnClicked( EventArgs e )
		{
			base.OnClicked( e );
			
			UserInterfaceHelpers.DismissPopovers();

			if ( email.IndexOf( '@' ) != -1 )
				UserInterfaceServices.Instance.OpenUrl( "mailto:" + email );
			else
				UserInterfaceServices.Instance.OpenUrl( email );
		}
	}
	
	/// <summary>
	/// Detail row type used for the telephone, landing fee and email rows. Its OnWillAppear
	/// override only calls the base, so it behaves like TableViewDetailItem.
	/// </summary>
	internal class TwoLineDetailItem : TableViewDetailItem
	{
		public TwoLineDetailItem( string text, string detail ) : base( text, detail )
		{
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
		}
	}
}
