/*
 * Attribute that parses a year/month/day string once at construction and exposes the resulting
 * date read-only.
 */
using System;
using System.Globalization;

internal class AssemblyDateAttribute : Attribute
{
    private DateTime date;

    public AssemblyDateAttribute(string dateString)
    {
        // Invariant culture makes the "/" separator literal; any other layout throws
        // FormatException.
        date = DateTime.ParseExact(dateString, "yyyy/MM/dd", CultureInfo.InvariantCulture);
    }

    public DateTime Date
    {
        get
        {
            return date;
        }
    }
}
