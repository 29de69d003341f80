/// <summary>
/// A Tower subclass with no members of its own; it behaves exactly as Tower.
/// </summary>
public class CheifTower : Tower
{
   
}
