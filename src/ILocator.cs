/// <summary>
/// Exposes a settable MapIcon prefab and a settable MapIcon instance, both of type MapIcon.
/// </summary>
public interface ILocator
{
    MapIcon MapIconPrefab { set; get; }
    MapIcon MapIcon { set; get; }
}
