using System;
using System.Drawing;
using Android.Graphics;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Color = System.Drawing.Color;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.UI
{
	/// <summary>Basic toolbar button that shows an image or text, dimmed when pressed or disabled.</summary>
	internal class ToolBarButton : BasicButton
	{
		/// <summary>Initializes a new instance of the <see cref="ToolBarButton"/> class.</summary>
		public ToolBarButton()
		{
			// The view background stays transparent; a non-empty BackColor is painted separately
			// in Draw.
			SetBackgroundColor(ColorUtility.Transparent);
		}

		/// <summary>Initializes a new instance of the <see cref="ToolBarButton"/> class.</summary>
		/// <param name="image">Image to display.</param>
		/// <param name="handler">Click handler.</param>
		public ToolBarButton(Bitmap image, EventHandler handler) : this()
		{
			this.image = image;
			this.Click += handler;
		}

		/// <summary>Initializes a new instance of the <see cref="ToolBarButton"/> class.</summary>
		/// <param name="handler">Click handler.</param>
		public ToolBarButton(string text, EventHandler handler) : this()
		{
			this.text = text;
			this.Click += handler;
		}

		/// <summary>Initializes a new text button for a toolbar of the given activity.</summary>
		/// <param name="context">The activity showing the toolbar; the button is made, as every
		/// toolbar button, on the current activity.</param>
		/// <param name="handler">Click handler.</param>
		public ToolBarButton(Android.Content.Context context, string text, EventHandler handler) : this(text, handler)
		{
		}

		/// <summary>Create a new ToolBarButton preconfigured as a "go back" button.</summary>
		/// <param name="handler">Click handler.</param>
		/// <returns>A new "back" button.</returns>
		public static ToolBarButton CreateBackButton(EventHandler handler)
		{
			// The back button is a text button whose label is the localized word prefixed with an
			// angle glyph.
			return new ToolBarButton("〈 " + LanguageStrings.ButtonBack, handler);
		}

		/// <summary>Measures and positions the control on a big toolbar as a "full sized" control.</summary>
		/// <param name="bounds">The rectangle bounding the current layout of the control's children.</param>
		public void LayoutOnscreen(Rectangle bounds)
		{
			// Clears the overflow flag so the button is drawn on the toolbar in the given bounds.
			this.overflowed = false;
			DrawingExtensions.Layout(this, bounds);
		}

		/// <summary>Measures and positions the control on a big toolbar as an "overflow" control, i.e. as a
		/// control that should not be displayed on the toolbar itself but on a transient overflow area.</summary>
		public void LayoutOverflowed()
		{
			// An overflowed button is laid out in an empty rectangle, giving it zero size on the
			// toolbar; Overflowed tells the drawer where to show it instead.
			this.overflowed = true;
			DrawingExtensions.Layout(this, Rectangle.Empty);
		}

		/// <summary>Draws the image on the button.</summary>
		/// <param name="context">Context in which the drawing is being performed.</param>
		/// <param name="bounds">Bounds.</param>
		/// <param name="opacity">Opacity.</param>
		protected virtual void DrawImage(DrawingContext context, Rectangle bounds, float opacity)
		{
			// Centres an iconSize square in bounds and maps opacity 0–1 to alpha 0–255, so 0.5
			// gives 127.
			context.DrawImage(this.Image, new Rectangle(
				bounds.X + (bounds.Width / 2 - iconSize / 2),
				bounds.Y + (bounds.Height / 2 - iconSize / 2),
				iconSize, iconSize), (int)(opacity * 255));
		}

		/// <summary>Draws the view.</summary>
		/// <param name="context">Context in which the drawing is being performed.</param>
		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = this.Bounds;

			Color backColor = this.BackColor;
			if (!backColor.IsEmpty)
			{
				context.DrawRectangle(bounds, new PelroZoSolidBrush(this.BackColor), null);
			}

			// A checked (toggled on) button is lit by a faint white wash behind its content.
			if (this.Checked)
			{
				context.DrawRectangle(bounds, new PelroZoSolidBrush(Color.FromArgb(64, Color.White)), null);
			}

			if (this.Image != null)
			{
				bounds.Inflate(-imageButtonPadding, 0);

				float opacity = 1f;

				// Pressed takes precedence over disabled: a pressed image is drawn at 0.5, a
				// disabled one at 0.25.
				if (this.IsPressed)
				{
					opacity = 0.5f;
				}
				else if (!this.Enabled)
				{
					opacity = 0.25f;
				}

				// Overrides of DrawImage receive a rectangle already sized to the icon, so
				// re-centring inside it adds no offset.
				this.DrawImage(context, new Rectangle(
					bounds.X + (bounds.Width / 2 - iconSize / 2),
					bounds.Y + (bounds.Height / 2 - iconSize / 2),
					iconSize, iconSize), opacity);
			}
			else
			{
				bounds.Inflate(-textButtonPadding, 0);

				Color textColor = this.ForeColor;
				if (this.IsPressed)
				{
					// The pressed text alpha of 128 and the disabled alpha of 64 replace any alpha
					// that ForeColor had.
					textColor = Color.FromArgb(128, textColor);
				}
				else if (!this.Enabled)
				{
					textColor = ColorUtility.FromArgb(64, textColor);
				}

				IndependentText.DrawText(
					context, this.Text, this.Font, bounds, TextHAlign.Center, TextVAlign.Middle,
					false, textColor, ColorUtility.Transparent);
			}
		}

		/// <summary>Measures the size of the view if it is given the specified amount of space.</summary>
		/// <param name="availableWidth">Width available to the view.</param>
		/// <param name="availableHeight">Height available to the view.</param>
		/// <returns>Measured size of the view.</returns>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			Size measured;

			// When both an image and text are set, the image wins here and in Draw.
			if (this.image != null)
			{
				measured = new Size(iconSize, iconSize);
				measured.Width += imageButtonPadding * 2;
			}
			else
			{
				measured = IndependentText.MeasureText(this.Text, this.Font, new SizeF(float.MaxValue, float.MaxValue));
				measured.Width += textButtonPadding * 2;
			}

			// Only the width is raised to the hit-test size; the height remains the icon or text
			// height.
			measured.Width = Math.Max(measured.Width, ScaledRendering.HitTestSize);

			// The result is cached so toolbar layout can read MeasuredSize without measuring
			// again.
			this.measuredSize = measured;
			return measured;
		}

		#region Class data and properties

		/// <summary>Gets the default size for icons within buttons.</summary>
		public static int IconSize
		{
			get { return iconSize; }
		}

		private Size measuredSize;

		/// <summary>Gets the last-measured size for this button.</summary>
		public Size MeasuredSize
		{
			get { return this.measuredSize; }
		}

		private bool overflowed;

		/// <summary>Gets whether the button is currently overflowed, i.e. whether it should be drawn in its overflowed
		/// position or on the toolbar.</summary>
		internal bool Overflowed
		{
			get { return this.overflowed; }
		}

		private int importance = 10;

		/// <summary>Gets or sets the toolbar button importance, which determines whether this button can be immediately
		/// displayed on the toolbar or is subject to being overflowed onto the transient overflow panel.</summary>
		public int Importance
		{
			get { return this.importance; }
			set
			{
				// Changing the importance neither invalidates nor relayouts the button.
				if (value != this.importance)
				{
					this.importance = value;
				}
			}
		}

		private Font font;

		/// <summary>Gets or sets the font to use for drawing text in the control.</summary>
		public Font Font
		{
			get
			{
				if (this.font != null)
					return this.font;
				// The default font is created once on first use and shared by every button that
				// has no font of its own.
				if (defaultFont == null)
					defaultFont = FontSizing.CreateReadingFont(SdFontSize.Medium);

				return defaultFont;
			}
			set { this.font = value; }
		}

		private Bitmap image;

		/// <summary>Gets or sets the image to display on this button.</summary>
		public Bitmap Image
		{
			get { return this.image; }
			set { this.image = value; }
		}

		private ToolBarButtonAlignment alignment;

		/// <summary>Gets or sets a hint for the alignment of the button on the toolbar.</summary>
		public ToolBarButtonAlignment Alignment
		{
			get { return this.alignment; }
			set { this.alignment = value; }
		}

		private string text = string.Empty;

		/// <summary>Gets or sets the text to display in the control.</summary>
		public string Text
		{
			get { return this.text; }
			set
			{
				// Only a changed text triggers a redraw and relayout. Setting Image, ForeColor or
				// Font does not.
				if (value != this.text)
				{
					this.text = value;
					Invalidate();
					RequestLayout();
				}
			}
		}

		private Color foreColor = ColorUtility.White;

		/// <summary>Gets or sets the color of text that is drawn in this button.</summary>
		public Color ForeColor
		{
			get { return this.foreColor; }
			set { this.foreColor = value; }
		}

		private bool isChecked;

		/// <summary>Gets or sets whether this button shows as toggled on.</summary>
		public bool Checked
		{
			get { return this.isChecked; }
			set
			{
				if (value != this.isChecked)
				{
					this.isChecked = value;
					Invalidate();
				}
			}
		}

		private Color backColor = Color.Empty;

		/// <summary>Gets or sets the color of the background of this button.</summary>
		public Color BackColor
		{
			get { return this.backColor; }
			set
			{
				if (value != this.backColor)
				{
					this.backColor = value;
					Invalidate();
				}
			}
		}

		#endregion

		private static Font defaultFont;

		private static int textButtonPadding;

		private static int imageButtonPadding;

		private static int iconSize;

		/// <summary>
		/// Runs once per process, so the phone/tablet sizes are fixed at first use of the class.
		/// </summary>
		static ToolBarButton()
		{
			textButtonPadding = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 0.7f : 1.2f);
			imageButtonPadding = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 1.2f : 2);
			iconSize = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 3.5f : 4f);
		}
	}
}
