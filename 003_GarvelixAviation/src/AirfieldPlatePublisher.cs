namespace Garvelix.Aviation
{
    /// <summary>
    /// A publisher of airfield plates, listed once in the plate index and referred to by ID.
    /// </summary>
    public class AirfieldPlatePublisher
    {
        private int id;
        private string name;

        public AirfieldPlatePublisher(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int ID { get { return id; } }
        public string Name { get { return name; } }
    }
}
