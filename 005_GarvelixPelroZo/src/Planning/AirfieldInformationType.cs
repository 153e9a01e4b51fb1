/*
 * Defines which kind of airfield information the admin panel shows: administrative details or
 * approach details.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
    enum AirfieldInformationType
    { 
        Admin,
        Approach
    }
}
