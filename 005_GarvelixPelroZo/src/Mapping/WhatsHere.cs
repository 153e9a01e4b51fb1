using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The map that a What's Here was asked from.
	/// </summary>
	internal enum WhatsHereContext
	{
		MainMap,
		VirtualRadar,
		AerialPhotography,
	}

	/// <summary>
	/// How a note under an item reads: neutral or good news.
	/// </summary>
	internal enum WhatsHereAnnotationType
	{
		Neutral,
		Positive,
	}

	/// <summary>
	/// A note shown under an item.
	/// </summary>
	internal class WhatsHereAnnotation
	{
		public WhatsHereAnnotationType Type { get; set; }

		public string Text { get; set; }
	}

	/// <summary>
	/// A button shown under an item; Click is raised when the user presses it.
	/// </summary>
	internal class WhatsHereButton
	{
		public event EventHandler Click;

		public string Text { get; set; }

		public bool IsCancelButon { get; set; }

		/// <summary>
		/// Raises Click, with the menu that shows the button as sender.
		/// </summary>
		public void NotifyClick(WhatsHereMenu menu)
		{
			if (Click != null)
				Click(menu, EventArgs.Empty);
		}
	}

	/// <summary>
	/// One thing found at the point: an entity, a leg, a weather report or any other item that an
	/// overlay hit, with the text, image, frequencies, notes and buttons that show it.
	/// </summary>
	internal class WhatsHereItem
	{
		public WhatsHereItem(object item)
		{
			Item = item;
			Buttons = new List<WhatsHereButton>();
		}

		public object Item { get; private set; }

		public string Title { get; set; }

		public string Subtitle { get; set; }

		public Image Image { get; set; }

		/// <summary>
		/// True when tapping the item opens more about it.
		/// </summary>
		public bool Clickable { get; set; }

		public List<WhatsHereButton> Buttons { get; private set; }

		public PlogFrequency[] Frequencies { get; set; }

		public WhatsHereAnnotation[] Annotations { get; set; }
	}

	/// <summary>
	/// A titled group of items.
	/// </summary>
	internal class WhatsHereSection
	{
		public WhatsHereSection(string title)
		{
			Title = title;
			Items = new List<WhatsHereItem>();
		}

		public string Title { get; private set; }

		public List<WhatsHereItem> Items { get; private set; }
	}

	/// <summary>
	/// The route parts found at the point, kept apart from the sections.
	/// </summary>
	internal class WhatsHereRouteItems
	{
		/// <summary>
		/// The first turning point of the route found at the point, or null.
		/// </summary>
		public Turningpoint Turningpoint { get; set; }
	}

	/// <summary>
	/// A waypoint that only names a position, standing for a point where no real waypoint is.
	/// </summary>
	internal class WhatsHereGenericPositionWaypoint : Waypoint
	{
		public WhatsHereGenericPositionWaypoint(EarthPosition position, string name)
			: base(name, position)
		{
		}
	}

	/// <summary>
	/// What is at a point of a map, worked out from what a tap there hit: the waypoints first
	/// (or the bare position when no waypoint was hit), then the route leg, then everything else.
	/// </summary>
	internal class WhatsHere
	{
		WhatsHere(EarthPosition position, WhatsHereContext context)
		{
			Position = position;
			Context = context;
			Sections = new List<WhatsHereSection>();
			Items = new WhatsHereRouteItems();
		}

		public EarthPosition Position { get; private set; }

		public WhatsHereContext Context { get; private set; }

		public List<WhatsHereSection> Sections { get; private set; }

		public WhatsHereRouteItems Items { get; private set; }

		/// <summary>
		/// Returns null when nothing at all is found. With includePosition, a point where no
		/// waypoint was hit is listed as a position-only waypoint.
		/// </summary>
		public static WhatsHere FromHitTestResults(MapHitTestResults results, EarthPosition position, bool includePosition, DataManager dataManager, WhatsHereContext context)
		{
			WhatsHere whatsHere = new WhatsHere(position, context);

			List<Waypoint> waypoints = new List<Waypoint>();
			List<object> others = new List<object>();
			RhumbLineLeg leg = null;

			foreach (EntityRenderResult entityResult in results.EntityResults)
			{
				if (entityResult.Entity is Waypoint)
					waypoints.Add((Waypoint)entityResult.Entity);
				else
					others.Add(entityResult.Entity);
			}

			foreach (object overlayResult in results.OverlayResults)
			{
				if (overlayResult is Turningpoint)
				{
					if (whatsHere.Items.Turningpoint == null)
						whatsHere.Items.Turningpoint = (Turningpoint)overlayResult;
				}
				else if (overlayResult is RhumbLineLeg)
				{
					if (leg == null)
						leg = (RhumbLineLeg)overlayResult;
				}
				else
					others.Add(overlayResult);
			}

			if (waypoints.Count == 0 && includePosition)
				waypoints.Add(new WhatsHereGenericPositionWaypoint(position, FormattingOptions.Default.FormatPosition(position)));

			if (waypoints.Count != 0)
			{
				WhatsHereSection section = new WhatsHereSection(LanguageStrings.HeadingWaypoints);
				foreach (Waypoint waypoint in waypoints)
				{
					WhatsHereItem item = CreateItem(waypoint, dataManager);
					item.Clickable = !(waypoint is WhatsHereGenericPositionWaypoint);
					if (!item.Clickable)
					{
						WhatsHereButton button = new WhatsHereButton { Text = LanguageStrings.ButtonCreateWaypointHere };
						button.Click += (sender, e) => ((WhatsHereMenu)sender).ShowCreateUserWaypoint(position);
						item.Buttons.Add(button);
					}
					section.Items.Add(item);
				}
				whatsHere.Sections.Add(section);
			}

			if (leg != null)
			{
				WhatsHereSection section = new WhatsHereSection(LanguageStrings.WindowLegProperties);
				WhatsHereItem item = new WhatsHereItem(leg);
				item.Title = dataManager.WaypointManager.GetPositionName(leg.Start.Position) + " - " + dataManager.WaypointManager.GetPositionName(leg.Finish.Position);
				item.Clickable = true;
				section.Items.Add(item);
				whatsHere.Sections.Add(section);
			}

			if (others.Count != 0)
			{
				WhatsHereSection section = new WhatsHereSection(LanguageStrings.HeadingInformation);
				foreach (object other in others)
				{
					WhatsHereItem item = CreateItem(other, dataManager);
					item.Clickable = other is Entity || other is Aviation.Weather.Taf || other is Aviation.Weather.Metar;
					section.Items.Add(item);
				}
				whatsHere.Sections.Add(section);
			}

			if (whatsHere.Sections.Count == 0 && whatsHere.Items.Turningpoint == null)
				return null;

			return whatsHere;
		}

		/// <summary>
		/// An item with the text that the inspection list gives the object, the example image of
		/// an entity, and the frequencies of an airspace's radio stations.
		/// </summary>
		static WhatsHereItem CreateItem(object o, DataManager dataManager)
		{
			WhatsHereItem item = new WhatsHereItem(o);
			item.Title = InspectionTableViewItem.GetInformationText(o, dataManager);
			item.Subtitle = InspectionTableViewItem.GetInformationDetailText(o, dataManager);

			Entity entity = o as Entity;
			if (entity != null)
				item.Image = ExampleMapImages.GetImageForTableView(entity, SimpleTableViewController.IdealImageHeight);

			AirspaceEntity airspace = o as AirspaceEntity;
			if (airspace != null && airspace.HasRadioStations)
			{
				item.Frequencies = new PlogFrequency[airspace.RadioStations.Length];
				for (int i = 0; i < airspace.RadioStations.Length; i++)
					item.Frequencies[i] = PlogFrequency.FromRadioService(airspace.RadioStations[i], true);
			}

			return item;
		}
	}
}
