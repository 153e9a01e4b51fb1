using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Carries a plate that an update replaced and the plate that replaced it.
    /// </summary>
    public class AirfieldPlateReplacementEventArgs : EventArgs
    {
        private AirfieldPlate oldPlate;
        private AirfieldPlate newPlate;

        public AirfieldPlateReplacementEventArgs(AirfieldPlate oldPlate, AirfieldPlate newPlate)
        {
            this.oldPlate = oldPlate;
            this.newPlate = newPlate;
        }

        public AirfieldPlate OldPlate { get { return oldPlate; } }
        public AirfieldPlate NewPlate { get { return newPlate; } }
    }
}
