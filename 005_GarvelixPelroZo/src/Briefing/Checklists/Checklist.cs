using System.Collections.Generic;

namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// A named checklist for one phase of flight, made of sections of items.
	/// </summary>
	public class Checklist
	{
		private List<ChecklistSection> sections = new List<ChecklistSection>();

		public Checklist(string name, ChecklistFlightPhase flightPhase)
		{
			this.Name = name;
			this.FlightPhase = flightPhase;
		}

		public string Name { get; set; }

		public ChecklistFlightPhase FlightPhase { get; set; }

		public IEnumerable<ChecklistSection> Sections
		{
			get { return sections; }
		}

		public int SectionCount
		{
			get { return sections.Count; }
		}

		/// <summary>
		/// Returns null for an index outside the checklist, so a stale path from the page is
		/// ignored.
		/// </summary>
		public ChecklistSection GetSection(int index)
		{
			if (index < 0 || index >= sections.Count)
				return null;
			return sections[index];
		}

		public int GetSectionIndex(ChecklistSection section)
		{
			return sections.IndexOf(section);
		}

		public void AddSection(ChecklistSection section)
		{
			sections.Add(section);
		}

		/// <summary>
		/// Inserts at the index, held within the checklist, so moving the first section up leaves
		/// it first.
		/// </summary>
		public void AddSection(ChecklistSection section, int index)
		{
			sections.Insert(System.Math.Max(0, System.Math.Min(index, sections.Count)), section);
		}

		public void RemoveSection(ChecklistSection section)
		{
			sections.Remove(section);
		}

		/// <summary>
		/// Unticks every item of every section.
		/// </summary>
		public void Reset()
		{
			foreach (ChecklistSection section in sections)
				section.Reset();
		}

		/// <summary>
		/// A copy with the same content and nothing ticked.
		/// </summary>
		public Checklist Clone()
		{
			Checklist checklist = new Checklist(this.Name, this.FlightPhase);
			foreach (ChecklistSection section in sections)
				checklist.AddSection(section.Clone());
			return checklist;
		}

		/// <summary>
		/// True when the other checklist has the same name, phase and content; the bundle editor
		/// uses it to find new checklists that were never edited.
		/// </summary>
		public bool CompareTo(Checklist other)
		{
			if (other == null || other.Name != this.Name || other.FlightPhase != this.FlightPhase || other.SectionCount != this.SectionCount)
				return false;
			for (int i = 0; i < sections.Count; i++)
			{
				if (!sections[i].CompareTo(other.sections[i]))
					return false;
			}
			return true;
		}

		public override string ToString()
		{
			return this.Name;
		}

		public static Checklist CreateGenericPreflightInspection()
		{
			return Create("Preflight Inspection", ChecklistFlightPhase.PreflightInspection,
				Section("Cabin",
					"Documents", "On board",
					"Ignition", "Off, key out",
					"Master switch", "On",
					"Fuel quantity", "Checked",
					"Flaps", "Extended",
					"Master switch", "Off"),
				Section("Exterior",
					"Control surfaces", "Free and secure",
					"Fuel drains", "Sampled",
					"Tyres and brakes", "Checked",
					"Oil", "Checked",
					"Propeller", "Checked",
					"Pitot cover and tie-downs", "Removed"));
		}

		public static Checklist CreateGenericStart()
		{
			return Create("Start and Takeoff", ChecklistFlightPhase.Start,
				Section("Before Start",
					"Seats and harnesses", "Secure",
					"Brakes", "Set",
					"Fuel selector", "On",
					"Master switch", "On",
					"Beacon", "On",
					"Propeller area", "Clear"),
				Section("Run-up",
					"Temperatures and pressures", "Green",
					"Magnetos", "Checked",
					"Carb heat", "Checked",
					"Flight controls", "Full and free"),
				Section("Before Takeoff",
					"Trim", "Set for takeoff",
					"Flaps", "Set",
					"Transponder", "On",
					"Landing light", "On",
					"Approach and runway", "Clear"));
		}

		public static Checklist CreateGenericCruise()
		{
			return Create("Cruise", ChecklistFlightPhase.Cruise,
				Section("FREDA",
					"Fuel", "Quantity and selector checked",
					"Radio", "Frequency set",
					"Engine", "Temperatures and pressures",
					"Direction indicator", "Aligned with compass",
					"Altimeter", "Set"));
		}

		public static Checklist CreateGenericArrival()
		{
			return Create("Arrival", ChecklistFlightPhase.Arrival,
				Section("Approach",
					"ATIS and altimeter", "Set",
					"Fuel selector", "On",
					"Mixture", "Rich",
					"Carb heat", "As required",
					"Harnesses", "Secure"),
				Section("After Landing",
					"Flaps", "Up",
					"Transponder", "Standby",
					"Landing light", "Off"));
		}

		public static Checklist CreateGenericEmergency()
		{
			return Create("Engine Failure", ChecklistFlightPhase.Emergency,
				Section("Engine Failure in Flight",
					"Airspeed", "Best glide",
					"Field", "Selected",
					"Fuel selector", "Change tanks",
					"Carb heat", "On",
					"Magnetos", "Check both",
					"Mayday", "Transmitted"));
		}

		private static Checklist Create(string name, ChecklistFlightPhase phase, params ChecklistSection[] sections)
		{
			Checklist checklist = new Checklist(name, phase);
			foreach (ChecklistSection section in sections)
				checklist.AddSection(section);
			return checklist;
		}

		/// <summary>
		/// A section from challenge and response pairs.
		/// </summary>
		private static ChecklistSection Section(string name, params string[] challengesAndResponses)
		{
			ChecklistSection section = new ChecklistSection(name);
			for (int i = 0; i + 1 < challengesAndResponses.Length; i += 2)
				section.AddItem(new ChecklistCheckItem(challengesAndResponses[i], challengesAndResponses[i + 1]));
			return section;
		}
	}
}
