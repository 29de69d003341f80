/*
 * Enumerations for throwing grips and movement; None and NoMovement are the defaults.
 */
namespace GalriDex
{
    public enum ThrowingHandGrip { None, GripObjectL, GripObjectR, GripObjectBothHands, GripBallL, GripBallR, GripBallBothHands };
    public enum ThrowingMovement { NoMovement, Walk, Run, StrafeL, StrafeR };
}
