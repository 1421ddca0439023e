/// <summary>
/// Store pack sizes; the name is part of the catalog item id.
/// </summary>
public enum StorePackSize
{
    Small = 0,
    Medium = 1,
    Big = 2
}
