/// <summary>
/// New Itemkind: 
/// Brust,
/// Hose,
/// Schuhe,
/// Spezial
/// </summary>

public enum ItemKind
{
    /// <summary>
    /// Values are implicit from 0, so reordering or inserting members changes stored numbers.
    /// </summary>
    Material,
    Helm,
    Brust,         
    Hose,
    Schuhe,
    Spezial,
    Waffe,           
}
