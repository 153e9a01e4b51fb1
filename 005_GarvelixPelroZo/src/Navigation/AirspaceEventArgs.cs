using System;
using System.Collections.Generic;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The airspace the aircraft has just entered or left.
    /// </summary>
    class AirspaceEventArgs : EventArgs
    {
        public AirspaceEventArgs(IList<AirspaceEntity> airspace)
        {
            Airspace = airspace;
        }

        public IList<AirspaceEntity> Airspace { get; private set; }
    }
}
