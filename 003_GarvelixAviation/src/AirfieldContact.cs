/*
 * Splits a comma-separated contact list into contact and description pairs, and joins such pairs
 * back into a list. ParseContactList gets its pieces from ParseContactListIntoChunks, which skips
 * commas inside an open bracket, then takes a trailing bracketed text off each piece as its
 * description. FormatContactList writes the same "contact (description)" form back, joined by ",
 * ".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Garvelix.Aviation
{
    /// <summary>Represents a person providing a service, a job title (in format '3rd Officer') and/or an email address.</summary>
    public class AirfieldContact
    {
        private string contact;
        private string description;

        internal AirfieldContact(string contact, string description)
        {
            this.contact = contact;
            this.description = description;
        }

        /// <summary>
        /// A piece such as "01234 567890 (Tower)" must have at least four characters, contain " ("
        /// and end in ')'. It is split at the last " (", giving contact "01234 567890" and
        /// description "Tower". Other non-empty pieces become contacts with an empty description,
        /// and empty pieces are dropped.
        /// </summary>
        public static IEnumerable<AirfieldContact> ParseContactList(string contactList)
        {
            foreach (string s in ParseContactListIntoChunks(contactList))
            {
                if (s.Length >= 4 && s.IndexOf(" (") != -1 && s[s.Length - 1] == ')')
                {
                    // Contact method plus description

                    int spaceBracket = s.LastIndexOf(" (") + 1;
                    string stripped = s.Substring(spaceBracket + 1, s.Length - spaceBracket - 2);
                    yield return new AirfieldContact(s.Substring(0, spaceBracket).Trim(), stripped.Trim());
                }
                else if (s.Length > 0)
                    yield return new AirfieldContact(s, string.Empty);
            }
        }

        /// <summary>
        /// Each comma outside brackets ends a trimmed piece. Once no comma remains, the rest after
        /// the last split is trimmed and yielded too, so "a, b," gives "a", "b" and an empty piece.
        /// A list with no comma is yielded whole and untrimmed, and an empty list yields nothing.
        /// </summary>
        private static IEnumerable<string> ParseContactListIntoChunks(string contactList)
        {
            int lastPosition = 0;
            int commaPosition = contactList.IndexOf(',', lastPosition);
            while (commaPosition != -1)
            {
                if (!IsCharacterWithinBrackets(contactList, commaPosition))
                {
                    string retVal = contactList.Substring(lastPosition, commaPosition - lastPosition);
                    retVal = retVal.Trim();
                    yield return retVal;
                    lastPosition = commaPosition + 1;
                }
                commaPosition = contactList.IndexOf(',', commaPosition + 1);
                if (commaPosition == -1)
                {
                    string retVal = contactList.Substring(lastPosition, contactList.Length - lastPosition);
                    retVal = retVal.Trim();
                    yield return retVal;
                }
            }
            if (lastPosition == 0 && contactList.Length != 0 && contactList.IndexOf(',') == -1)
                yield return contactList;
        }

        /// <summary>
        /// A comma counts as bracketed when the nearest '(' before it has no ')' after it up to the
        /// comma, so in "x (a, b)" the comma is inside.
        /// </summary>
        private static bool IsCharacterWithinBrackets(string contactList, int commaPosition)
        {
            int leftBracket = contactList.LastIndexOf('(', commaPosition);
            if (leftBracket != -1)
            {
                int rightBracket = contactList.LastIndexOf(')', commaPosition);
                if (rightBracket == -1 || rightBracket < leftBracket)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only numbers starting with '+' lose "(0)", and runs of spaces then collapse to one, so
        /// "+44 (0)1234  567" becomes "+44 1234 567".
        /// </summary>
        public static string SanitizeTelephoneNumber(string tel)
        {
            if (tel.StartsWith("+"))
                tel = tel.Replace("(0)", string.Empty);
            while (tel.IndexOf("  ") != -1)
                tel = tel.Replace("  ", " ");
            return tel;
        }

        public string Contact
        {
            get { return contact; }
        }

        public string Description
        {
            get { return description; }
        }

        public static string FormatContactList(IEnumerable<AirfieldContact> contacts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (AirfieldContact ac in contacts)
            {
                if (sb.Length != 0)
                    sb.Append(", ");
                sb.Append(ac.Contact);
                if (ac.Description != null && ac.Description.Length > 0)
                    sb.Append(" (" + ac.description + ")");
            }
            return sb.ToString();
        }
    }
}
