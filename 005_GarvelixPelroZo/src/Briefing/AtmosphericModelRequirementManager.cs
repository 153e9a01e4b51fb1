using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Stores the Wind Epochs, Wind Flight Levels and Spatial Region which are requested by the SkyDemon App.
	/// </summary>
	/// <remarks>
	/// <para>This object allows:</para>
	/// <list type="bullet">
	///		<item>Requests for particular Dates to be made</item>
	///		<item>Requests for particular Wind Flight Levels to be made</item>
	///		<item>Requests for particular Regions to be made</item>
	/// </list>
	/// </remarks>
	class AtmosphericModelRequirementManager
	{
		/// <summary>
		/// Supported altitude levels in feet; GetSupportedLevel and GetWindLayerDetails must stay
		/// in step with this list, and AtmosphericModel has one wind grid per level.
		/// </summary>
		private static readonly VerticalPosition altitude1000 = VerticalPosition.Altitude(1000);
		private static readonly VerticalPosition altitude2000 = VerticalPosition.Altitude(2000);
		private static readonly VerticalPosition altitude3000 = VerticalPosition.Altitude(3000);
		private static readonly VerticalPosition altitude6000 = VerticalPosition.Altitude(6000);
		private static readonly VerticalPosition altitude9000 = VerticalPosition.Altitude(9000);
		private static readonly VerticalPosition altitude12000 = VerticalPosition.Altitude(12000);
		private static readonly VerticalPosition altitude15000 = VerticalPosition.Altitude(15000);

		/// <summary>
		/// Supported flight levels; GetWindLayerDetails only accepts these values, so a new level
		/// must be added to both.
		/// </summary>
		private static readonly VerticalPosition flightLevel100 = VerticalPosition.FlightLevel(100);
		private static readonly VerticalPosition flightLevel120 = VerticalPosition.FlightLevel(120);
		private static readonly VerticalPosition flightLevel140 = VerticalPosition.FlightLevel(140);
		private static readonly VerticalPosition flightLevel160 = VerticalPosition.FlightLevel(160);
		private static readonly VerticalPosition flightLevel180 = VerticalPosition.FlightLevel(180);
		private static readonly VerticalPosition flightLevel200 = VerticalPosition.FlightLevel(200);
		private static readonly VerticalPosition flightLevel220 = VerticalPosition.FlightLevel(220);
		private static readonly VerticalPosition flightLevel240 = VerticalPosition.FlightLevel(240);

		private SphereRegion routeRegion;
		private SphereRegion temporaryRegion;

		/// <summary>
		/// Each epoch is a UTC time on a three-hour step; the set stops the same epoch from being
		/// listed twice in the request.
		/// </summary>
		private HashSet<DateTime> requiredEpochs;
		/// <summary>
		/// Only entries set to true count as required; IsLevelRequired returns false for a level
		/// that was never added.
		/// </summary>
		private Dictionary<VerticalPosition, bool> requiredLevels;

		/// <summary>
		/// While true, NotifyChanges only records that something changed, and EndBulkChanges raises
		/// a single event.
		/// </summary>
		private bool makingBulkChanges;
		private bool bulkChangesMade;

		/// <summary>
		/// "RequirementsChanged" event handler which will be executed when changes (near or far) are made to the regions and levels
		/// </summary>
		public event System.EventHandler RequirementsChanged;

		/// <summary>
		/// AtmosphericModelRequirementManager constructor, resets all the Epochs, Wind Flight Levels and Regions
		/// </summary>
		public AtmosphericModelRequirementManager()
		{
			requiredEpochs = new HashSet<DateTime>();
			requiredLevels = new Dictionary<VerticalPosition, bool>();

			// The constructor always starts from 3000 ft and the current UTC time, so a new
			// manager already asks for one level and one or two epochs.
			Reset(VerticalPosition.Altitude(3000));
		}

		/// <summary>
		/// Start batching changes together
		/// </summary>
		public void BeginBulkChanges()
		{
			// Nesting is not supported; a second BeginBulkChanges before EndBulkChanges throws
			// instead of counting depth.
			if (makingBulkChanges)
			{
				throw new System.InvalidOperationException();
			}

			makingBulkChanges = true;
			bulkChangesMade = false;
		}

		/// <summary>
		/// Stop batching changes together
		/// </summary>
		public void EndBulkChanges()
		{
			if (!makingBulkChanges)
			{
				throw new System.InvalidOperationException();
			}

			makingBulkChanges = false;
			// The event is raised only when at least one change was recorded during the batch, so
			// an empty batch stays silent.
			if (bulkChangesMade)
			{
				bulkChangesMade = false;
				OnRequirementsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Notify that the requirements have changed
		/// </summary>
		private void NotifyChanges()
		{
			if (makingBulkChanges)
			{
				bulkChangesMade = true;
			}
			else
			{
				OnRequirementsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raising the RequirementsChanged event
		/// <param name="e">Carry the event arguments</param>
		/// </summary>
		protected virtual void OnRequirementsChanged(System.EventArgs e)
		{
			if (RequirementsChanged != null)
			{
				RequirementsChanged(this, e);
			}
		}

		/// <summary>
		/// Executed to determine if a particular level has been registered
		/// </summary>
		/// <param name="level">VerticalPosition</param>
		/// <returns><b>True</b> if the vertical position as been registered</returns>
		public bool IsLevelRequired(VerticalPosition level)
		{
			bool value;
			if (requiredLevels.TryGetValue(level, out value))
			{
				return value;
			}

			return false;
		}

		/// <summary>
		/// Gets the supported altitude or flight level at or below a specific altitude or flight level, and the supported level above it
		/// </summary>
		/// <param name="level">A specific flight level or altitude</param>
		/// <param name="nextLevel">The supported level above, when the specified level lies between two supported levels; otherwise invalid</param>
		/// <returns>An altitude or flight level</returns>
		public static VerticalPosition GetSupportedLevel(VerticalPosition level, out VerticalPosition nextLevel)
		{
			// nextLevel stays Invalid when the input is exactly on a supported level or outside
			// the supported range, so the caller can tell there is nothing to interpolate towards.
			nextLevel = VerticalPosition.Invalid;

			if (level.Type == VerticalPositionType.Altitude)
			{
				int altitude = level.GetAltitude(0);
				// Anything at or below 1000 ft, including negative altitudes, clamps to the 1000
				// ft level without a next level.
				if (altitude <= 1000)
				{
					return altitude1000;
				}
				else if (altitude > 1000 && altitude < 2000)
				{
					nextLevel = altitude2000;
					return altitude1000;
				}
				else if (altitude == 2000)
				{
					return altitude2000;
				}
				else if (altitude > 2000 && altitude < 3000)
				{
					nextLevel = altitude3000;
					return altitude2000;
				}
				else if (altitude == 3000)
				{
					return altitude3000;
				}
				else if (altitude > 3000 && altitude < 6000)
				{
					nextLevel = altitude6000;
					return altitude3000;
				}
				else if (altitude == 6000)
				{
					return altitude6000;
				}
				else if (altitude > 6000 && altitude < 9000)
				{
					nextLevel = altitude9000;
					return altitude6000;
				}
				else if (altitude == 9000)
				{
					return altitude9000;
				}
				else if (altitude > 9000 && altitude < 12000)
				{
					nextLevel = altitude12000;
					return altitude9000;
				}
				else if (altitude == 12000)
				{
					return altitude12000;
				}
				else if (altitude > 12000 && altitude < 15000)
				{
					nextLevel = altitude15000;
					return altitude12000;
				}
				else if (altitude >= 15000)
				{
					return altitude15000;
				}
				else
				{
					throw new System.NotSupportedException();
				}
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				// Flight levels at or below 100 clamp to FL100; FL80 and below are normally turned
				// into altitudes before they get here.
				if (level.Value <= 100)
				{
					return flightLevel100;
				}
				if (level.Value > 100 && level.Value < 120)
				{
					nextLevel = flightLevel120;
					return flightLevel100;
				}
				if (level.Value == 120)
				{
					return flightLevel120;
				}
				if (level.Value > 120 && level.Value < 140)
				{
					nextLevel = flightLevel140;
					return flightLevel120;
				}
				if (level.Value == 140)
				{
					return flightLevel140;
				}
				if (level.Value > 140 && level.Value < 160)
				{
					nextLevel = flightLevel160;
					return flightLevel140;
				}
				if (level.Value == 160)
				{
					return flightLevel160;
				}
				if (level.Value > 160 && level.Value < 180)
				{
					nextLevel = flightLevel180;
					return flightLevel160;
				}
				if (level.Value == 180)
				{
					return flightLevel180;
				}
				if (level.Value > 180 && level.Value < 200)
				{
					nextLevel = flightLevel200;
					return flightLevel180;
				}
				if (level.Value == 200)
				{
					return flightLevel200;
				}
				if (level.Value > 200 && level.Value < 220)
				{
					nextLevel = flightLevel220;
					return flightLevel200;
				}
				if (level.Value == 220)
				{
					return flightLevel220;
				}
				if (level.Value > 220 && level.Value < 240)
				{
					nextLevel = flightLevel240;
					return flightLevel220;
				}
				if (level.Value >= 240)
				{
					return flightLevel240;
				}
				else
				{
					throw new System.NotSupportedException();
				}
			}

			// Surface and any other type fall through to Invalid, and RegisterLevelRequirement
			// treats that as nothing to register.
			return VerticalPosition.Invalid;
		}

		/// <summary>
		/// Registers an Atmospheric Model level requirement
		/// </summary>
		/// <remarks>
		/// Will notify that requirements have changed if the level is added (provided that we are not suppressing notifications due to <see cref="BeginBulkChanges"/>).
		/// </remarks>
		/// <param name="level">Your vertical height or flight level</param>
		/// <returns><b>True</b> if the level has been registered</returns>
		public bool RegisterLevelRequirement(VerticalPosition level)
		{
			bool changed = false;

			// High altitudes are registered as flight levels, for example 17500 ft becomes FL175,
			// which then needs FL160 and FL180. The division truncates, so 16050 ft becomes FL160.
			if (level.Type == VerticalPositionType.Altitude && level.Value >= 16000)
			{
				level = VerticalPosition.FlightLevel(level.Value / 100);
			}
			else if (level.Type == VerticalPositionType.FlightLevel && level.Value <= 80)
			{
				level = VerticalPosition.Altitude(level.Value * 100);
			}

			VerticalPosition lowerLevel;
			VerticalPosition upperLevel;
			switch(level.Type)
			{
				case VerticalPositionType.Surface:
					if (level == VerticalPosition.Surface)
					{
						if (!IsLevelRequired(level))
						{
							changed = true;
							requiredLevels[VerticalPosition.Surface] = true;
						}
					}
					else
					{
						throw new NotSupportedException();
					}
					break;

				case VerticalPositionType.Altitude:
				case VerticalPositionType.FlightLevel:
					// Find any supported constraints that bound the requested level
					upperLevel = GetSupportedLevel(level, out lowerLevel);
					if (upperLevel == VerticalPosition.Invalid)
					{
						return false;
					}

					// Add anything not already there
					if (!IsLevelRequired(upperLevel))
					{
						changed = true;
						requiredLevels[upperLevel] = true;
					}
					// The second level is Invalid when the request sits exactly on a supported
					// level or clamps at either end, so only one level is then added.
					if (lowerLevel != VerticalPosition.Invalid && !IsLevelRequired(lowerLevel))
					{
						changed = true;
						requiredLevels[lowerLevel] = true;
					}
					break;
			}

			if (changed)
			{
				NotifyChanges();
			}
			return changed;
		}

		/// <summary>
		/// Returns a <c>List</c> of Registered Level Requirements
		/// </summary>
		/// <returns>A List of <see cref="VerticalPosition"/></returns>
		public List<VerticalPosition> GetRequiredLevels()
		{
			List<VerticalPosition> ret = new List<VerticalPosition>();
			foreach (KeyValuePair<VerticalPosition, bool> currentLevel in requiredLevels)
			{
				if (currentLevel.Value)
				{
					ret.Add(currentLevel.Key);
				}
			}

			return ret;
		}

		/// <summary>
		/// Registers an Atmospheric Model epoch requirement
		/// </summary>
		/// <remarks>
		/// Will notify that requirements have changed if the date is added (provided that we are not suppressing notifications due to <see cref="BeginBulkChanges"/>).
		/// </remarks>
		/// <param name="time">A specific date and time which needs to be registered</param>
		/// <returns><b>True</b> when the time has been succesfully registered</returns>
		public bool RegisterDateTimeRequirement(DateTime time)
		{
			if (time.Kind != DateTimeKind.Utc)
			{
				throw new System.ArgumentException("time");
			}

			// Integer division rounds down to the start of the three-hour model step, for example
			// 14:40 gives hour 12.
			int modelStepIndex = time.Hour / 3 * 3;
			// Minutes and seconds are dropped here; the next check compares against the full time
			// so that 12:00:00 needs only one epoch and 12:40 needs 12:00 and 15:00.
			DateTime lowerEpoch = new DateTime(time.Year, time.Month, time.Day, modelStepIndex, 0, 0);
			DateTime upperEpoch = DateTime.MinValue;

			lowerEpoch = DateTime.SpecifyKind(lowerEpoch, DateTimeKind.Utc);
			if ((time - lowerEpoch).TotalHours != 0)
			{
				// AddHours rolls over midnight correctly, so 22:30 asks for 21:00 that day and
				// 00:00 the next day.
				upperEpoch = lowerEpoch.AddHours(3);
			}

			bool changed = false;
			if (!IsEpochRequired(lowerEpoch))
			{
				requiredEpochs.Add(lowerEpoch);
				changed = true;
			}

			// DateTime.MinValue marks that no upper epoch is needed.
			if (upperEpoch != DateTime.MinValue && !IsEpochRequired(upperEpoch))
			{
				requiredEpochs.Add(upperEpoch);
				changed = true;
			}

			if (changed)
			{
				NotifyChanges();
			}

			return changed;
		}

		/// <summary>
		/// Determines if a particular epoch has been registered
		/// </summary>
		/// <param name="epoch">Contains a particular epoch</param>
		/// <returns><b>True</b> if a particular epoch has been added to the epochs table</returns>
		private bool IsEpochRequired(DateTime epoch)
		{
			return requiredEpochs.Contains(epoch);
		}

		/// <summary>
		/// Gets all the registered epochs
		/// </summary>
		/// <returns>Returns all the date and time of your entire session</returns>
		public List<DateTime> GetRequiredEpochs()
		{
			// A copy is returned so callers cannot change the set; the order follows the HashSet
			// and is not sorted.
			return new List<DateTime>(requiredEpochs);
		}

		/// <summary>
		/// Get's the combined region from the temporaryRegion and routeRegion
		/// If both regions are empty will return the empty region
		/// </summary>
		/// <returns>Any combined routes in the form of a <see cref="SphereRegion"/></returns>
		public SphereRegion GetCombinedRegion()
		{
			// An empty region stands for "none requested"; the union is only taken when both
			// exist, so an empty region never widens the result.
			if (!routeRegion.IsEmpty && !temporaryRegion.IsEmpty)
			{
				return SphereRegion.Union(routeRegion, temporaryRegion);
			}
			else if (!routeRegion.IsEmpty)
			{
				return routeRegion;
			}
			else if (!temporaryRegion.IsEmpty)
			{
				return temporaryRegion;
			}

			return SphereRegion.Empty;
		}

		/// <summary>
		/// Enlarges the borders of your region to ensure you are not close to the edge
		/// </summary>
		/// <param name="region">Your current region</param>
		/// <returns>Your enlarged region as a <see cref="SphereRegion"/></returns>
		private static SphereRegion GetEnlargedRegionForTargetRegion(SphereRegion region)
		{
			// Each edge is pushed outwards to a multiple of 10 degrees. For example, a start of
			// 3.5 with a span of 12 becomes a start of 0 and a span of 20, ending at 20. South and
			// north go the same way, so 51.2 to 58.9 becomes 50 to 60.
			double oldLongitudeStart = region.LongitudeStart;
			region.LongitudeStart = Math.Floor(oldLongitudeStart / 10) * 10;
			region.LongitudeStart = Math.Round(region.LongitudeStart);

			// The span is increased by the distance the start moved, so the eastern edge stays
			// where it was before it is rounded up.
			region.LongitudeSpan += (oldLongitudeStart - region.LongitudeStart);
			double overshoot = Math.Ceiling((region.LongitudeStart + region.LongitudeSpan) / 10) * 10 - (region.LongitudeStart + region.LongitudeSpan);
			region.LongitudeSpan += overshoot;
			// Rounding removes floating-point error that is left over from the floor and ceiling
			// steps.
			region.LongitudeSpan = Math.Round(region.LongitudeSpan);

			region.FurthestSouth = Math.Floor(region.FurthestSouth / 10) * 10;
			region.FurthestNorth = Math.Ceiling(region.FurthestNorth / 10) * 10;

			return region;
		}

		/// <summary>
		/// Expands your route's region to contain always contain the specified region
		/// </summary>
		///	<remarks>
		/// Will notify that requirements have changed if the region actually changed (provided that we are not suppressing notifications due to <see cref="BeginBulkChanges"/>).
		/// </remarks>
		/// <param name="region">Region for your route</param>
		/// <returns><b>True</b> If a change has been actually made to the region, otherwise <b>False</b></returns>
		public bool SetRouteRegion(SphereRegion region)
		{
			// The region is widened before the comparison, so small moves within the same
			// 10-degree cells do not count as a change.
			region = GetEnlargedRegionForTargetRegion(region);
			SphereRegion oldCombinedRegion = GetCombinedRegion();

			// Unsetting region?
			if (!routeRegion.IsEmpty && region.IsEmpty)
			{
				routeRegion = region;
				return false;
			}

			// Combining with / extending region?
			bool changed = false;
			if (routeRegion.IsEmpty && !region.IsEmpty)
			{
				routeRegion = region;
				// A change is reported only when the combined region grows. If the temporary
				// region already covered the new route area, nothing is signalled.
				if (HasCombinedRegionChanged(oldCombinedRegion))
				{
					changed = true;
				}
			}
			else if (!routeRegion.Contains(region))
			{
				routeRegion = SphereRegion.Union(routeRegion, region);
				if (HasCombinedRegionChanged(oldCombinedRegion))
				{
					changed = true;
				}
			}

			if (changed)
			{
				NotifyChanges();
			}

			return changed;
		}

		/// <summary>
		/// Expands any temporary Atmospheric Model regions so it always contains the specified region
		/// </summary>
		/// <remarks>
		/// Will notify that requirements have changed if the region actually changed (provided that we are not suppressing notifications due to <see cref="BeginBulkChanges"/>).
		/// </remarks>
		/// <param name="region">Spheric region of your temporary regions</param>
		/// <returns><b>True</b> If a change has been actually made to the region, otherwise <b>False</b></returns>
		public bool SetTemporaryRegion(SphereRegion region)
		{
			// Works the same way as SetRouteRegion, but on the temporary region.
			region = GetEnlargedRegionForTargetRegion(region);
			SphereRegion oldCombinedRegion = GetCombinedRegion();

			// Unsetting region?
			if (!temporaryRegion.IsEmpty && region.IsEmpty)
			{
				temporaryRegion = region;
				return false;
			}

			// Combining with / extending region?
			bool changed = false;
			if (temporaryRegion.IsEmpty && !region.IsEmpty)
			{
				temporaryRegion = region;
				if (HasCombinedRegionChanged(oldCombinedRegion))
				{
					changed = true;
				}
			}
			else if (!temporaryRegion.Contains(region))
			{
				temporaryRegion = SphereRegion.Union(temporaryRegion, region);
				if (HasCombinedRegionChanged(oldCombinedRegion))
				{
					changed = true;
				}
			}

			if (changed)
			{
				NotifyChanges();
			}

			return changed;
		}

		/// <summary>
		/// Determines whether the most up to date region has expanded in comparison to the supplied region
		/// </summary>
		/// <param name="oldCombinedRegion">The old region to compare the new region against</param>
		/// <returns><b>True</b> if the old region does not fully contain the new region</returns>
		private bool HasCombinedRegionChanged(SphereRegion oldCombinedRegion)
		{
			SphereRegion newCombinedRegion = GetCombinedRegion();
			if (oldCombinedRegion.IsEmpty && newCombinedRegion.IsEmpty)
			{
				return false;
			}
			else if (oldCombinedRegion.IsEmpty && !newCombinedRegion.IsEmpty)
			{
				return true;
			}
			else if (!oldCombinedRegion.IsEmpty && newCombinedRegion.IsEmpty)
			{
				return false;
			}
			else
			{
				// A new region that is only partly covered by the old one counts as a change, even
				// when it is smaller overall.
				return !oldCombinedRegion.Contains(newCombinedRegion);
			}
		}

		/// <summary>
		/// Generates a ForecastRequest XML file (such as; ForecastRequest.xml) which can used to send a request to the SkyDemon Atmospheric Model Manager.
		/// </summary>
		/// <remarks>
		/// Generated XML should contain enough data for the Atmospheric Model Manager to deliver the data which the app requires.
		/// 
		/// An example XML ForecastRequest:
		/// <code>
		/// <![CDATA[
		/// <?xml version="1.0" encoding="utf-8"?>
		/// <ForecastRequest Model="2010081718">
		///	<Epochs>
		///	<Epoch ValidTime="2010081718" />
		///  <Epoch ValidTime="2010081721" />
		///  <Epoch ValidTime="2010081818" />
		///  <Epoch ValidTime="2010081821" />
		/// </Epochs>
		///	<Data Region="-60,30,65,72,60,75,65,74">
		/// <Wind LayerType="H" LayerValue="0" />
		///  <Wind LayerType="F" LayerValue="120" />
		///  <Wind LayerType="F" LayerValue="160" />
		/// </Data>
		/// </ForecastRequest>
		/// ]]>
		/// </code>
		/// </remarks>
		/// <param name="model">Model to be used in the request</param>
		/// <returns><b>xml</b> ForecastRequest.xml</returns>
		public string GenerateForecastRequest(DateTime model)
		{
			using (MemoryStream mem = new MemoryStream())
			{
				XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
				XmlWriter writer = XmlWriter.Create(mem, settings);

				// Write out the ForecastRequest
				writer.WriteStartDocument();
				writer.WriteStartElement("ForecastRequest");
				writer.WriteAttributeString(
					"Model",
					model.ToString("yyyyMMddHH", CultureInfo.InvariantCulture)
				);

				// Write out the required epochs
				writer.WriteStartElement("Epochs");
				foreach (DateTime epoch in GetRequiredEpochs())
				{
					writer.WriteStartElement("Epoch");
					writer.WriteAttributeString(
						"ValidTime",
						epoch.ToString("yyyyMMddHH", CultureInfo.InvariantCulture)
					);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				// Write out the wind requests
				writer.WriteStartElement("Data");
				// When no region has been set, this is the empty region's serialized form.
				writer.WriteAttributeString("Region", GetCombinedRegion().SerializeToString());
				foreach (VerticalPosition level in GetRequiredLevels())
				{
					writer.WriteStartElement("Wind");
					string layerType;
					string layerValue;
					// This throws NotSupportedException for any level outside the supported lists,
					// so only levels normalised by RegisterLevelRequirement should reach this
					// point.
					GetWindLayerDetails(level, out layerType, out layerValue);
					writer.WriteAttributeString("LayerType", layerType);
					writer.WriteAttributeString("LayerValue", layerValue);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteEndElement();
				writer.WriteEndDocument();

				// Flush is needed before the stream is read back, because the writer is never
				// disposed and buffers its output.
				writer.Flush();

				// Get data out
				mem.Seek(0, SeekOrigin.Begin);
				// Reading the stream with the same UTF-8 encoding turns the bytes back into the
				// returned string; the XML declaration still says utf-8.
				using (StreamReader reader = new StreamReader(mem, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Gets a <c>String</c> value of layer type and a <c>String</c> value of Layer Value
		/// </summary>
		/// <param name="level">A particular <see cref="VerticalPosition">vertical position</see></param>
		/// <param name="layerType">Output of the layer type</param>
		/// <param name="layerValue">Output of the layer value</param>
		/// <remarks>
		/// 'A' = Altitude - '1000','2000','3000','6000', '9000','12000',or '15000'
		/// 'F' = Flight Level - '100','120','140','160','180','200','220',or '240'
		/// 'H' = Height Above Surface - '0'
		/// </remarks>
		public static void GetWindLayerDetails(VerticalPosition level, out string layerType, out string layerValue)
		{
			if (level.Type == VerticalPositionType.Altitude)
			{
				layerType = "A";
				switch (level.Value)
				{
					case 1000: layerValue = "1000"; break;
					case 2000: layerValue = "2000"; break;
					case 3000: layerValue = "3000"; break;
					case 6000: layerValue = "6000"; break;
					case 9000: layerValue = "9000"; break;
					case 12000: layerValue = "12000"; break;
					case 15000: layerValue = "15000"; break;
					default: throw new System.NotSupportedException();
				}
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				layerType = "F";
				switch (level.Value)
				{
					case 100: layerValue = "100"; break;
					case 120: layerValue = "120"; break;
					case 140: layerValue = "140"; break;
					case 160: layerValue = "160"; break;
					case 180: layerValue = "180"; break;
					case 200: layerValue = "200"; break;
					case 220: layerValue = "220"; break;
					case 240: layerValue = "240"; break;
					default: throw new System.NotSupportedException();
				}
			}
			else if (level.Type == VerticalPositionType.Surface)
			{
				layerType = "H";
				if (level == VerticalPosition.Surface)
				{
					layerValue = "0";
				}
				else
				{
					throw new System.NotSupportedException();
				}
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Resets all the Epochs, Wind Flight Levels and Regions
		/// </summary>
		public void Reset(VerticalPosition inspectionLevel)
		{
			// The collections are cleared before bulk changes start, so the registrations below
			// always count as changes and raise exactly one RequirementsChanged.
			requiredLevels.Clear();
			routeRegion = SphereRegion.Empty;
			temporaryRegion = SphereRegion.Empty;
			requiredEpochs.Clear();

			BeginBulkChanges();
			// The current UTC time requires its three-hour epoch, plus the next one unless the
			// time falls exactly on a step.
			RegisterDateTimeRequirement(DateTime.UtcNow);
			RegisterLevelRequirement(inspectionLevel);
			EndBulkChanges();
		}
	}
}
