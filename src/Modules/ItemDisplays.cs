namespace OldSchoolRain.Modules
{
    // Shared item display data for the rule builders, held only while a rule set is built. The
    // Adventurer's rules come from the Commando's rule set, read by AdventurerItemDisplays itself,
    // so there is nothing to load here.
    internal static class ItemDisplays
    {
        public static void LazyInit() { }

        public static void DisposeWhenDone() { }
    }
}
