using System;

namespace Garvelix.Aviation.Weather
{
	public class WindInformation
	{
		private WindDirectionType directionType;
		private int direction;
		private int variableStart;
		private int variableEnd;
		private int speed;
		private int gustSpeed;

		public WindInformation(int direction, int speed)
		{
			this.directionType = WindDirectionType.Specific;
			this.direction = direction;
			this.speed = speed;
		}

		public WindInformation(int variableStart, int variableEnd, int speed)
		{
			this.directionType = WindDirectionType.Variable;
			this.variableStart = variableStart;
			this.variableEnd = variableEnd;
			this.speed = speed;
		}

		/// <summary>
		/// The speed is converted to display units first. The terse form pads to two digits, for
		/// example 5 becomes "05".
		/// </summary>
		private string FormatSpeedSpecial(double speed, bool units)
		{
			speed = FormattingOptions.Default.ConvertSpeed(speed);
			return speed.ToString(units ? "0" : "00") + (units ? " " + FormattingOptions.Default.GetSpeedUnits() : string.Empty);
		}

		public string ToString(bool verbose)
		{
			return this.ToString(verbose, ", ");
		}

		public string ToString(bool verbose, string separator)
		{
			if (this.DirectionType == WindDirectionType.Specific)
			{
				string roughWind;

				// A zero speed prints "NIL" with no direction or gust.
				if (this.Speed == 0)
					roughWind = "NIL";
				else
				{
					roughWind = FormattingOptions.Default.FormatAngle(this.Direction, verbose);
					roughWind += verbose ? separator : "/";
					roughWind += FormatSpeedSpecial(this.Speed, verbose);

					if (this.GustSpeed != 0)
					{
						roughWind += verbose ? " G " : "G";
						roughWind += FormattingOptions.Default.FormatSpeed(this.GustSpeed, verbose);
					}
				}

				return roughWind;
			}
			else
			{
				string variableInfo = verbose ? "Variable " : "VRB ";

				variableInfo += FormattingOptions.Default.FormatAngle(this.VariableStart, verbose);
				variableInfo += verbose ? " - " : "-";
				variableInfo += FormattingOptions.Default.FormatAngle(this.VariableEnd, verbose);
				variableInfo += verbose ? separator : "/";
				variableInfo += FormatSpeedSpecial(this.Speed, verbose);

				return variableInfo;
			}
		}

		/// <summary>
		/// Returns null when the direction or speed is missing ("///" or a '/' speed). The result
		/// is in knots: MPS values are multiplied by 1.9488 and KMH values by 0.540705, so
		/// "27010MPS" gives 19 kt.
		/// </summary>
		public static WindInformation Parse(string windData)
		{
			if (windData.StartsWith("///"))
				return null;

			WindInformation info;
			WindDirectionType directionType = windData.StartsWith("VRB") ? WindDirectionType.Variable : WindDirectionType.Specific;
			int direction = 0;

			if (directionType != WindDirectionType.Variable)
				direction = int.Parse(windData.Substring(0, 3));

			// Variable wind still spends three characters on "VRB", so the speed always starts at
			// offset 3.
			windData = windData.Substring(3);

			// Speed
			int speedLength = char.IsDigit(windData, 2) ? 3 : 2;
			string speedString = windData.Substring(0, speedLength);

			if (speedString[0] == '/')
				return null;

			int speed = int.Parse(speedString);
			windData = windData.Substring(speedLength);

			if (directionType == WindDirectionType.Specific)
				info = new WindInformation(direction, speed);
			else
				info = new WindInformation(0, 0, speed);

			// Gusting
			if (windData[0] == 'G')
			{
				windData = windData.Substring(1);

				// A 'G' followed directly by "KT" is accepted, and no gust is set.
				if (!windData.StartsWith("KT"))
				{
					speedLength = char.IsDigit(windData, 2) ? 3 : 2;
					int gustSpeed = int.Parse(windData.Substring(0, speedLength));
					windData = windData.Substring(speedLength);

					info.GustSpeed = gustSpeed;
				}
			}

			double multiplier = 1;

			// Only the exact unit text left after speed and gust is matched. Anything else,
			// including "KT", keeps a multiplier of 1.
			switch (windData)
			{
				case "MPS":			// metres per second
					multiplier = 1.9488;
					break;

				case "KMH":			// km/h
					multiplier = 0.540705;
					break;
			}

			// Both speed and gust are scaled, and each is rounded separately.
			info.speed = (int)Math.Round(info.Speed * multiplier);
			info.gustSpeed = (int)Math.Round(info.GustSpeed * multiplier);

			return info;
		}

		/// <summary>
		/// Parses variable data from a data string of the format DDDVDDD.
		/// </summary>
		/// <param name="variableInfo">Variable data in the format DDDVDDD - for instance 340V060.</param>
		public void ParseVariable(string variableInfo)
		{
			if (variableInfo == null)
				throw new ArgumentNullException("variableInfo");

			if (variableInfo.Length != 7)
				throw new ArgumentException("variableInfo");

			if (variableInfo[3] != 'V')
				throw new ArgumentException("variableInfo");

			int start = int.Parse(variableInfo.Substring(0, 3));
			int end = int.Parse(variableInfo.Substring(4, 3));
			this.variableStart = start;
			this.variableEnd = end;
		}

		/// <summary>
		/// Gets whether wind has a specific direction or variable directions.
		/// </summary>
		public WindDirectionType DirectionType
		{
			get { return this.directionType; }
		}

		/// <summary>
		/// Gets the wind direction in compass degrees.
		/// </summary>
		public int Direction
		{
			get { return this.direction; }
		}

		/// <summary>
		/// Gets the start of the variable wind direction, if DirectionType is Variable.
		/// </summary>
		public int VariableStart
		{
			get { return this.variableStart; }
		}

		/// <summary>
		/// Gets the end of the variable wind direction, if DirectionType is Variable.
		/// </summary>
		public int VariableEnd
		{
			get { return this.variableEnd; }
		}

		/// <summary>
		/// Gets the wind speed in knots.
		/// </summary>
		public int Speed
		{
			get { return this.speed; }
		}

		/// <summary>
		/// Gets or sets the wind gust speed in knots.
		/// </summary>
		public int GustSpeed
		{
			get { return this.gustSpeed; }
			set { this.gustSpeed = value; }
		}
	}
}
