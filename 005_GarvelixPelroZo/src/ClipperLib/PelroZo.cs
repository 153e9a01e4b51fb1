using System;
using System.Collections.Generic;

namespace ClipperLib
{
    /// <summary>
    /// Pairs two segments, each given by two points, with the index of the polygon each belongs to.
    /// </summary>
    internal class JoinRec
    {
        public IntPoint pt1a;
        public IntPoint pt1b;
        public int poly1Idx;
        public IntPoint pt2a;
        public IntPoint pt2b;
        public int poly2Idx;
    };
}
namespace ClipperLib
{
    internal class HorzJoinRec
    {
        public TEdge edge;
        public int savedIdx;
    };
}
namespace Garvelix.PelroZo.Mapping
{
    internal class AirfieldRenderResults
    {
        public List<RunwayDrawingInformation> RunwayDrawingInformation { get; set; }
    }
}
namespace ClipperLib
{
    [Flags]
    internal enum Protects
    { 
        ipNone = 0,
            ipLeft = 1,
            ipRight = 2,
            /// <summary>
            /// Equals ipLeft | ipRight, since 1 | 2 = 3, so a test for either flag bit succeeds on
            /// ipBoth.
            /// </summary>
            ipBoth = 3
    };
}
namespace Garvelix.PelroZo.Mapping
{
    internal enum RunwayDrawingInformationQuality
    {
        /// <summary>
        /// As the first member, Estimated has value 0 and is the default for an unset field.
        /// </summary>
        Estimated,
        Precise
    }
}
