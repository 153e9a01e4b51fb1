/*
 * Declares the map orientation modes and whether a projected trajectory runs a distance ahead or a
 * time ahead.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    public enum MapFollowMode
    {
        FollowNorthUp = 0x00,
        FollowHeadingUp = 0x01,
        FollowCourseUp = 0x02,
    }

    public enum TrajectoryDisplayType
    {
        None = 0,
        DistanceAhead = 1,
        TimeAhead = 2
    }
}
