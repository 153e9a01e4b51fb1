// A plain stand-in for Avidyne's own library for its IFD navigators (the connection that uploads data sets such
// as routes, and the GPS state codes of the unit's data packets), which can't be had here: no IFD is ever
// attached, so opening a connection fails with a message the program shows to the user. The library's types
// are in the global namespace, where the program reaches them without a using line. The numeric values of
// GpsState are the vendor's and are not known here: these are placeholders, so packets from a real unit are
// not decoded by them correctly.
using System;
using System.IO;
using System.Net;

public enum AvidyneConnectionStatus
{
	Disconnected,
	Connected
}

public enum Dataset
{
	eRouteDataset
}

public enum ResponseKind
{
	eDone
}

public enum GpsState
{
	eNav,
	eNavFde,
	eNavSbas
}

public class UploadFileJob
{
	public UploadFileJob(Dataset dataset, Stream data)
	{
	}

	public event EventHandler<UploadFileJobEventArgs> Finished;
}

public class UploadFileJobEventArgs : EventArgs
{
	public ResponseKind ResponseKind { get; }
}

public class AvidyneConnection
{
	public AvidyneConnection(IPAddress address)
	{
	}

	public event EventHandler ConnectionStatusChanged;

	public AvidyneConnectionStatus ConnectionStatus
	{
		get { return AvidyneConnectionStatus.Disconnected; }
	}

	public void Open()
	{
		throw new InvalidOperationException("No Avidyne IFD is attached.");
	}

	public void StartJob(UploadFileJob job)
	{
		throw new InvalidOperationException("No Avidyne IFD is attached.");
	}

	public void Close()
	{
	}
}
