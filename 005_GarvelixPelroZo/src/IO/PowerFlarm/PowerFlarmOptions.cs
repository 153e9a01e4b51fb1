/*
 * Stores a four-digit key string and rejects any value that is not exactly four digit characters.
 */
using System;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	public class PowerFlarmOptions
	{
		private string connectKey = "1234";

		public PowerFlarmOptions()
		{
		}

		public string ConnectKey
		{
			get { return this.connectKey; }
			set
			{
				// Null, the wrong length or any non-digit (e.g. "12a4") throws and leaves the
				// stored key unchanged.
				if (value == null ||
					value.Length != 4 ||
					!Char.IsDigit(value, 0) ||
					!Char.IsDigit(value, 1) ||
					!Char.IsDigit(value, 2) ||
					!Char.IsDigit(value, 3))
					throw new ArgumentException("value");

				if (value != this.connectKey)
					this.connectKey = value;
			}
		}
	}
}
