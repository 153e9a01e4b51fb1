/*
 * Two-valued enum that tells a left-hand circuit from a right-hand one.
 */
namespace Garvelix.PelroZo.Navigation
{
    internal enum CircuitDirection
    {
        LeftHand,
        RightHand
    }
}
