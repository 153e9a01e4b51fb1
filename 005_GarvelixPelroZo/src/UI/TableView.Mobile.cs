using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using System;
using System.Drawing;
using Color = System.Drawing.Color;
using Bitmap = System.Drawing.Bitmap;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	///<summary>Represents a button in a TableView.</summary>
	/// MOBILE ONLY!
	internal class TableViewButton
	{
		public event EventHandler Clicked;
		private string text;
		private Bitmap image;

		private bool enabled = true;
		private Color color = ColorUtility.White;
		private ToolBarButtonAlignment alignment;

		private ToolBarButton toolbarButton;

		///<summary>Constructor.</summary>
		public TableViewButton(string text, EventHandler clicked)
		{
			this.text = text;
			Clicked = clicked;
		}

		///<summary>Constructor.</summary>
		public TableViewButton(Bitmap image, EventHandler clicked)
		{
			this.image = image;
			Clicked = clicked;
		}

		///<summary>Can create and return an appropriate ToolBarButton for this Table Button.</summary>
		public ToolBarButton GetToolBarButton(Context context)
		{
			if (toolbarButton == null)
			{
				// Text wins when both exist: the button is made with text and gets the image as
				// well.
				if (Text != null)
				{
					toolbarButton = new ToolBarButton(Text, OnToolBarButtonClicked);
					toolbarButton.Image = Image;
				}
				else
					toolbarButton = new ToolBarButton(Image, OnToolBarButtonClicked);

				toolbarButton.ForeColor = Color;
				toolbarButton.Enabled = Enabled;
				toolbarButton.Alignment = Alignment;
			}

			return toolbarButton;
		}

		/// <summary>
		/// The event is raised with this object as sender, not with the toolbar button.
		/// </summary>
		private void OnToolBarButtonClicked(object sender, EventArgs e)
		{
			if (Clicked != null)
				Clicked(this, e);
		}


		///<summary>Gets/sets the color of the button</summary>
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				if (value != color)
				{
					color = value;
					if (toolbarButton != null)
						toolbarButton.ForeColor = value;
				}
			}
		}

		///<summary>Gets the image of the button</summary>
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
					if (toolbarButton != null)
						toolbarButton.Image = value;
				}
			}
		}

		///<summary>Gets the text of the button</summary>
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
					if (toolbarButton != null)
						toolbarButton.Text = value;
				}
			}
		}

		///<summary>Gets/sets whether the button is clickable or not</summary>
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (value != enabled)
				{
					enabled = value;
					if (toolbarButton != null)
						toolbarButton.Enabled = value;
				}
			}
		}

		///<summary>Gets/sets the position on the TableView the button is anchored to (left or right)</summary>
		public ToolBarButtonAlignment Alignment
		{
			get { return alignment; }
			set
			{
				if (value != alignment)
				{
					alignment = value;

					if (toolbarButton != null)
						toolbarButton.Alignment = value;
				}
			}
		}
	}

}
