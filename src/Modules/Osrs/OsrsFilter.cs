/*
 * A three-valued mode, All, NotLeave or OnlyLeave, carrying no logic itself.
 */
namespace OldSchoolRain.Modules.Osrs
{
    public enum OsrsFilter
    {
        All,
        NotLeave,
        OnlyLeave
    }
}
