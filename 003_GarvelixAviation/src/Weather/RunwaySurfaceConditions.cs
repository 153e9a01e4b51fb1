/*
 * Decodes a runway surface group, an identifier followed by a slash and six digits or slashes,
 * into deposit type, contamination extent, deposit depth and braking action, and describes it in
 * words. Parse keeps the depth and braking fields as raw two-digit codes. The type properties
 * classify those codes on each read, and the exact-value properties throw unless the code lies in
 * their numeric range. ToString uses the type properties to choose only branches where the exact
 * values can be computed.
 */
using System;
using System.Globalization;
using System.Text;

namespace Garvelix.Aviation.Weather
{
	public class RunwaySurfaceConditions
	{
		private string runwayIdentifier;
		private RunwaySurfaceDepositType depositType;
		private RunwaySurfaceContaminationExtent contaminationExtent;
		private byte depositDepthRaw;
		private byte brakingConditionsRaw;

		/// <summary>
		/// Matches 'R', two digits, an optional letter, a slash and six characters that are each a
		/// digit or a slash, for example R24L/451293.
		/// </summary>
		public static readonly string REGEX = @"R([0-9]{2})([A-Z]{1})?\/([0-9]|\/){6}";

		private RunwaySurfaceConditions()
		{
		}

		/// <summary>
		/// The runway identifier is not part of the text. The four parts are always joined by ', '
		/// even when a switch adds nothing, which leaves an empty slot.
		/// </summary>
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();

			if (DepositType == RunwaySurfaceDepositType.NotReported)
				b.Append("Deposit type not reported");
			else
				b.Append(Obstruction.GetFriendlyEnum(typeof(RunwaySurfaceDepositType), DepositType));

			b.Append(", ");

			if (ContaminationExtent == RunwaySurfaceContaminationExtent.NotReported)
				b.Append("contamination extent not reported");
			else
				b.Append(Obstruction.GetFriendlyEnum(typeof(RunwaySurfaceContaminationExtent), ContaminationExtent).ToLower());

			b.Append(", ");

			// Raw depth 91 has no case here and adds nothing but the separator.
			switch (DepositDepthType)
			{
				case RunwaySurfaceDepositDepthType.LessThan1MM:
					b.Append("less than 1mm");
					break;
				case RunwaySurfaceDepositDepthType.NotOperational:
					b.Append("runway not operational");
					break;
				case RunwaySurfaceDepositDepthType.NotSignificantOrMeasurable:
					b.Append("depth not significant or measurable");
					break;
				case RunwaySurfaceDepositDepthType.ExactDepth:
					b.Append("depth " + this.DepositDepthExactMM.ToString() + "mm");
					break;
			}

			b.Append(", ");

			switch (BrakingConditionsType)
			{
				case RunwaySurfaceBrakingConditionsType.Good:
					b.Append("good braking action");
					break;
				case RunwaySurfaceBrakingConditionsType.MediumGood:
					b.Append("medium-good braking action");
					break;
				case RunwaySurfaceBrakingConditionsType.Medium:
					b.Append("medium braking action");
					break;
				case RunwaySurfaceBrakingConditionsType.MediumPoor:
					b.Append("medium-poor braking action");
					break;
				case RunwaySurfaceBrakingConditionsType.Poor:
					b.Append("poor braking action");
					break;
				case RunwaySurfaceBrakingConditionsType.UnreliableOrNotMeasurable:
					b.Append("braking action unreliable or not measurable");
					break;
				case RunwaySurfaceBrakingConditionsType.ExactFrictionCoefficient:
					// p0 shows the coefficient as a whole percentage; raw 37 gives 0.37, shown as
					// 37 percent and labelled medium-good because it lies between 0.35 and 0.4.
					b.Append("friction coefficient " + this.BrakingConditionsExactFrictionCoefficient.ToString("p0"));

					if (BrakingConditionsExactFrictionCoefficient <= 0.25f)
						b.Append(" (poor)");
					else if (BrakingConditionsExactFrictionCoefficient < 0.3f)
						b.Append(" (medium-poor)");
					else if (BrakingConditionsExactFrictionCoefficient <= 0.35f)
						b.Append(" (medium)");
					else if (BrakingConditionsExactFrictionCoefficient < 0.4f)
						b.Append(" (medium-good)");
					else
						b.Append(" (good)");

					break;
			}

			return b.ToString();
		}

		public static RunwaySurfaceConditions Parse(string text)
		{
			RunwaySurfaceConditions c = new RunwaySurfaceConditions();
			int value;

			// Everything before the first slash becomes the identifier, including any leading 'R'.
			// Exactly six characters must follow it, otherwise the result is null.
			int index = text.IndexOf('/');

			if (index == -1)
				return null;

			c.runwayIdentifier = text.Substring(0, index);
			index++;

			if (text.Length - index != 6)
				return null;

			// Each single-digit field is either '/' for not reported or a digit cast directly to
			// the enum; anything else makes the whole parse return null.
			if (text[index] == '/')
				c.depositType = RunwaySurfaceDepositType.NotReported;
			else if (int.TryParse(text[index].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				c.depositType = (RunwaySurfaceDepositType)value;
			else
				return null;

			index++;
			if (text[index] == '/')
				c.contaminationExtent = RunwaySurfaceContaminationExtent.NotReported;
			else if (int.TryParse(text[index].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				c.contaminationExtent = (RunwaySurfaceContaminationExtent)value;
			else
				return null;

			index++;
			// A '//' depth is stored as 100, which DepositDepthType reports as not significant or
			// measurable; a mixed pair such as '/5' fails TryParse and returns null.
			if (text.Substring(index, 2) == "//")
				c.depositDepthRaw = 100;
			else if (int.TryParse(text.Substring(index, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				c.depositDepthRaw = (byte)value;
			else
				return null;

			index += 2;

			// "//" is stored as 100, a value that the two-digit field can never hold.
			if (text.Substring(index, 2) == "//")
				c.brakingConditionsRaw = 100;
			else if (int.TryParse(text.Substring(index, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				c.brakingConditionsRaw = (byte)value;
			else
				return null;

			return c;
		}

		public string RunwayIdentifier
		{
			get { return this.runwayIdentifier; }
		}

		public RunwaySurfaceDepositType DepositType
		{
			get { return this.depositType; }
		}

		public RunwaySurfaceContaminationExtent ContaminationExtent
		{
			get { return this.contaminationExtent; }
		}

		public byte BrakingConditionsRaw
		{
			get { return this.brakingConditionsRaw; }
		}

		/// <summary>
		/// Valid only when BrakingConditionsType is ExactFrictionCoefficient; codes 1–90 are
		/// hundredths, so 45 gives 0.45.
		/// </summary>
		public float BrakingConditionsExactFrictionCoefficient
		{
			get
			{
				if (this.BrakingConditionsRaw >= 1 && this.BrakingConditionsRaw <= 90)
					return (float)this.BrakingConditionsRaw / 100f;

				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Codes 91–95 run from poor to good, 99 means unreliable and 1–90 mean an exact
		/// coefficient. Codes 0, 96–98 and the '//' value 100 fall through to an enum value of -1,
		/// for which ToString adds nothing.
		/// </summary>
		public RunwaySurfaceBrakingConditionsType BrakingConditionsType
		{
			get
			{
				if (this.BrakingConditionsRaw == 91)
					return RunwaySurfaceBrakingConditionsType.Poor;

				if (this.BrakingConditionsRaw == 92)
					return RunwaySurfaceBrakingConditionsType.MediumPoor;

				if (this.BrakingConditionsRaw == 93)
					return RunwaySurfaceBrakingConditionsType.Medium;

				if (this.BrakingConditionsRaw == 94)
					return RunwaySurfaceBrakingConditionsType.MediumGood;

				if (this.BrakingConditionsRaw == 95)
					return RunwaySurfaceBrakingConditionsType.Good;

				if (this.BrakingConditionsRaw == 99)
					return RunwaySurfaceBrakingConditionsType.UnreliableOrNotMeasurable;

				if (this.BrakingConditionsRaw >= 1 && this.BrakingConditionsRaw <= 90)
					return RunwaySurfaceBrakingConditionsType.ExactFrictionCoefficient;

				return (RunwaySurfaceBrakingConditionsType)(-1);
			}
		}

		public byte DepositDepthRaw
		{
			get { return this.depositDepthRaw; }
		}

		/// <summary>
		/// Codes 1–90 are millimetres as written, and 92–98 step from 100 mm to 400 mm in 50 mm
		/// steps, so 94 gives 200. Any other code, including 91, throws.
		/// </summary>
		public int DepositDepthExactMM
		{
			get
			{
				if (this.DepositDepthRaw >= 1 && this.DepositDepthRaw <= 90)
					return this.DepositDepthRaw;

				switch (this.DepositDepthRaw)
				{
					case 92:
						return 100;
					case 93:
						return 150;
					case 94:
						return 200;
					case 95:
						return 250;
					case 96:
						return 300;
					case 97:
						return 350;
					case 98:
						return 400;
				}

				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Mirrors the ranges accepted by DepositDepthExactMM, so ToString only asks for the exact
		/// depth when it can be computed; every code not listed gives -1.
		/// </summary>
		public RunwaySurfaceDepositDepthType DepositDepthType
		{
			get
			{
				if (this.DepositDepthRaw == 0)
					return RunwaySurfaceDepositDepthType.LessThan1MM;

				if (this.DepositDepthRaw == 99)
					return RunwaySurfaceDepositDepthType.NotOperational;

				if (this.DepositDepthRaw == 100)
					return RunwaySurfaceDepositDepthType.NotSignificantOrMeasurable;

				if ((this.DepositDepthRaw >= 1 && this.DepositDepthRaw <= 90) || (this.DepositDepthRaw >= 92 && this.DepositDepthRaw <= 98))
					return RunwaySurfaceDepositDepthType.ExactDepth;

				return (RunwaySurfaceDepositDepthType)(-1);
			}
		}
	}
}
