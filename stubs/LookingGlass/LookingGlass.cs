// Stand-in for the LookingGlass mod: a plug-in with its guid and nothing else, for only its guid
// matters to the Adventurer (it builds the buff tooltips itself when the mod is absent).
using BepInEx;

namespace LookingGlass
{
    [BepInPlugin("droppod.lookingglass", "LookingGlass", "1.0.0")]
    public class LookingGlassPlugin : BaseUnityPlugin { }
}
