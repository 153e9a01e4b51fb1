/*
 * Base class for warnings raised while flying. Subclasses supply notice text and colours and can
 * add speech and drawings; the default is no sound and no drawing. Subclasses raise WarningUpdated
 * through OnWarningUpdated when their state changes.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
	/// Represent a FlyingState.Warning condition.
	/// </summary>
	abstract class FlyingWarning
	{
		#region Methods

        public event EventHandler WarningUpdated;

        protected FlyingWarning()
        { 

        }

        protected virtual void OnWarningUpdated(EventArgs e)
        {
            // The event is raised only when at least one handler is attached.
            if (WarningUpdated != null)
            {
                WarningUpdated(this, e);
            }
        }

		public virtual SpeechItem ProduceSound(NavigationData navigationData)
		{
			// Null means this warning has nothing to announce.
			return null;
		}

		public virtual void DrawOnMap(DrawingContext context, PortableProjection projection, FontCache mapFonts, bool printing)
		{
			return;
		}

		public virtual void DrawOnVirtualRadar(DrawingContext context, VirtualRadarBase virtualRadar)
		{
			return;
		}

		public abstract void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out string headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation);
		#endregion
	}
}
