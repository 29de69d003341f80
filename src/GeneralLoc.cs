/// <summary>
/// Location icon variant that adds nothing to LocationIcon's behavior or fields.
/// </summary>
public class GeneralLoc : LocationIcon
{
}
