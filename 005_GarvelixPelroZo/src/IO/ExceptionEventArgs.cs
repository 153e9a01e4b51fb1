using System;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Carries the exception that ended an operation.
	/// </summary>
	internal class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
