/*
 * Appends one selectable row per enum value to a table item list. The row equal to the current
 * value gets a checkmark, and each row is tagged with its value so that a single shared click
 * handler can tell which one was picked.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    static class SimpleTableViewControllerExtensions
    {
        public static void AddEnumItems<T>(
            this List<TableViewItem> items,
            T currentValue,
            T[] values,
            EventHandler eventHandler) where T : Enum
        {
            string[] valueNames = new string[values.Length];
            // Each name comes from Obstruction.GetFriendlyEnum, using the runtime type of that
            // value.
            for (int i = 0; i < values.Length; i++)
                valueNames[i] = Obstruction.GetFriendlyEnum(values[i].GetType(), values[i]);
            AddEnumItems(items, currentValue, values, valueNames, eventHandler);
        }
        
        public static void AddEnumItems<T>(
            this List<TableViewItem> items,
            T currentValue,
            T[] values,
            string[] valueNames,
            EventHandler eventHandler ) where T : Enum
        {
            for ( int i = 0; i < values.Length; i++ )
            {
                var item = new TableViewItem( valueNames[ i ] );
                // object.Equals compares boxed enums by value, so the row whose value equals
                // currentValue gets the checkmark.
                item.Accessory = object.Equals( currentValue, values[ i ] ) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
                item.Tag = values[ i ];
                item.Clicked += eventHandler;
                items.Add( item );
            }
        }
    }
}
