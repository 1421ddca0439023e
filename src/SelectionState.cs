/// <summary>
/// State of the tile selection; the empty selection has three names that are one value.
/// </summary>
public enum SelectionState
{
    NoSelection = 0,
    ZeroSelection = 0,
    Default = 0,
    ValidSelection = 1,
    InvalidSelection = 2
}
