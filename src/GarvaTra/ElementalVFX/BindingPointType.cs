/*
 * Enumerates attachment positions for effects; Ground is value 0 and the default.
 */
namespace GarvaTra.ElementalVFX
{

    public enum BindingPointType
    {
        Ground,
        LeftHand,
        RightHand,
        Middle,
        MiddleFront,
        Above,
    }
}
