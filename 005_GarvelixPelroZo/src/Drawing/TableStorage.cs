using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	#region Internal Objects
	
	/// <summary>
	/// A data object which represents a column in a table. 
	/// </summary>
	internal class TableColumn
	{
		/// <summary>
		/// -1 means no fixed width is set; any non-negative value fixes the column to that width.
		/// </summary>
		int fixedWidth = -1;
		bool allowShrink;
	
		public int FixedWidth
		{
			get
			{
				return this.fixedWidth;
			}
			set
			{
				this.fixedWidth = value;
			}
		}

		public bool AllowShrink
		{
			get
			{
				return this.allowShrink;
			}
			set
			{
				this.allowShrink = value;
			}
		}
	}

	/// <summary>
	/// A data object which represents a row in a table. 
	/// </summary>
	internal class TableRow
	{	
		//	The list of cells on this row. 
		TableCell[] cells;
		
		//	The minimum height of this row.
		int minHeight;

		//	The background colour of this row.
		Color backColor = ColorUtility.Transparent;
		
		//	The tag object for this row.
		public object Tag;

		/// <summary>
		/// The array is stored as given rather than copied, so later changes to it by the caller
		/// show up in this row.
		/// </summary>
		public TableRow(params TableCell[] cells)
		{
			this.cells = cells;
		}

		public TableCell[] Cells
		{
			get
			{
				return this.cells;
			}
		}
		
		/// <summary>
		/// Zero by default, which sets no lower bound on the row height.
		/// </summary>
		public int MinHeight
		{
			get
			{
				return this.minHeight;
			}
			set
			{
				this.minHeight = value;
			}
		}

		public Color BackColor
		{
			get
			{
				return this.backColor;
			}
			set
			{
				this.backColor = value;
			}
		}
	}

	/// <summary>
	/// A data object which represents a cell in a table. 
	/// </summary>
	internal class TableCell
	{
		//	The text in the cell.
		string text;

		//	Whether to draw this cell in bold.
		bool bold;
		
		//	The minimum width of the cell.
		int minWidth;

		//	Extra width to add to the cell.
		int extraWidth;

		//	Custom drawing callback to perform custom drawing in this cell. 
		TableCellCustomDrawDelegate customDraw;

		//	Custom measuring callback to return the desired dimensions. 
		TableCellCustomMeasureDelegate customMeasure;

		//	The tag object for this cell.
		object tag;

		//	The colour of the text in this cell.
		Color foreColor = ColorUtility.Black;

		//	The background colour of this cell.
		Color backColor = ColorUtility.Transparent;

		//	The border colour of this cell.
		Color borderColor;

		//	The size of the text in this cell.
		float fontSizeMultiplier = 1;
		
		//	The number of columns this cell spans. 
		int columnSpan = 1;

		//	The number of pixels to draw a border in.
		int borderThickness;
		
		//	Whether or not to use default drawing behaviours when working with custom drawing.
		bool customDrawDefaults = true;
		
		//	The alignment of the cell.
		TextHAlign horizontalAlignment;

		public TableCell(string text)
		{
			this.text = text;
		}

		public TableCell(string text, bool bold) : this(text)
		{
			this.bold = bold;
		}
		
		public TextHAlign HorizontalAlignment
		{
			get
			{
				return this.horizontalAlignment;
			}
			set
			{
				this.horizontalAlignment = value;
			}
		}
		
		/// <summary>
		/// Defaults to true, so a cell with a custom draw callback keeps the default drawing unless
		/// this is set to false.
		/// </summary>
		public bool CustomDrawDefaults
		{
			get
			{
				return this.customDrawDefaults;
			}
			set
			{
				this.customDrawDefaults = value;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		public object Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}

		public TableCellCustomDrawDelegate CustomDraw
		{
			get
			{
				return this.customDraw;
			}
			set
			{
				this.customDraw = value;
			}
		}
		
		/// <summary>
		/// A second custom drawing callback, kept separate from CustomDraw; both may be set on one
		/// cell and neither is cleared by setting the other.
		/// </summary>
		public TableCellCustomDrawDelegate2 CustomDraw2
		{
			get;
			set;
		}

		public TableCellCustomMeasureDelegate CustomMeasure
		{
			get
			{
				return this.customMeasure;
			}
			set
			{
				this.customMeasure = value;
			}
		}

		public int MinWidth
		{
			get
			{
				return this.minWidth;
			}
			set
			{
				this.minWidth = value;
			}
		}

		/// <summary>
		/// Added to the width the cell needs, unlike MinWidth, which is a floor.
		/// </summary>
		public int ExtraWidth
		{
			get
			{
				return this.extraWidth;
			}
			set
			{
				this.extraWidth = value;
			}
		}

		public Color ForeColor
		{
			get
			{
				return this.foreColor;
			}
			set
			{
				this.foreColor = value;
			}
		}
		
		public Color BackColor
		{
			get
			{
				return this.backColor;
			}
			set
			{
				this.backColor = value;
			}
		}

		public bool Bold
		{
			get
			{
				return this.bold;
			}
			set
			{
				this.bold = value;
			}
		}
		
		/// <summary>
		/// Scales the table's font size rather than giving an absolute size; 1 keeps the base size
		/// and 1.5 draws text half as large again.
		/// </summary>
		public float FontSizeMultiplier
		{
			get
			{
				return this.fontSizeMultiplier;
			}
			set
			{
				this.fontSizeMultiplier = value;
			}
		}

		/// <summary>
		/// Starts at 1, so each cell fills one column; a cell spanning 2 takes the place of two
		/// columns, so a row with spans may hold fewer cells than the table has columns.
		/// </summary>
		public int ColumnSpan
		{
			get
			{
				return this.columnSpan;
			}
			set
			{
				this.columnSpan = value;
			}
		}
	
		public int BorderThickness
		{
			get
			{
				return this.borderThickness;
			}
			set
			{
				this.borderThickness = value;
			}
		}

		/// <summary>
		/// Left as the default Color until set, so it only takes effect alongside a BorderThickness
		/// above zero.
		/// </summary>
		public Color BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				this.borderColor = value;
			}
		}
	}
	
	#endregion
}
