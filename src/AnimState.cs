/// <summary>
/// Values of a tile animator's "AnimState" integer.
/// </summary>
public enum AnimState
{
    EmptyState = 0,
    NotSelectedIdle = 1,
    Selected = 2
}
