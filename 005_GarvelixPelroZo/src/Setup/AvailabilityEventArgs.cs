/*
 * Event data carrying an optional exception and a data-invalid flag; the parameterless constructor
 * leaves Exception null and DataInvalid false.
 */
using System;

namespace Garvelix.PelroZo.Setup
{
  class AvailabilityEventArgs : EventArgs
  {
    private Exception exception;
    private bool dataInvalid;

    public AvailabilityEventArgs(Exception exception, bool dataInvalid)
    {
      this.exception = exception;
      this.dataInvalid = dataInvalid;
    }

    public AvailabilityEventArgs()
    {
    }

    public Exception Exception
    {
      get { return exception; }
    }

    public bool DataInvalid
    {
      get { return dataInvalid; }
    }
  }
}
