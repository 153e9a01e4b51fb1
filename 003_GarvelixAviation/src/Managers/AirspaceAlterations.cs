/*
 * Carries the NOTAMs and AUP changes found for one airspace. As AirspaceAlterationsManager builds
 * it, both lists are copies that the caller may filter or reorder.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers;

public class AirspaceAlterations
{
    public List<Notam> Notams;
    public List<AupAirspaceChange> AupChanges;

    public AirspaceAlterations(List<Notam> notams, List<AupAirspaceChange> aupChanges)
    {
        Notams = notams;
        AupChanges = aupChanges;
    }
}
