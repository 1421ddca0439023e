// Stand-in for the Photon Unity Networking namespace `Photon`, which the game names in a `using`
// only. A namespace exists in a referenced assembly only through a type in it, hence this empty class.
namespace Photon
{
    internal static class NamespaceMarker
    {
    }
}
