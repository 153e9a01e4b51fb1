using System.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Lets a screen decide which element receives each touch gesture.
    /// </summary>
    internal interface ITouchManagerHost
    {
        // Determines which recipient a touch gesture should be sent to
        ITouchRecipient DetermineGestureRecipient(MapGestureType gestureType, PointF location, object data);
    }
}
