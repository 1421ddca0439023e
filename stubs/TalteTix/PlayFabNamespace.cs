// Stand-in for the TalteTix PlayFab helpers (TalteTix.PlayFab): the game only names the namespace in a
// `using` (DataManager.cs) and uses none of its members, so it holds nothing public. A namespace of a
// referenced library exists only through a type in it, hence this one internal marker.
namespace TalteTix.PlayFab
{
    internal static class NamespaceMarker
    {
    }
}
