using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Base of the WinForms panels that lay themselves out to the display's scale (each sets
	/// AutoScaleMode.Dpi from 96 dpi). Its OnLoad runs when the control loads, for subclasses to
	/// lay out their content; Title is the text a host shows in its title bar, and TitleBarBorder tells a host whether to draw a border under its title
	/// bar.
	/// </summary>
	internal class ScaledUIControl : UserControl
	{
		public ScaledUIControl()
		{
			Load += delegate (object sender, EventArgs e) { OnLoad(e); };
		}

		protected internal new virtual void OnLoad(EventArgs e)
		{
		}

		/// <summary>
		/// The title a host shows in its title bar; it is the control's Text.
		/// </summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		protected internal virtual bool TitleBarBorder
		{
			get { return true; }
		}

		/// <summary>
		/// The buttons a host shows with the control, as a dialog's buttons.
		/// </summary>
		public List<SkdButtonBase> Buttons { get; } = new List<SkdButtonBase>();

		/// <summary>
		/// How a host showing the control as a dialog closes it.
		/// </summary>
		public DialogResult DialogResult { get; set; }
	}
}
