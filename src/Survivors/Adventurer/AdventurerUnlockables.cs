/*
 * A static class exposing one shared UnlockableDef field; it assigns nothing itself.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer
{
    public static class AdventurerUnlockables
    {
        public static UnlockableDef characterUnlockableDef;
    }
}
