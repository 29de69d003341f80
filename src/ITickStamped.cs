/// <summary>
/// Marks data that carries a tick number, stored as a long, so items can be ordered or matched by
/// tick.
/// </summary>
public interface ITickStamped
{
    long tick { get; }
}
