// Part of the stand-in for the Android platform (Mono.Android): the print service. This host has no
// print service, so a print request opens nothing and prints nothing.
namespace Android.Print
{
	public sealed class PrintManager : Java.Lang.Object
	{
		internal PrintManager()
		{
		}

		/// <summary>Always null: no print job is made.</summary>
		public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
		{
			return null;
		}
	}

	public sealed class PrintJob : Java.Lang.Object
	{
		PrintJob()
		{
		}
	}

	/// <summary>The content handed to a print job (a WebView's page, for the app).</summary>
	public class PrintDocumentAdapter : Java.Lang.Object
	{
	}

	public sealed class PrintAttributes : Java.Lang.Object
	{
		PrintAttributes()
		{
		}

		public sealed class Builder : Java.Lang.Object
		{
			public PrintAttributes Build()
			{
				return new PrintAttributes();
			}
		}
	}
}
