/*
 * Reads and writes trip flight plans as XML and imports nothing else. Save writes the root
 * element, then either a full aircraft definition or a name-and-registration reference, then one
 * route element per valid journey, with the selected one tagged PrimaryRoute. Open walks the same
 * layout with one forward-only XmlReader, and ReadRoute, ReadWeightBalance and
 * ReadReferencedAirfields each consume the reader up to their own end tag and hand it back.
 * Aircraft must be set on the trip before routes are read, because route and leg cruise profiles
 * and weight-and-balance loading points are looked up on trip.Aircraft; Save writes the aircraft
 * first for this reason.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;
using DI = Garvelix.Aviation;
using Garvelix.Aviation.Loaders;

namespace Garvelix.PelroZo.IO
{
	using Mapping = Garvelix.Mapping;
	internal static class FlightplanFile
	{
		/// <summary>
		/// Parses with invariant culture so a saved time reads the same on every locale; a
		/// non-numeric or overflowing value throws FormatException or OverflowException out of
		/// Open.
		/// </summary>
		static long ConvertStringToLong(string value)
		{
			return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Open also accepts "SkyAngel" as an alternative root name, both at the start and as the
		/// end marker.
		/// </summary>
		static string RootElementName
		{
			get
			{
				return "GarvelixFlightPlanner";
			}
		}

		/// <summary>
		/// Save the given trip to the given stream in the flightplan file format.
		/// </summary>
		/// <param name="trip">Trip to be saved.</param>
		/// <param name="stream">Stream to save to.</param>
		/// <param name="includeAircraft">True to include the full aircraft definition rather than a reference to it.</param>
		public static void Save(Stream stream, DI.DataManager dataManager, DI.Trip trip, bool includeAircraft)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = System.Text.Encoding.UTF8;
			settings.Indent = true;
			// The writer is flushed but not disposed, so the stream stays open and remains owned
			// by the caller.
			XmlWriter writer = XmlWriter.Create(stream, settings);

			writer.WriteStartDocument();
			writer.WriteStartElement(RootElementName);

			// A placeholder aircraft writes nothing, and Open then leaves the trip on
			// DI.Aircraft.Default.
			if (!trip.Aircraft.IsPlaceholder)
			{
				if (includeAircraft == true)
				{
					DI.AircraftSerializationServices.SerializeAircraft(trip.Aircraft, writer, "Aircraft");
				}
				else
				{
					writer.WriteStartElement("AircraftReference");
					writer.WriteAttributeString("Name", trip.Aircraft.Name);
					writer.WriteAttributeString("Registration", trip.Aircraft.Registration);
					writer.WriteEndElement();
				}
			}

			foreach (DI.Journey journey in trip.Journeys)
			{
				// Invalid journeys are dropped, so a reload can yield fewer journeys than were
				// saved.
				if (journey.IsValid == true)
				{
					DI.Journey.Serialize(journey, writer, (journey == trip.SelectedJourney) ? "PrimaryRoute" : "Route");
				}
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
		}

		/// <summary>
		/// Open the given stream as a saved flightplan.
		/// </summary>
		/// <param name="stream">Stream to be opened.</param>
		/// <param name="trip">The trip to place the loaded data in.</param>
		/// <param name="undoing">True if we are performing an undo.</param>
		public static void Open(Stream stream, DI.Trip trip, DI.DataManager dataManager, IEnumerable<DI.Aircraft> aircraftLibrary, bool undoing, bool showWarnings)
		{
			// Warnings are gathered while reading and shown only after the whole file is parsed,
			// so a half-read file never shows a dialog.
			bool warnAboutCruiseProfileMismatch = false;
			string missingAircraft = null;

			if (undoing == false)
			{
				// A normal open starts from the default aircraft; an undo keeps the current one so
				// the reloaded state does not swap it.
				trip.Aircraft = DI.Aircraft.Default;
			}

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			XmlReader reader = XmlReader.Create(stream, settings);

			// The first element must be the root; any other first element throws before the trip's
			// journeys are touched.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == RootElementName || reader.Name == "SkyAngel")
						break;
					else
						throw new Exception();
				}
			}

			DI.Journey newPrimaryRoute = null;

			// Stops at the root end tag; child elements with other names are passed over node by
			// node.
			while (reader.Read())
			{
				//check if end of the plan data
				if (reader.NodeType == XmlNodeType.EndElement && (reader.Name == RootElementName || reader.Name == "SkyAngel"))
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "AircraftReference")
				{
					string name = reader.GetAttribute("Name");
					string registration = reader.GetAttribute("Registration");
					// If several AircraftReference elements are missing from the library, only the
					// last one's name is kept for the warning.
					DI.Aircraft aircraft = DI.Aircraft.Find(aircraftLibrary, name, registration);
					if (aircraft != null)
					{
						trip.Aircraft = aircraft;
					}
					else
					{
						if (undoing == false)
							missingAircraft = ConcatenateAircraftNameAndRegistration(name, registration);
					}
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Aircraft")
				{
					if (undoing == false)
					{
						// A library aircraft with the same name and registration is preferred over
						// the copy embedded in the file, so edits made in the library win.
						DI.Aircraft deserializedAircraft = DI.AircraftSerializationServices.DeserializeAircraft(reader);
						DI.Aircraft duplicateAircraft = DI.Aircraft.Find(aircraftLibrary, deserializedAircraft.Name, deserializedAircraft.Registration);
						trip.Aircraft = (duplicateAircraft != null) ? duplicateAircraft : deserializedAircraft;
					}
				}
				else if (reader.NodeType == XmlNodeType.Element && (reader.Name == "PrimaryRoute" || reader.Name == "Route"))
				{
					bool isPrimaryRoute = (reader.Name == "PrimaryRoute");
					// Routes are read in file order, so each new journey is created after the
					// previous one.
					DI.Journey journey = ReadRoute(trip, dataManager, ref warnAboutCruiseProfileMismatch, reader);
					if (isPrimaryRoute == true)
					{
						newPrimaryRoute = journey;
					}
				}
			}

			// The selected journey changes only if the file had a PrimaryRoute; otherwise the
			// previous selection stays.
			if (newPrimaryRoute != null)
				trip.SelectedJourney = newPrimaryRoute;

			if (showWarnings == true)
			{
				if (missingAircraft != null)
				{
					string message = string.Format(Properties.LanguageStrings.NoticeMissingAircraft, missingAircraft);
					UserInterfaceServices.Instance.ShowWarningMessage(message);
					// The early return means a missing aircraft hides the cruise-profile warning,
					// which would mostly repeat the same cause.
					return; // don't report any additional warnings
				}

				if (warnAboutCruiseProfileMismatch == true)
				{
					UserInterfaceServices.Instance.ShowWarningMessage(Properties.LanguageStrings.NoticeRoutePowerSettingNotFound);
				}
			}
		}

		/// <summary>
		/// Name "C172" with registration "G-ABCD" gives "C172 (G-ABCD)"; an empty registration
		/// gives just "C172". Registration must not be null, since its Length is read.
		/// </summary>
		static string ConcatenateAircraftNameAndRegistration(string name, string registration)
		{
			string s = name;
			if (registration.Length > 0)
			{
				s += " (" + registration + ")";
			}
			return s;
		}

		/// <summary>
		/// Loads a route from the savefile
		/// </summary>
		/// <param name="warnAboutCruiseProfileMismatch">Set to true if a cruise profile named in the file was not found on the aircraft.</param>
		static DI.Journey ReadRoute(DI.Trip trip, DI.DataManager dataManager, ref bool warnAboutCruiseProfileMismatch, XmlReader reader)
		{
			DI.Journey journey;
			// A trip holding a single journey with no legs is a fresh trip, so that journey is
			// reused instead of leaving an empty extra one.
			if ((trip.Journeys.Count == 1) && (trip.Journeys[0].Legs.Count == 0))
				journey = trip.SelectedJourney;
			else
				journey = trip.CreateJourney(trip.Journeys[trip.Journeys.Count - 1], false);

			// Bulk changes are ended in the finally block, so the journey leaves bulk mode even
			// when a bad attribute throws mid-route.
			journey.BeginBulkChanges();
			try
			{
				// Enum.Parse throws on an unknown name, which aborts the whole open.
				if (reader.GetAttribute("CourseType") != null)
					journey.CourseType = (DI.CourseType)Enum.Parse(typeof(DI.CourseType), reader.GetAttribute("CourseType"));
				else
					journey.CourseType = DI.CourseType.RhumbLine;

				DI.ResolvedWaypointType type = (reader.GetAttribute("StartType") != null) ? (DI.ResolvedWaypointType)Enum.Parse(typeof(DI.ResolvedWaypointType), reader.GetAttribute("StartType")) : DI.ResolvedWaypointType.UnknownOrAmbiguous;
				Mapping.EarthPosition pos = Mapping.EarthPosition.Parse(reader.GetAttribute("Start"));

				// FixImportedPosition may change both the position and its waypoint type through
				// the ref arguments before the start point is set.
				ExporterUtilities.FixImportedPosition(dataManager.WaypointManager, ref pos, ref type);
				journey.Start.SetPosition(pos, type);

				Mapping.VerticalPosition vp = Mapping.VerticalPosition.Parse(reader.GetAttribute("Level"));
				if (vp == Mapping.VerticalPosition.Invalid)
				{
					throw new Exception("Corrupt file");
				}
				journey.Level = vp;

				// plannedFuel stays NaN unless both PlannedFuel and PlannedFuelType are present;
				// NaN tells ReadWeightBalance to keep the stored Fuel weight.
				double plannedFuel = double.NaN;
				// The route-level profile is skipped for a placeholder aircraft; the leg-level
				// lookup below has no such check.
				if (reader.GetAttribute("CruiseProfile") != null && !trip.Aircraft.IsPlaceholder)
				{
					DI.CruiseProfile cruiseProfile = trip.Aircraft.FindCruiseProfile(reader.GetAttribute("CruiseProfile"));
					if (cruiseProfile == null)
						warnAboutCruiseProfileMismatch = true;
					else
						journey.CruiseProfile = cruiseProfile;
				}
				if (reader.GetAttribute("Time") != null)
				{
					// Time holds a Windows file time in 100-nanosecond ticks, read as UTC.
					journey.TakeoffTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(ConvertStringToLong(reader.GetAttribute("Time"))), DateTimeKind.Utc);
				}
				if (reader.GetAttribute("Rules") != null)
				{
					journey.FlightRules = (DI.JourneyFlightRules)Enum.Parse(typeof(DI.JourneyFlightRules), reader.GetAttribute("Rules"));
				}
				if (reader.GetAttribute("PlannedFuel") != null)
				{
					plannedFuel = SerializationUtilities.ParseDouble(reader.GetAttribute("PlannedFuel"));
				}
				if (reader.GetAttribute("PlannedFuelType") == null)
				{
					plannedFuel = double.NaN;
				}

				// iterate through sub elements
				while (reader.Read())
				{
					// Ends at this route's own end tag, leaving the reader for Open to continue
					// with the next sibling.
					if (reader.NodeType == XmlNodeType.EndElement && (reader.Name == "PrimaryRoute" || reader.Name == "Route"))
					{
						break;
					}
					if (reader.NodeType == XmlNodeType.Element)
					{
						// All three leg element names build a RhumbLineLeg; only "Alternate" is
						// routed differently below.
						if (reader.Name == "RhumbLineRoute" || reader.Name == "Alternate" || reader.Name == "Leg")
						{
							string elementType = reader.Name;

							// copy leg attributes
							Mapping.VerticalPosition levelVp = Mapping.VerticalPosition.Parse(reader.GetAttribute("Level"));
							DI.AltitudeChangeDirection altitudeChangeDirection = DI.AltitudeChangeDirection.Backward;
							if (reader.GetAttribute("LevelChange") != null)
							{
								// Only "F" means forward. Any other value, or a missing
								// attribute, means backward.
								if (reader.GetAttribute("LevelChange") == "F")
									altitudeChangeDirection = DI.AltitudeChangeDirection.Forward;
							}
							DI.ResolvedWaypointType toType = (reader.GetAttribute("ToType") != null) ? (DI.ResolvedWaypointType)Enum.Parse(typeof(DI.ResolvedWaypointType), reader.GetAttribute("ToType")) : DI.ResolvedWaypointType.UnknownOrAmbiguous;
							Mapping.EarthPosition endPosition = Mapping.EarthPosition.Parse(reader.GetAttribute("To"));
							ExporterUtilities.FixImportedPosition(dataManager.WaypointManager, ref endPosition, ref toType);
							string userName = reader.GetAttribute("UserName"); // returns null if not found
							string userReminder = reader.GetAttribute("UserReminder");
							string userReminderMinutes = reader.GetAttribute("UserReminderMinutes");

							// A leg with no ToType gets UnknownOrAmbiguous, which
							// FixImportedPosition may then resolve.
							DI.RhumbLineLeg newLeg = new DI.RhumbLineLeg(new DI.Turningpoint(endPosition, toType), levelVp);
							newLeg.AltitudeChangeDirection = altitudeChangeDirection;

							// copy extended attributes
							if (reader.GetAttribute("CruiseProfile") != null)
							{
								DI.CruiseProfile cruiseProfile = trip.Aircraft.FindCruiseProfile(reader.GetAttribute("CruiseProfile"));
								if (cruiseProfile == null)
									warnAboutCruiseProfileMismatch = true;
								else
									newLeg.CruiseProfile = cruiseProfile;
							}

							// are we adding a leg or an alternate
							if (elementType == "Alternate")
							{
								journey.Alternate = newLeg;
							}
							else
							{
								journey.Legs.Add(newLeg);
							}

							// The leg is added to the journey before its finish name and reminder
							// are set; a failure in these setters is swallowed and the leg is
							// kept.
							if (userName != null)
							{
								// a robustness measure just in-case I've missed something out with the serializer
								// for reliable save/load
								try
								{
									newLeg.Finish.UserName = userName;
								}
								catch
								{
									// ignore errors
								}
							}

							if (userReminder != null)
							{
								try
								{
									newLeg.Finish.UserReminder = userReminder;

									int newMinutes;
									// A missing or non-numeric minutes value fails TryParse and
									// leaves the reminder minutes unchanged.
									if (int.TryParse(userReminderMinutes, NumberStyles.Integer, CultureInfo.InvariantCulture, out newMinutes))
										newLeg.Finish.UserReminderMinutes = newMinutes;
								}
								catch
								{
									// ignore errors
								}
							}

						} // end of leg
					}

					// An empty element has no EndElement node, so the helper loops would read on
					// past the route looking for one; empty elements are skipped here.
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "WeightBalance" && !reader.IsEmptyElement)
					{
						ReadWeightBalance(journey, reader, plannedFuel);
					}
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "ReferencedAirfields" && !reader.IsEmptyElement)
					{
						ReadReferencedAirfields(journey, reader);
					}

				} // end of route elements
			}
			finally
			{
				journey.EndBulkChanges();
			}
			return journey;
		}

		/// <summary>
		/// Reads Airfield children until the ReferencedAirfields end tag; an Airfield without ICAO
		/// is added with a null entity.
		/// </summary>
		static void ReadReferencedAirfields(DI.Journey journey, XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ReferencedAirfields")
					return;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Airfield")
				{
					string positionString = reader.GetAttribute("Position");
					Mapping.EarthPosition position = Mapping.EarthPosition.Parse(positionString);

					string icaoEntityIdentifier = reader.GetAttribute("ICAO");
					DI.IcaoEntity icaoEntity = (icaoEntityIdentifier == null) ? null : DI.IcaoEntity.GetIcaoEntity(icaoEntityIdentifier);

					journey.ReferencedAirfields.AddAirfieldFromSerialization(position, icaoEntity);
				}
			}
		}

		static void ReadWeightBalance(DI.Journey journey, XmlReader reader, double legacyPlannedFuel)
		{
			// the attention of our readers is drawn to the fact that we never inflict
			// any defaults upon a loaded journey.  we simply never call the methods
			// that set up the default initial state.  defaults are inflicted from the
			// DI.Journey constructors for the most part and never through mechanisms
			// like TakeoffTime = whatever - that force defalt state
			// we also don't inflict default cruise profiles as we did in the past

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "WeightBalance")
					return;
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "LoadingPoint")
				{
					string name = reader.GetAttribute("Name");
					// Loading points are matched by name on the trip's aircraft; names the
					// aircraft lacks are skipped silently.
					DI.LoadingPointBase loadingPoint = journey.Trip.Aircraft.LoadingPoints.Find(name);
					if (loadingPoint != null)
					{
						double value = SerializationUtilities.ParseDouble(reader.GetAttribute("Weight"));
						// A route-level planned fuel overrides the saved Fuel weight: PlannedFuel
						// "50" with PlannedFuelType present and Weight "40" stores 50.
						if (loadingPoint.Name == "Fuel" && !double.IsNaN(legacyPlannedFuel))
							value = legacyPlannedFuel;

						journey.WeightBalanceFuel.SetLoadingPointValue(loadingPoint, value);
					}
				}
			}
		}
	}
}
