/*
 * Carries the result of a plate download: either a temporary file path or an exception, depending
 * on which constructor was used.
 */
#region Using Directives

using System;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	internal class PlateDownloadedEventArgs : EventArgs
	{
		public PlateDownloadedEventArgs(string tempFile)
		{
			this.tempFile = tempFile;
		}
		
		public PlateDownloadedEventArgs(Exception exception)
		{
			this.exception = exception;
		}
		
		public string TempFile
		{get{return tempFile;}}

        public Exception Exception
        { get { return exception; } }

        private string tempFile;
        private Exception exception;
    }
}
