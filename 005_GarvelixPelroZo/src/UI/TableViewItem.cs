/*
 * Holds the display state of one table row and mirrors it onto a TableCell while one exists. The
 * cell is created on the first GetCell call with the item's Style and kept until Detach. Each
 * setter stores its value and, through an Update method, pushes it to the cell when one exists;
 * OnWillAppear pushes all of them at once and wires the cell's click and delete events, and Detach
 * unhooks those events and drops the cell. Clicks reach subscribers of Clicked, while delete
 * clicks go to the controller set by the category.
 */
using Bitmap = Android.Graphics.Bitmap;
using Android.Text;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;
using System.Globalization;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// An item in a simple table view.
    /// </summary>
    internal class TableViewItem
    {
        private bool isEnabled = true;
        private Color detailColor = Color.Empty, backColor = Color.Empty, foreColor = Color.Empty;
        private bool hasError, appearing, allowDelete;
        private TableCell cell;
        public event EventHandler Clicked;
        private string text;
        private string detail;
        private TableCellAccessory accessory;
		private TableCellLayout style;
		private Android.Graphics.Bitmap image;
		/// <summary>
		/// Set by TableViewCategory.GetView when the item is first shown; delete clicks are
		/// forwarded to it.
		/// </summary>
		internal SimpleTableViewController controller;	// bridges the gap between UITable / UITableView

		private object tag;		// for storing opaque client reference

        public TableViewItem(string text)
        {
            this.text = text;
        }

		/// <summary>
		/// Numeric decimal input becomes plain text when the current culture writes decimals with a
		/// comma; every other input type is returned unchanged. Example: ClassNumber with
		/// NumberFlagDecimal under a culture whose separator is "," yields ClassText.
		/// </summary>
		public static InputTypes FixInputType(InputTypes it)
		{
			if (((it & InputTypes.ClassNumber) == InputTypes.ClassNumber) &&
			    ((it & InputTypes.NumberFlagDecimal) == InputTypes.NumberFlagDecimal) &&
			    CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
			{
				return InputTypes.ClassText;
			}
			return it;
		}

        private bool IsClickedSubscribed
        {
            get
            {
                return Clicked != null;
            }
        }

        public bool AllowDelete
        {
            get
            {
                return allowDelete;
            }
            set
            {
                allowDelete = value;
            }
        }

        /// <summary>
        /// convertView is not used: the item makes its own cell once, with the current Style, and
        /// returns that same cell on later calls.
        /// </summary>
        internal View GetCell(View convertView, ViewGroup parent)
        {
            if (cell == null)
                cell = new TableCell(parent.Context, Style);
			return cell;
        }

		internal void Detach()
		{
			// Does nothing when there is no cell, so a second call has no effect.
			if (cell != null)
			{
				var oldCell = cell;
				cell = null;
				// we don't want OnDidDisappear to create a cell even when it isn't needed.
				OnDidDisappear(oldCell);

				if (oldCell != null)
				{
					// Unhooks the handlers added in OnWillAppear so the dropped cell no longer
					// reports clicks to this item.
					oldCell.Clicked -= OnCellClicked;
					oldCell.DeleteClicked -= OnCellDeleteClicked;
				}
			}
		}

        public TableCell Cell
        {
            get
            {
                return cell;
            }
        }
        
        public bool Appearing
        {
            get
            {
                return appearing;
            }
        }

        /// <summary>
        /// Requires a cell, so GetCell must run first, as TableViewCategory.GetView does.
        /// Clickability depends on whether Clicked has subscribers at this moment; handlers added
        /// later do not change it until the next appearance.
        /// </summary>
        protected internal virtual void OnWillAppear()
        {
            appearing = true;

            cell.IsClickable = IsClickedSubscribed;
            cell.Clicked += new EventHandler(OnCellClicked);
            cell.DeleteClicked += OnCellDeleteClicked;
			cell.Enabled = IsEnabled;
			cell.AllowDelete = AllowDelete;

            UpdateHasError();
            UpdateText();
            UpdateDetail();
            UpdateAccessory();
			UpdateImage();
            UpdateBackgroundColor();
        }

        private void OnCellDeleteClicked(object sender, EventArgs e)
        {
            if (controller != null)
                controller.OnDeleteClicked(this);
        }

        private void OnCellClicked(object sender, EventArgs e)
        {
            OnClicked(e);
        }
        
        /// <summary>
        /// Overrides receive the old cell; Cell already returns null by the time this runs.
        /// </summary>
        protected virtual void OnDidDisappear(TableCell cell)
        {
            appearing = false;
        }

        protected internal virtual void OnClicked(EventArgs e)
        {
			if (Clicked != null)
				Clicked(this, e);
        }

		private void UpdateImage()
		{
			if (cell != null)
			{
				// With no image, the cell's picture is cleared only through ImageViewInternal, and
				// only when that is non-null.
				if (Image != null)
					cell.ImageView.SetImageBitmap(Image);
				else if (cell.ImageViewInternal != null)
					cell.ImageViewInternal.SetImageBitmap(null);
			}
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                if (value != hasError)
                {
                    hasError = value;
                    UpdateHasError();
                }
            }
        }

        private void UpdateHasError()
        {
			if (cell != null)
                cell.HasError = HasError;
        }
        
        private void UpdateBackgroundColor()
        {
			if (cell != null)
			{
				// An Empty BackColor leaves the cell's background as it is rather than resetting
				// it.
				if (!backColor.IsEmpty) 
					cell.BackgroundColor = backColor.ToAndroidColor();
			}
        }

        public Bitmap Image
        {
            get
            {
				return image;
            }
            set
            {
                if (value != image)
                {
                    image = value;
                    UpdateImage();
                }
            }
        }

		public Color DetailColor
		{
			get
			{
				return detailColor;
			}
			set
			{
				if (value != detailColor)
				{
					detailColor = value;
					UpdateDetail();
				}
			}
		}

		public Color ForeColor
		{
			get
			{
				return foreColor;
			}
			set
			{
				if (value != foreColor)
				{
					foreColor = value;
					UpdateText();
				}
			}
		}

		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				if (value != backColor)
				{
					backColor = value;
					UpdateBackgroundColor();
				}
			}
		}

		public string Detail
		{
			get
			{
				return detail;
			}
			set
			{
				if (value != detail)
				{
					detail = value;
					UpdateDetail();
				}
			}
		}

		private void UpdateDetail()
		{
			if (cell != null)
			{
				// Detail is shown only when the cell has a second text view.
				if (cell.Text2View != null)
				{
					cell.Text2View.Text = Detail;
					// As with ForeColor and BackColor, setting the colour back to Empty leaves the
					// last applied colour on the view.
					if (DetailColor != Color.Empty)
					{
						cell.Text2View.SetTextColor(DetailColor.ToAndroidColor());
					}
				}
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				if (value != text)
				{
					text = value;
					UpdateText();
				}
			}
		}
        
        private void UpdateText()
        {
			if (cell != null)
			{
				cell.Text1View.Text = Text;
				// Text colour is applied only for a non-empty ForeColor.
				if (!ForeColor.IsEmpty)
					cell.Text1View.SetTextColor(ForeColor.ToAndroidColor());
			}
		}

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                // Unlike the other setters, this one pushes to the cell even when the value is
                // unchanged.
                isEnabled = value;
                if (cell != null)
                    cell.Enabled = value;
            }
        }

		public TableCellLayout Style
		{
			get
			{
				return style;
			}
			set
			{
				if (value != style)
				{
					style = value;
					// The style is read only when the cell is created, so changing it once a cell
					// exists throws InvalidOperationException.
					if (cell != null)
						throw new InvalidOperationException();
				}
			}
		}

		public TableCellAccessory Accessory
		{
			get
			{
				return accessory;
			}
			set
			{
				if (value != accessory)
				{
					accessory = value;
					UpdateAccessory();
				}
			}
		}

		private void UpdateAccessory()
		{
			if (cell != null)
				cell.Accessory = Accessory;
		}
	}
}
