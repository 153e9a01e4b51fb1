using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Marker attribute for options or option classes that stay on the local device. It carries no
    /// data, so only its presence is checked.
    /// </summary>
    public class NoCloudAttribute : Attribute
    {
        public NoCloudAttribute()
        {
        }
    }
}
