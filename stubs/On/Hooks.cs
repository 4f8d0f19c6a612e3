// Stand-in for the generated method hooks (On.* events) the mod subscribes to: each event wraps the
// stand-in game's method, so a handler gets `orig` (the next handler, or the method itself) and may
// call it or not. The last handler added runs first.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using G = global::RoR2;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(G.HealthComponent self, G.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, G.HealthComponent self, G.DamageInfo damageInfo);
        static readonly List<hook_TakeDamageProcess> takeDamage = new List<hook_TakeDamageProcess>();
        public static event hook_TakeDamageProcess TakeDamageProcess { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }

        /// <summary>
        /// In this stub the handlers run only when one of these Call methods is used, and a direct
        /// call to an Impl method bypasses them. HookGen's On events instead detour the game method
        /// itself, so every call to it passes through the handlers.
        /// </summary>
        internal static void CallTakeDamageProcess(G.HealthComponent self, G.DamageInfo damageInfo)
        {
            orig_TakeDamageProcess call = (s, d) => s.TakeDamageProcessImpl(d);
            foreach (hook_TakeDamageProcess hook in takeDamage.ToArray()) { var next = call; call = (s, d) => hook(next, s, d); }
            call(self, damageInfo);
        }

        public delegate void orig_HandleDamageDealt(NetworkMessage netMsg);
        public delegate void hook_HandleDamageDealt(orig_HandleDamageDealt orig, NetworkMessage netMsg);
        static readonly List<hook_HandleDamageDealt> damageDealt = new List<hook_HandleDamageDealt>();
        public static event hook_HandleDamageDealt HandleDamageDealt { add => damageDealt.Add(value); remove => damageDealt.Remove(value); }

        internal static void CallHandleDamageDealt(NetworkMessage netMsg)
        {
            orig_HandleDamageDealt call = G.HealthComponent.HandleDamageDealtImpl;
            foreach (hook_HandleDamageDealt hook in damageDealt.ToArray()) { var next = call; call = m => hook(next, m); }
            call(netMsg);
        }
    }

    public static class DamageNumberManager
    {
        public delegate void orig_SpawnDamageNumber(G.DamageNumberManager self, float amount, Vector3 position, bool crit, G.TeamIndex teamIndex, G.DamageColorIndex damageColorIndex);
        public delegate void hook_SpawnDamageNumber(orig_SpawnDamageNumber orig, G.DamageNumberManager self, float amount, Vector3 position, bool crit, G.TeamIndex teamIndex, G.DamageColorIndex damageColorIndex);
        static readonly List<hook_SpawnDamageNumber> hooks = new List<hook_SpawnDamageNumber>();
        public static event hook_SpawnDamageNumber SpawnDamageNumber { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallSpawnDamageNumber(G.DamageNumberManager self, float amount, Vector3 position, bool crit, G.TeamIndex team, G.DamageColorIndex color)
        {
            orig_SpawnDamageNumber call = (s, a, p, c, t, d) => s.SpawnDamageNumberImpl(a, p, c, t, d);
            foreach (hook_SpawnDamageNumber hook in hooks.ToArray()) { var next = call; call = (s, a, p, c, t, d) => hook(next, s, a, p, c, t, d); }
            call(self, amount, position, crit, team, color);
        }
    }

    public static class OverlapAttack
    {
        public delegate bool orig_Fire(G.OverlapAttack self, List<G.HurtBox> hitResults);
        public delegate bool hook_Fire(orig_Fire orig, G.OverlapAttack self, List<G.HurtBox> hitResults);
        static readonly List<hook_Fire> hooks = new List<hook_Fire>();
        public static event hook_Fire Fire { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static bool CallFire(G.OverlapAttack self, List<G.HurtBox> hitResults)
        {
            orig_Fire call = (s, r) => s.FireImpl(r);
            foreach (hook_Fire hook in hooks.ToArray()) { var next = call; call = (s, r) => hook(next, s, r); }
            return call(self, hitResults);
        }
    }

    public static class BulletAttack
    {
        public delegate bool orig_DefaultHitCallbackImplementation(G.BulletAttack bulletAttack, ref G.BulletAttack.BulletHit hitInfo);
        public delegate bool hook_DefaultHitCallbackImplementation(orig_DefaultHitCallbackImplementation orig, G.BulletAttack bulletAttack, ref G.BulletAttack.BulletHit hitInfo);
        static readonly List<hook_DefaultHitCallbackImplementation> hooks = new List<hook_DefaultHitCallbackImplementation>();
        public static event hook_DefaultHitCallbackImplementation DefaultHitCallbackImplementation { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static bool CallDefaultHitCallback(G.BulletAttack bulletAttack, ref G.BulletAttack.BulletHit hitInfo)
        {
            orig_DefaultHitCallbackImplementation call = G.BulletAttack.DefaultHitCallbackImpl;
            foreach (hook_DefaultHitCallbackImplementation hook in hooks.ToArray())
            {
                var next = call;
                call = (G.BulletAttack b, ref G.BulletAttack.BulletHit h) => hook(next, b, ref h);
            }
            return call(bulletAttack, ref hitInfo);
        }
    }

    public static class Chat
    {
        public delegate void orig_AddMessage_ChatMessageBase(G.ChatMessageBase message);
        public delegate void hook_AddMessage_ChatMessageBase(orig_AddMessage_ChatMessageBase orig, G.ChatMessageBase message);
        static readonly List<hook_AddMessage_ChatMessageBase> hooks = new List<hook_AddMessage_ChatMessageBase>();
        public static event hook_AddMessage_ChatMessageBase AddMessage_ChatMessageBase { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallAddMessage(G.ChatMessageBase message)
        {
            orig_AddMessage_ChatMessageBase call = G.Chat.AddMessageImpl;
            foreach (hook_AddMessage_ChatMessageBase hook in hooks.ToArray()) { var next = call; call = m => hook(next, m); }
            call(message);
        }
    }

    public static class TeleportOutController
    {
        public delegate void orig_OnStartClient(G.TeleportOutController self);
        public delegate void hook_OnStartClient(orig_OnStartClient orig, G.TeleportOutController self);
        static readonly List<hook_OnStartClient> hooks = new List<hook_OnStartClient>();
        public static event hook_OnStartClient OnStartClient { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallOnStartClient(G.TeleportOutController self)
        {
            orig_OnStartClient call = s => s.OnStartClientImpl();
            foreach (hook_OnStartClient hook in hooks.ToArray()) { var next = call; call = s => hook(next, s); }
            call(self);
        }
    }
}

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(G.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, G.UI.HUD self);
        static readonly List<hook_Awake> hooks = new List<hook_Awake>();
        public static event hook_Awake Awake { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallAwake(G.UI.HUD self)
        {
            orig_Awake call = s => s.AwakeImpl();
            foreach (hook_Awake hook in hooks.ToArray()) { var next = call; call = s => hook(next, s); }
            call(self);
        }
    }

    public static class BuffIcon
    {
        public delegate void orig_UpdateIcon(G.UI.BuffIcon self);
        public delegate void hook_UpdateIcon(orig_UpdateIcon orig, G.UI.BuffIcon self);
        static readonly List<hook_UpdateIcon> hooks = new List<hook_UpdateIcon>();
        public static event hook_UpdateIcon UpdateIcon { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallUpdateIcon(G.UI.BuffIcon self)
        {
            orig_UpdateIcon call = s => s.UpdateIconImpl();
            foreach (hook_UpdateIcon hook in hooks.ToArray()) { var next = call; call = s => hook(next, s); }
            call(self);
        }
    }
}
