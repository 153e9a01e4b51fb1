/*
 * Shows a property's current value as a detail row and, when tapped, pushes a list screen with one
 * row per allowed value. Picking a row writes that value into the property by reflection, updates
 * the detail text and pops the list. Values are matched by reference or by ToString text. Names
 * come from a parallel valueNames array or, in the params constructor, from
 * Obstruction.GetFriendlyEnum.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using System.Reflection;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewEnumItem2 : TableViewDetailItem
    {
        /// <summary>
        /// The nested list screen reads values, names and CurrentValue from the owning item when it
        /// populates.
        /// </summary>
        class EnumTableSelector : SimpleTableViewController
        {
            TableViewEnumItem2 parent;

            public EnumTableSelector(TableViewEnumItem2 parent)
            {
                this.parent = parent;
                this.Title = parent.heading;
            }

            protected override TableViewItemSource PopulateCore()
            {
                var categories = new List<TableViewCategory>();

                var items = new List<TableViewItem>();
                for (int i = 0; i < parent.values.Length; i++)
                {
                    AddItem(items, parent.values[i]);
                }
                categories.Add(new TableViewCategory(null, items));

                return new TableViewItemSource(categories);
            }

            void AddItem(List<TableViewItem> items, object value)
            {
                var item = new TableViewItem(parent.GetValueName(value));

                // Check if this is the value selected
                if (value == parent.CurrentValue || value.ToString() == parent.CurrentValue.ToString())
                    item.Accessory = TableCellAccessory.Checkmark;

                // Each handler captures its own row's value, so picking a row writes exactly that
                // value and copies the row's displayed name into Detail.
                item.Clicked += (sender, e) =>
                {
                    parent.CurrentValue = value;
                    parent.Detail = item.Text;
                    UserInterfaceHelpers.PopFromStack();
                };

                items.Add(item);
            }
        }

        SimpleTableViewController parent;
        string heading;
        string propertyName;
        object classInstance;
        object[] values;
        string[] valueNames;
        /// <summary>
        /// The field is static, so it holds the most recently opened selector across all instances
        /// of this item.
        /// </summary>
        static EnumTableSelector selector;

        public TableViewEnumItem2(SimpleTableViewController parent, string heading, object classInstance, string propertyName, object[] values, string[] valueNames)
            : base(heading, String.Empty)
        {
            this.parent = parent;
            this.heading = heading;
            this.classInstance = classInstance;
            this.propertyName = propertyName;
            this.values = values;
            this.valueNames = valueNames;

            Style = TableCellLayout.Value1;
            // Detail is filled at construction; after that, the selector updates it whenever a
            // value is picked.
            Detail = GetValueName(CurrentValue);
            Accessory = TableCellAccessory.RightArrow;
            Clicked += OnClicked;
        }

        public TableViewEnumItem2(SimpleTableViewController parent, string heading, object classInstance, string propertyName, params object[] values)
            : base(heading, String.Empty)
        {
            this.parent = parent;
            this.heading = heading;
            this.classInstance = classInstance;
            this.propertyName = propertyName;
            this.values = values;
            this.valueNames = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Names are built in the same order as the values, because GetValueName pairs the
                // two arrays by index.
                valueNames[i] = Obstruction.GetFriendlyEnum(values[i].GetType(), values[i]);
            }

            Style = TableCellLayout.Value1;
            Detail = GetValueName(CurrentValue);
            Accessory = TableCellAccessory.RightArrow;
            Clicked += OnClicked;
        }

        internal string GetValueName(object value)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // == on object compares references, so two separately boxed copies of the same
                // enum member match through their equal ToString text.
                if (values[i] == value || values[i].ToString() == value.ToString())
                    return valueNames[i];
            }
            // A value that is not in the list is shown by its ToString text.
            return value.ToString();
        }

        protected object CurrentValue
        {
            get
            {
                // Uses a public instance property; the selector reads it while populating and
                // writes it when a row is picked.
                return classInstance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance).GetValue(classInstance, null);
            }
            set
            {
                classInstance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance).SetValue(classInstance, value, null);
            }
        }

        void OnClicked(object sender, EventArgs e)
        {
            selector = new EnumTableSelector(this);
            UserInterfaceHelpers.PushOnStack(selector);
        }

        /// <summary>
        /// Opens the same selector a tap does, for callers that need it without a click.
        /// </summary>
        public void PushSelector()
        {
            selector = new EnumTableSelector(this);
            UserInterfaceHelpers.PushOnStack(selector);
        }
    }
}
