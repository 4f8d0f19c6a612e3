/*
 * Three combat styles, Melee, Ranged and Magic, holding no logic.
 */
namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public enum CombatStyle
    {
        Melee,
        Ranged,
        Magic
    }
}
