namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A short in-flight notice (entered airspace, a timer, a device message) that the warning
    /// service shows for a few seconds with its sound; Flash makes the view flash while it shows.
    /// </summary>
    class Alert
    {
        public Alert(string message, SkyDemonSound sound)
            : this(message, null, sound)
        {
        }

        public Alert(string message, string description, SkyDemonSound sound)
        {
            Message = message;
            Description = description;
            Sound = sound;
        }

        public string Message { get; private set; }
        public string Description { get; private set; }
        public SkyDemonSound Sound { get; private set; }
        public bool Flash { get; set; }
    }
}
