/*
 * A single-line, word-capitalising text field bound to the selector's "Filename" property, which
 * tells the selector when the return key is pressed.
 */
using System;

using Android.Text;
using Android.Widget;

using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO
{
	class FileNameItem : TableViewBoundTextViewItem
	{
		private CloudStorageFileSelector screen;

		public FileNameItem(CloudStorageFileSelector screen) : base(42, screen, "Filename")
		{
			this.screen = screen;
			InputType |= (InputTypes.TextFlagCapWords);
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
			((TextView)Control).SetSingleLine(true);
		}

		protected override void OnReturnKeyPressed(EventArgs e)
		{
			base.OnReturnKeyPressed(e);

			// The selector is notified after the base handling of the key.
			screen.OnFileNameReturnPressed();
		}
	}
}
