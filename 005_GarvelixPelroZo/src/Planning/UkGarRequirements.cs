/*
 * Value type pairing two notice periods in hours with a prohibited flag; CreateProhibited leaves
 * both hours at zero.
 */
namespace Garvelix.PelroZo.Planning
{
    internal struct UkGarRequirements
    {
        public int GarHoursNotice;
        public int PoliceHoursNotice;
        public bool Prohibited;

        public static UkGarRequirements CreateProhibited()
        {
            return new UkGarRequirements() { Prohibited = true };
        }
    }
}
