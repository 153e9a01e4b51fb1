/*
 * Turns a radio aid identifier into a Morse string for display, using a table of the 26 Latin
 * letters that the static constructor fills once. Bracketed text is removed first. Each remaining
 * character then becomes its table entry or is copied as is, and a single space is put between
 * groups.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public static class MorseCode
	{
		static Dictionary<char, string> morseCode;
		static MorseCode()
		{
			MorseCode.morseCode = new Dictionary<char, string>();

			// Latin 
			morseCode['A'] = @"·-";
			morseCode['B'] = @"-···";
			morseCode['C'] = @"-·-·";
			morseCode['D'] = @"-··";
			morseCode['E'] = @"·";
			morseCode['F'] = @"··-·";
			morseCode['G'] = @"--·";
			morseCode['H'] = @"····";
			morseCode['I'] = @"··";
			morseCode['J'] = @"·---";
			morseCode['K'] = @"-·-";
			morseCode['L'] = @"·-··";
			morseCode['M'] = @"--";
			morseCode['N'] = @"-·";
			morseCode['O'] = @"---";
			morseCode['P'] = @"·--·";
			morseCode['Q'] = @"--·-";
			morseCode['R'] = @"·-·";
			morseCode['S'] = @"···";
			morseCode['T'] = @"-";
			morseCode['U'] = @"··-";
			morseCode['V'] = @"···-";
			morseCode['W'] = @"·--";
			morseCode['X'] = @"-··-";
			morseCode['Y'] = @"-·--";
			morseCode['Z'] = @"--··"; 
		}

		public static string GetMorseForRadioAidIdentifier(string identifier)
		{
			int index;
			// Removes every "(...)" section, and an unclosed "(" cuts off the rest of the string.
			// For example, "ABC(X)D" becomes "ABCD" and "AB(C" becomes "AB".
			while ((index = identifier.IndexOf('(')) != -1)
			{
				int finish = identifier.IndexOf(')', index);
				if (finish == -1)
					identifier = identifier.Substring(0, index);
				else
					identifier = identifier.Substring(0, index) + identifier.Substring(finish + 1);
			}

			string output = string.Empty;

			foreach (var c in identifier)
			{
				string morse;

				// The lookup ignores case through ToUpper. Characters not in the table, other than
				// '-' and '.', are copied through, so "ab1" gives "·- -··· 1".
				if (morseCode.TryGetValue(char.ToUpper(c), out morse))
				{
					if (output.Length != 0 && !output.EndsWith(" "))
						output += " ";

					output += morse;
				}
				else if (c != '-' && c != '.')
				{
					if (output.Length != 0 && !output.EndsWith(" "))
						output += " ";

					output += c;
				}
			}

			return output;
		}
	}
}
