/*
 * Enumerations naming archer animations, bow actions, bow enter and exit conditions, and sheathing
 * direction.
 */
namespace GalriDex
{
    /// <summary>
    /// Nothing is value 0, so a default ArcherAnimation selects no animation.
    /// </summary>
    public enum ArcherAnimation { Nothing, Idles, Shoot, ShootUp, ShootDown, ShootFast, ShootRunning, ShootMovingBackwards, StrafeShooting_L, StrafeShooting_R, SetTrap, ThrowTrap, Damage, Death, Unsheathe }
    public enum BowActions { Pull, Release, Cancel };
    public enum BowConditions { OnEnter, OnExit };

    public enum UnsheatheAction { Unsheathe, Sheathe }
}
