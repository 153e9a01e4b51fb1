/*
 * Adds a single ShowTrackRadial switch on top of the BufferedOptions base, and the class holds no
 * other state or behaviour.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    class AdvancedToolsOptions : BufferedOptions
    {
        public AdvancedToolsOptions()
        {
        }

        public bool ShowTrackRadial
        {
            get;
            set;
        }
    }
}
