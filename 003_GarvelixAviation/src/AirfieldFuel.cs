/*
 * Holds one fuel type offered at an aerodrome with free-text comments on how to obtain it; both
 * values can be replaced after construction.
 */
namespace Garvelix.Aviation
{
    public class AirfieldFuel
    {
        private FuelType type;
        private string comments;

        public AirfieldFuel(FuelType type, string comments)
        {
            this.type = type;
            this.comments = comments;
        }

        public FuelType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }
    }
}
