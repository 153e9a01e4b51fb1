/*
 * Lists four relative directions as values: ahead, left, right and behind.
 */
namespace Garvelix.Mapping
{
    public enum DirectionCategory
    {
        Ahead,

        Left,

        Right,

        Behind,
    }
}
