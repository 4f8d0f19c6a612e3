// Stand-in for the game's utility library (HG) and its networking namespace: the mod names them in
// using directives and calls nothing in them, so each holds one empty type for the namespace to exist.
namespace HG
{
    public static class ArrayUtils { }
}

namespace RoR2.Networking
{
    public static class NetworkManagerSystem { }
}
