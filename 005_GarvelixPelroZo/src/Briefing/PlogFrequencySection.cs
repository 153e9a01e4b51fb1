/*
 * Groups a heading, a color and frequency details, all set once in the constructor and readable
 * only through getters.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	class PlogFrequencySection
	{
		private string heading;
		private Color color;
		private IEnumerable<PlogFrequencyDetail> frequencies;

		public PlogFrequencySection(string heading, Color color, IEnumerable<PlogFrequencyDetail> frequencies)
		{
			this.heading = heading;
			this.color = color;
			// The sequence is kept by reference, so a lazy query re-runs whenever Frequencies is
			// enumerated.
			this.frequencies = frequencies;
		}

		public Color Color
		{
			get { return color; }
		}

		public string Heading
		{
			get { return heading; }
		}

		public IEnumerable<PlogFrequencyDetail> Frequencies
		{
			get { return frequencies; }
		}
	}
}
