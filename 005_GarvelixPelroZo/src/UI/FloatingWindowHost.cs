using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A window host that keeps its client area at the size its hosted view asks for, for the
	/// way it was shown. The hosted view calls NotifyChildDesiredSizeChanged when that size
	/// changes, for example once a web page has been measured.
	/// </summary>
	internal class FloatingWindowHost : Primitives.WindowHost
	{
		private WindowShowMethod showMethod;

		internal FloatingWindowHost(Control hostedControl, Control launchControl, WindowShowMethod showMethod)
			: base(hostedControl, launchControl)
		{
			this.showMethod = showMethod;
			NotifyChildDesiredSizeChanged();
		}

		/// <summary>
		/// An empty desired size leaves the window as it is.
		/// </summary>
		internal void NotifyChildDesiredSizeChanged()
		{
			var desiredSize = HostedControl as IDesiredPCWindowSize;
			if (desiredSize == null)
				return;
			Size size = desiredSize.GetDesiredFloatingSize(showMethod);
			if (!size.IsEmpty)
				ClientSize = size;
		}
	}
}
