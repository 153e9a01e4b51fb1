/*
 * Bit flags marking whether a table cell starts a category, ends one, or both, which gives the
 * value 3.
 */
using System;

namespace Garvelix.PelroZo.UI;

[Flags]
    internal enum TableCellCategoryPosition 
	{
		None = 0,
        StartsCategory = 1,
        EndsCategory = 2
    }
