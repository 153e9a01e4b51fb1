/*
 * Turns a radio aid identifier into a Morse string for display. Each bracketed "(...)" section is
 * removed first. Then each letter is looked up, ignoring case, in a table that the static
 * constructor fills once. Characters not in the table are copied through unchanged.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
    static class MorseCode
    {
        /// <summary>
        /// Keys are only the uppercase letters A to Z, so digits, spaces and punctuation never
        /// match and are copied as they are.
        /// </summary>
        static Dictionary<char, string> morseCode = new Dictionary<char, string>();

        static MorseCode()
        {
            morseCode['A'] = "·-";
            morseCode['B'] = "-···";
            morseCode['C'] = "-·-·";
            morseCode['D'] = "-··";
            morseCode['E'] = "·";
            morseCode['F'] = "··-·";
            morseCode['G'] = "--·";
            morseCode['H'] = "····";
            morseCode['I'] = "··";
            morseCode['J'] = "·---";
            morseCode['K'] = "-·-";
            morseCode['L'] = "·-··";
            morseCode['M'] = "--";
            morseCode['N'] = "-·";
            morseCode['O'] = "---";
            morseCode['P'] = "·--·";
            morseCode['Q'] = "--·-";
            morseCode['R'] = "·-·";
            morseCode['S'] = "···";
            morseCode['T'] = "-";
            morseCode['U'] = "··-";
            morseCode['V'] = "···-";
            morseCode['W'] = "·--";
            morseCode['X'] = "-··-";
            morseCode['Y'] = "-·--";
            morseCode['Z'] = "--··";
        }

        public static string GetMorseForRadioAidIdentifier(string identifier)
        {
            // Each pass removes the first "(...)" group; an unclosed "(" cuts off the rest, e.g.
            // "ABC (DME" becomes "ABC ".
            while (true)
            {
                int indexOfOpenBracket = identifier.IndexOf('(');
                if (indexOfOpenBracket == -1)
                    break;
                int indexOfCloseBracket = identifier.IndexOf(')', indexOfOpenBracket);
                if (indexOfCloseBracket == -1)
                    identifier = identifier.Substring(0, indexOfOpenBracket);
                else
                    identifier = identifier.Substring(0, indexOfOpenBracket) + identifier.Substring(indexOfCloseBracket + 1);
            }

            string morse = string.Empty;
            foreach (char c in identifier)
            {
                string chMorse;
                if (morseCode.TryGetValue(char.ToUpper(c), out chMorse))
                {
                    // A space separates coded letters unless the output already ends in one, e.g.
                    // "A B" gives "·- -···" and "A1B" gives "·-1 -···".
                    if (morse.Length != 0 && !morse.EndsWith(" "))
                        morse += " ";
                    morse += chMorse;
                }
                else
                    morse += c;
            }

            return morse;
        }
    }
}
