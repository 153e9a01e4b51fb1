namespace Garvelix.Aviation;

using System;
using System.Reflection;
using System.ComponentModel;

/// <summary>
/// This static class supports different utility methods that 
/// are related to enumeration fields.
/// </summary>
public static class EnumFieldSupport
{
    /// <summary>
    /// Gets a string value for a particular enum value.
    /// </summary>
    /// <remarks>
    /// It is based on the DescriptionAttribute data annotation.
    /// </remarks>
    /// <param name="value">The enumeration value.</param>
    /// <returns>String containing a friendly string describing a particular enum value.</returns>
    public static string? GetStringValue(this Enum value)
    {
        // Uses the runtime enum type, so any enum works through the boxed Enum parameter.
        var type = value.GetType();
        var descriptionStr = string.Empty;

        // Get the name of the enumeration field set with the value passed as parameter
        var fieldInfo = type.GetField(Enum.GetName(type, value) ?? string.Empty);
        
        // Enum.GetName returns null for a value with no named member (e.g. a cast integer), so the
        // lookup runs with an empty name, finds no field, and the method returns null.
        if (fieldInfo == null)
            return null;    // if fieldinfo was null for some reason, return null.
        // Get all "DescriptionAttributes" set for the particular enumeration field

        var attributes = (DescriptionAttribute[]) fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

        // If there there were any attributes set, get the first one.  This will be
        // our user-frindley string to be returned.
        if (attributes.Length > 0)
            descriptionStr = attributes[0].Description;

        // Empty string, not null, when the member exists but carries no DescriptionAttribute;
        // callers must handle both null and empty.
        return descriptionStr;
    }
}
