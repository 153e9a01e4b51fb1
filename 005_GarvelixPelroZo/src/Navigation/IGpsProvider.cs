using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A source of positions that GpsServices opens: it raises PositionChanged with each fix,
    /// is ticked once a second to notice a stale feed, hands on any other data it holds (such
    /// as traffic) after each position is processed, and says why it has no position.
    /// </summary>
    interface IGpsProvider
    {
        event EventHandler<PositionChangedEventArgs> PositionChanged;

        NoLocationStatus GetNoLocationMessage(out string message, out string submessage);
        void OneSecondTimer();
        void DispatchOtherData();
        void Close();
    }
}
