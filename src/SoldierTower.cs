/// <summary>
/// A Tower subclass with no members of its own, so it behaves as Tower.
/// </summary>
public class SoldierTower : Tower
{
  
}
