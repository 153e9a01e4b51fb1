/*
 * Builds a table screen describing one map entity: its general key/value information first, then,
 * for airspace, notices about the NOTAM, document or TFR that created it, each NOTAM and AUP
 * alteration found for it, and warnings when the matching NOTAM or AUP data is missing or stale.
 * Several helpers append rows to the last category added, so the order of calls matters. Rows
 * carry their payload in Tag and, when clicked, open a NOTAM, a website, a phone dialer or a
 * downloaded SUP document. The dismissed flag stops the async SUP lookup from showing messages
 * after the screen has gone.
 */
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System.Drawing;
using System.Linq;
using System;


namespace Garvelix.PelroZo
{
	internal class EntityInformationScreen : SimpleTableViewController
	{
		private readonly ApplicationEnvironment environment;
		private readonly Garvelix.Aviation.DataManager dataManager;
		private readonly Entity entity;
		/// <summary>
		/// True while the screen is off view (set in OnDisappearing, cleared in OnAppearing);
		/// OnFindSup checks it after each await.
		/// </summary>
		private bool dismissed;

		public EntityInformationScreen(ApplicationEnvironment environment, Garvelix.Aviation.DataManager dataManager, Entity entity)
		{
			this.environment = environment;
			this.dataManager = dataManager;
			this.entity = entity;

			Title = entity.ToString(EntityInformationFormattingType.NameOnly);
			// OnFindSup blanks this text when a search starts.
			EmptyText = "There is no further information to display.";
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			// General information goes first so that the airspace notices and alterations follow
			// it.
			PopulateItemsWithInformation(categories, entity, dataManager);

			AirspaceEntity airspace = entity as AirspaceEntity;
			if (airspace != null)
				AddAirspaceAlterations(categories, airspace);

			return new TableViewItemSource(categories);
		}

		private void AddAirspaceAlterations(List<TableViewCategory> categories, AirspaceEntity airspace)
		{
			NotamExplicitAirspace notamairspace = airspace as NotamExplicitAirspace;
			if (notamairspace != null)
			{
				string message = string.Format(LanguageStrings.NoticeAirspaceEstablishedByNotamWithTimes, notamairspace.Notam.GetFriendlyEffective());
				AddInfoMessage(categories, message);
				// AddInfoMessage has just appended a one-item category, so the last category is
				// that notice and the button lands beneath it in the same group.
				var items = categories[categories.Count - 1].Items;
				items.Add(new TableViewItem("Show NOTAM") { Tag = notamairspace.Notam, Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnShowNotam;
			}

			DynamicDataAirspace dataAirspace = airspace as DynamicDataAirspace;
			if (dataAirspace != null)
			{
				var tfrData = dataAirspace.Data as TfrDynamicData;

				// Plate data gets a document notice, and TFR data gets a notice naming its NOTAM
				// id; any other data type adds nothing here.
				if (dataAirspace.Data is PlateDynamicData)
				{
					string message = string.Format(LanguageStrings.NoticeAirspaceEstablishedByDocumentWithTimes, dataAirspace.Data.GetFriendlyEffective());
					AddInfoMessage(categories, message);
				}
				else if (tfrData != null)
				{
					string message = string.Format("This airspace is established by TFR {0}, with validity times {1}.", tfrData.NotamId,
													dataAirspace.Data.GetFriendlyEffective());
					AddInfoMessage(categories, message);
				}
				// Appends to the category the plate branch just created; the row's Tag is the
				// airspace, which OnFindSup unwraps back to its PlateDynamicData.
				if (dataAirspace.Data is PlateDynamicData)
				{
					var items = categories[categories.Count - 1].Items;
					items.Add(new TableViewItem("Find SUP") { Tag = dataAirspace });
					items[items.Count - 1].Clicked += OnFindSup;
				}
			}

			// The result may be null; the loops below fall back to empty lists so both counts stay
			// zero.
			var alterations = dataManager.AirspaceAlterationsManager.FindAlterations(airspace, true, dataManager.NotamManager.MappingOptions);
			int notamAlterations = 0;
			foreach (var notam in alterations != null ? alterations.Notams : new List<Notam>())
			{
				AddNotamAlteration(categories, airspace, notam);
				notamAlterations++;
			}

			if (airspace.Active == AirspaceActive.ByNotam || notamAlterations != 0)
			{
				var icao = FindFirFromAirspace(airspace);
				var package = icao != null ? dataManager.NotamManager.GetPackageForFir(icao) : null;
				AirspaceEntity firEntity = icao != null ? dataManager.AirspaceManager.GetFlightInformationRegion(icao) : null;
				// With no FIR found (the geometry crosses the dateline or no FIR holds its
				// centroid), no download notice is shown at all. The FIR's name is preferred and
				// its identifier is the fallback.
				if (icao != null && package == null)
					AddInfoMessage(categories, string.Format(LanguageStrings.NoticeNOTAMDownloadNotPresentTemporary, firEntity != null ? firEntity.Name : icao.Identifier));
				else if (package != null)
				{
					// Stale after two hours: with ValidAt at 09:00 and now at 12:00, a 3-hour
					// difference is reported; with ValidAt at 10:30 nothing is added.
					bool oldNotams = package.ValidAt < DateTime.UtcNow.AddHours(-2);
					if (oldNotams)
					{
						TimeSpan difference = DateTime.UtcNow - package.ValidAt;
						AddInfoMessage(categories, string.Format(LanguageStrings.NoticeNOTAMDownloadNotSupportedTemporaryOld, firEntity != null ? firEntity.Name : icao.Identifier,
																	Garvelix.Aviation.FormattingOptions.Default.FormatTimeSpan(difference)));
					}
				}
			}

			int aupAlterations = 0;
			foreach (var aupChange in alterations != null ? alterations.AupChanges : new List<AupAirspaceChange>())
			{
				AddAupAlteration(categories, airspace, aupChange);
				aupAlterations++;
			}

			if (airspace.Active == AirspaceActive.ByAup || aupAlterations != 0)
			{
				// "No known activations" is claimed only when an AUP with changes is loaded, so
				// missing AUP data is not presented as no activation.
				if (airspace.Active == AirspaceActive.ByAup && aupAlterations == 0 && DoWeHaveAups())
					AddInfoMessage(categories, "There are no known AUP activations of this airspace.");
				if (dataManager.AupManager.CurrentAup != null)
				{
					var aupEffective = dataManager.AupManager.ValidTime;
					// AUP data counts as out of date once its valid time is more than 30 minutes
					// old.
					if (aupEffective < DateTime.UtcNow.AddMinutes(-30))
					{
						TimeSpan difference = DateTime.UtcNow - aupEffective;
						AddInfoMessage(categories, "AUP data is out of date by " + Garvelix.Aviation.FormattingOptions.Default.FormatTimeSpan(difference));
					}
				}
			}
		}

		private void OnShowNotam(object sender, EventArgs e)
		{
			// Tag was set to the Notam when the "Show NOTAM" row was built.
			Notam notam = (Notam)((TableViewItem)sender).Tag;
			UserInterfaceHelpers.PushOnStack(new NotamInspectionScreen(notam));
		}

		private async void OnFindSup(object sender, EventArgs e)
		{
			EmptyText = string.Empty;
			PlateDynamicData data = (PlateDynamicData)((DynamicDataAirspace)((TableViewItem)sender).Tag).Data;

			int plateId = data.PlateId;
			// A known plate is used directly; otherwise a country search keyed by the first two
			// characters of the FIR identifier is run, then the lookup is repeated.
			AirfieldPlate existingPlate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
			if (existingPlate == null)
			{
				IcaoEntity fir = FindFirFromAirspace((AirspaceEntity)entity);
				// Returns without a message when no FIR can be found.
				if (fir == null)
					return;

				Busy = true;
				try
				{
					await environment.PlanningServices.PlateDownloadManager.PerformSearchByCountry(new IcaoCountry(string.Empty, fir.Identifier.Substring(0, 2)), true);
					// One identifier prefix also triggers a search by a fixed product id.
					if (fir.Identifier.Substring(0, 2) == "ED")
						await environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(Guid.Parse("ebe980f7-fac0-4ada-889b-4115ef2d4394"));
				}
				catch (Exception exception)
				{
					// This block has no finally, so Busy is cleared here before returning.
					Busy = false;
					if (!dismissed)
						UserInterfaceServices.Instance.ShowMessage(exception.Message);
					return;
				}

				// Stops once the user has left during the search.
				if (dismissed)
					return;

				Busy = false;

				// Still unknown after searching: returns silently.
				existingPlate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
				if (existingPlate == null)
					return;
			}

			// The path is resolved even when no file exists there yet; the download below saves
			// into it.
			string platePath = environment.PlateFileManager.GetPlateFile(existingPlate);

			if (!File.Exists(platePath))
			{
				Busy = true;
				try
				{
					var downloader = new PlateDownloadQuery(existingPlate);
					await downloader.ExecuteAsync(environment.InternetConnectivity,true);

					// The downloaded temporary file is stored as this plate's file, so the next
					// click skips the download.
					environment.PlateFileManager.SavePlateFile(existingPlate, downloader.TempFile);
				}

				catch (HttpStatusCodeException)
				{
					if (!dismissed)
						UserInterfaceServices.Instance.ShowMessage("Your subscription does not include the requested document.");
					return;
				}
				catch (System.Exception exception)
				{
					if (!dismissed)
						UserInterfaceServices.Instance.ShowMessage("Failed to download SUP: " + exception.Message);
					return;
				}
				finally
				{
					Busy = false;
				}
			}

			// Open popovers are dismissed before the PDF is launched.
			UserInterfaceHelpers.DismissPopovers();
			ShowPdf(platePath, existingPlate.Name);
		}

		private void ShowPdf(string pdfPath, string title)
		{
			PlateWebViewController.LaunchPdf(pdfPath);
		}

		private bool DoWeHaveAups()
		{
			// True only when an AUP is loaded and it has at least one change.
			return dataManager.AupManager.CurrentAup != null && dataManager.AupManager.CurrentAup.Changes.Count() != 0;
		}

		private void AddAupAlteration(List<TableViewCategory> categories, AirspaceEntity airspace, AupAirspaceChange aupChange)
		{
			string title = "Activated by AUP";

			var items = new List<TableViewItem>();
			// Each AUP change gets its own category with its effective time and vertical band,
			// shown as "bottom - top".
			items.Add(new TableViewDetailItem("Effective", aupChange.GetFriendlyEffective()) { Style = TableCellLayout.Value2 });
			items.Add(new TableViewDetailItem(LanguageStrings.LabelVertical, aupChange.Bottom.ToPlainString() + " - " + aupChange.Top.ToPlainString()) { Style = TableCellLayout.Value2 });
			categories.Add(new TableViewCategory(title, items));
		}

		private void AddInfoMessage(List<TableViewCategory> categories, string message)
		{
			var ib = new InfoBubbleView(message);
			var items = new List<TableViewItem>();
			// Callers rely on this single-item, untitled category being the last one added.
			items.Add(new TableViewControlHostItem(ib, 0));
			categories.Add(new TableViewCategory(null, items));
		}

		private IcaoEntity FindFirFromAirspace(AirspaceEntity airspace)
		{
			if (airspace.Geometry.CrossesDateline)
				return null;
			// The outline is projected to the Mercator plane, its centroid is taken there and
			// converted back to a world position, and the FIR containing that point is returned.
			var projection = new MercatorProjection(96);
			PointF centroid = PolygonUtilities.ComputeCentroid(MapDrawingUtilities.ProjectPositions(null, projection, airspace.Geometry));
			EarthPosition position = projection.LocalToWorldPlatform(centroid);
			return dataManager.AirspaceManager.GetFirFromPoint(position);
		}

		private void AddNotamAlteration(List<TableViewCategory> categories, AirspaceEntity airspace, Notam notam)
		{
			var title = NotamInterpretation.GetCode2Description(notam.Code2);
			if (notam.Code2 == "CA")
			{
				// A "CA" NOTAM on airspace with a fixed status (True, False or Hours) is titled
				// "Additionally Activated by NOTAM"; a null description becomes "Changes by
				// NOTAM".
				if (airspace.Active == AirspaceActive.True || airspace.Active == AirspaceActive.False || airspace.Active == AirspaceActive.Hours)
					title = "Additionally Activated";
			}

			title = (title ?? "Changes") + " by NOTAM";
			var items = new List<TableViewItem>();

			NotamInspectionScreen.AddNotamTimings(items, notam);

			items.Add(new TableViewTextItem(Notam.FixNewlines(notam.ItemE)));
			categories.Add(new TableViewCategory(title, items));
		}
		public static void PopulateItemsWithInformation(List<TableViewCategory> categories, Entity entity, Garvelix.Aviation.DataManager dataManager)
		{
			AirspaceEntity entityAsAirspace = entity as AirspaceEntity;
			// When the phone contact is really a website, a link row in its own category is placed
			// before the information rows.
			if (entityAsAirspace != null && AirspaceEntity.IsPhoneNumberWebsite(entityAsAirspace.PhoneContact, out var websiteLabel, out var urlString))
			{
				// One specific status URL is swapped for the API's information endpoint; "&ident="
				// is then appended, so the URL must already carry a query string.
				if (urlString == "http://data.example/status.aspx?what=airspace")
					urlString = InternetConnectivity.GetUrlForApi("Information?what=airspace");

				var item = new TableViewItem(websiteLabel);
				urlString = urlString + "&ident=" + entityAsAirspace.Identifier;
				item.Tag = urlString;
				// The info icon is added when the label contains "information", in any letter
				// case.
				if (websiteLabel.IndexOf("information", System.StringComparison.InvariantCultureIgnoreCase) != -1)
					item.Image = PelroZoGraphicResources.InfoImage;
				item.Clicked += OnWebsiteClicked;
				var items1 = new List<TableViewItem>(new TableViewItem[] { item });
				categories.Add(new TableViewCategory(null, items1));
			}

			var info = entity.GetInformation(dataManager);

			var items = new List<TableViewItem>();

			foreach (KeyValuePair<string, string> pair in info)
			{
				// An empty key or a value of 50 characters or more becomes a text row in its own
				// category, titled by the key if there is one. Pending short rows are flushed
				// first to keep the order: A, B, long Notes, C gives [A, B], Notes [text], [C].
				if (pair.Key.Length == 0 || pair.Value.Length >= 50)
				{
					if (items.Count != 0)
					{
						categories.Add(new TableViewCategory(null, items));
						items = new List<TableViewItem>();
					}
					var textItem = new TableViewTextItem(pair.Value);
					items.Add(textItem);
					categories.Add(new TableViewCategory(pair.Key.Length > 0 ? pair.Key : null, items));

					items = new List<TableViewItem>();
				}
				else
				{
					var detail = new EntityDetailItem(pair.Key, pair.Value);
					items.Add(detail);
				}
			}
			// Flushes the short rows left after the last long value.
			if (items.Count != 0)
				categories.Add(new TableViewCategory(null, items));
		}


		/// <summary>
		/// Flat variant for a single list: there is no length rule, and only an empty key turns a
		/// pair into a text row.
		/// </summary>
		public static void PopulateItemsWithInformation(List<TableViewItem> items, Entity entity, Garvelix.Aviation.DataManager dataManager)
		{
			var info = entity.GetInformation(dataManager);
			foreach (KeyValuePair<string, string> pair in info)
			{
				if (pair.Key.Length == 0)
				{
					var textItem = new TableViewTextItem(pair.Value);
					items.Add(textItem);
				}
				else
				{
					var detail = new EntityDetailItem(pair.Key, pair.Value);
					items.Add(detail);
				}
			}
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			dismissed = true;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			dismissed = false;
		}
		public static void OnWebsiteClicked(object sender, EventArgs e)
		{
			// Tag holds the URL that PopulateItemsWithInformation built.
			string url = (string)((TableViewItem)sender).Tag;
			UserInterfaceServices.Instance.OpenUrl(url);
		}
	}


	/// <summary>
	/// Detail row in Value2 layout; a row keyed "Phone" dials its value when clicked.
	/// </summary>
	class EntityDetailItem : TableViewDetailItem
	{
		public EntityDetailItem(string key, string value)
			: base(key, value)
		{
			Style = TableCellLayout.Value2;
			if (key == "Phone")
			{
				Clicked += OnTelephoneClicked;
			}
		}

		private void OnTelephoneClicked(object sender, EventArgs e)
		{
			string value = this.Detail;
			// The displayed value is sanitized and opened as a tel: URL.
			string url = "tel:" + AirfieldContact.SanitizeTelephoneNumber(value);
			UserInterfaceServices.Instance.OpenUrl(url);
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
		}
	}
}
