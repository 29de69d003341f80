/// <summary>
/// The abilities AbilityManager builds. The integer value is what the animator's "Ability Type"
/// parameter is set to.
/// </summary>
public enum AbilityType
{
    Invisibility,
    ChakramChain,
    ArrowRain,
}
