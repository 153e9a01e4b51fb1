using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Marker attribute for an option property that is neither saved nor loaded with the options.
    /// It carries no data, so only its presence is checked.
    /// </summary>
    public class DoNotSerializeAttribute : Attribute
    {
        public DoNotSerializeAttribute()
        {
        }
    }
}
