/// <summary>
/// Common
/// Rare
/// Epic
/// Legendary
/// Mystic
/// </summary>
public enum Rarity
{
    /// <summary>
    /// Declared lowest to highest; numeric order follows, Common being 0.
    /// </summary>
    Common,
    Rare,
    Epic,
    Legendary,
    Mystic,
}
