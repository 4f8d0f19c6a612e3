// Stand-in for Rewired, the game's input library: only the player type that the game's
// input checks hand out.
namespace Rewired
{
    public class Player { }
}
