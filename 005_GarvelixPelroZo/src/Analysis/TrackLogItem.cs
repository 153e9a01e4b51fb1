/*
 * Shows a saved track log as a table row, with the trimmed filename as text and the formatted date
 * as detail, and keeps the full path in Path.
 */
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.UI;
using System;

namespace Garvelix.PelroZo.Analysis
{
	internal class TrackLogItem : TableViewDetailItem
	{
		string path;

		public TrackLogItem (string path, DateTime date)
			: base (string.Empty, string.Empty)
		{
			this.path = path;
			// The base constructor receives empty strings, so the row's text and detail are only
			// set here.
			Text = SavedFlightLog.TrimFilename (path);
			Detail = TrackLogHtmlOutput.FormatDateTime (date);
		}

		public string Path { get { return this.path; } }
	}
}
