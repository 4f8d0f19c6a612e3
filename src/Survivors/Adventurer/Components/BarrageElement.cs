/*
 * Four element kinds, Ice, Blood, Shadow and Smoke, valued zero to three.
 */
namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public enum BarrageElement
    {
        Ice,
        Blood,
        Shadow,
        Smoke
    }
}
