/*
 * Replaces the game's floating damage number with pixel-art hitsplat boxes for hits where an
 * Adventurer is the attacker or the victim, and separately plays a hurt sound for the local
 * Adventurer. While a damage message is being handled, the first game number is held in static
 * pending fields. The client damage notification then either turns the hit into a Splat in a
 * shared static list and clears the pending flag, which drops the number, or leaves it to be
 * spawned when handling ends. A component added to each HUD lays out the live splats before each
 * UI camera culls, reusing pooled views and rebuilding their images only when the splat or pixel
 * size changes. Nothing happens until Hook has been called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using OldSchoolRain.Modules.Osrs;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Numero de dano como splat do OSRS: uma caixa em escala inteira com um digito
    // bitmap por caractere. So para hits em que o Adventurer ataca ou apanha; nesses casos
    // o numero de dano do jogo nao aparece.
    public class AdventurerHitsplats : MonoBehaviour
    {
        /// <summary>
        /// K and M are the only non-digit characters Text can produce; each advance is the
        /// horizontal step in grid pixels taken after drawing that glyph.
        /// </summary>
        const string letterKSprite = "hitsplat_letter_k";
        const string letterMSprite = "hitsplat_letter_m";
        const int letterKAdvance = 6;
        const int letterMAdvance = 8;
        /// <summary>
        /// Build indexes this array by (int)Kind, so its nine entries must stay in the same order
        /// as the Kind enum.
        /// </summary>
        static readonly string[] kindSprites =
        {
            "hitsplat_damage_me", "hitsplat_damage_other", "hitsplat_block_me", "hitsplat_block_other",
            "hitsplat_max_hit", "hitsplat_poison", "hitsplat_burn", "hitsplat_bleed", "hitsplat_venom"
        };
        /// <summary>
        /// Indexed by c - '0', so entry n is the sprite for digit n.
        /// </summary>
        static readonly string[] digitSprites =
        {
            "hitsplat_digit_0", "hitsplat_digit_1", "hitsplat_digit_2", "hitsplat_digit_3", "hitsplat_digit_4",
            "hitsplat_digit_5", "hitsplat_digit_6", "hitsplat_digit_7", "hitsplat_digit_8", "hitsplat_digit_9"
        };
        /// <summary>
        /// Per-digit advance in grid pixels, indexed like digitSprites; for example "10" is 4 + 7 =
        /// 11 grid pixels wide.
        /// </summary>
        static readonly int[] digitAdvance = { 7, 4, 7, 6, 5, 6, 7, 6, 7, 7 };
        /// <summary>
        /// Pixels divides sprite sizes by this, so a sprite 64 pixels wide counts as 16 grid
        /// pixels.
        /// </summary>
        const float spriteUpscale = 4f; // razao entre pixel do sprite e pixel da grade
        const int glyphTop = 8;         // borda de cima da caixa ate os caracteres, px da grade
        const int glyphLeft = 1;        // deslocamento de cada caractere para a direita, px da grade
        /// <summary>
        /// Grid pixels of the box width kept free of text; a wider text triggers the second
        /// background copy in Build.
        /// </summary>
        const int textMargin = 2;
        /// <summary>
        /// Lifetime in seconds; Prune drops any splat this old or older.
        /// </summary>
        const float duration = 1f;
        /// <summary>
        /// Scale is the screen height divided by this, rounded, with a minimum of 1: 1080 rows give
        /// 2, 720 rows give 1.
        /// </summary>
        const float pixelsPerScale = 540f; // a cada 540 linhas de tela o splat sobe uma escala
        // No maximo 4 splats por alvo de uma vez; quem exige mais toma o slot do mais antigo.
        const int maxSlots = 4;

        /// <summary>
        /// Set by the first LogOnce call, so later exceptions in hooks and layout are not logged.
        /// </summary>
        static bool errorLogged;
        /// <summary>
        /// True only while the hooked HandleDamageDealt is running; SpawnDamageNumber defers a
        /// number only in that window.
        /// </summary>
        static bool insideDamageDealt;
        /// <summary>
        /// Set when a game number is being held; the fields below hold the original delegate and
        /// every argument needed to replay it.
        /// </summary>
        static bool pending;
        static On.RoR2.DamageNumberManager.orig_SpawnDamageNumber pendingOrig;
        static DamageNumberManager pendingSelf;
        static float pendingAmount;
        static Vector3 pendingPosition;
        static bool pendingCrit;
        static TeamIndex pendingTeam;
        static DamageColorIndex pendingColor;

        /// <summary>
        /// -1 means not yet checked, 0 means a sprite was missing and 1 means all were found; the
        /// check runs once and is then cached.
        /// </summary>
        static int ready = -1;
        // Slots: centro, em cima, esquerda, direita (em pixels da grade).
        static readonly Vector2Int[] slotOffsets = { new Vector2Int(0, 0), new Vector2Int(0, 20), new Vector2Int(-15, 10), new Vector2Int(15, 10) };

        /// <summary>
        /// Static and shared by every HUD component, so every HUD draws the same splats.
        /// </summary>
        static readonly List<Splat> splats = new List<Splat>();
        /// <summary>
        /// Stores whatever OsrsSprites.Load returns, including a failed result, so each name is
        /// loaded once.
        /// </summary>
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// A splat added with no victim keeps slot 0, the centre; body is null when the victim has
        /// no CharacterBody, and the point then stays fixed.
        /// </summary>
        class Splat
        {
            public GameObject victim; public CharacterBody body;
            public Vector3 point; public int slot; public Kind kind; public string text;
            public float start;
        }

        enum Kind { DamageMe, DamageOther, BlockMe, BlockOther, MaxHit, Poison, Burn, Bleed, Venom }

        /// <summary>
        /// Pooled UI for one visible splat; shown and shownUnit record what was last built, so
        /// Layout only rebuilds when either changes.
        /// </summary>
        class View
        {
            public RectTransform root;
            public Image background, backgroundCopy;
            public Splat shown;
            public float shownUnit;
            public readonly List<Image> glyphs = new List<Image>();
        }

        readonly List<View> views = new List<View>();
        HUD hud;
        RectTransform container;

        /// <summary>
        /// Both the config switch and a full sprite set are required; when false the game's own
        /// numbers are left alone.
        /// </summary>
        public static bool Enabled
        {
            get { return AdventurerConfig.Hitsplats && Ready; }
        }

        static bool Ready
        {
            get
            {
                if (ready < 0)
                {
                    // Sprite converts to bool through the UnityEngine.Object operator, so a null
                    // or missing sprite makes ok false.
                    bool ok = SpriteOf(letterKSprite) && SpriteOf(letterMSprite);
                    foreach (string name in kindSprites) ok &= SpriteOf(name);
                    foreach (string name in digitSprites) ok &= SpriteOf(name);
                    ready = ok ? 1 : 0;
                    if (!ok) Log.Warning("hitsplats: sprites faltando em OsrsData/sprites, numeros de dano do jogo");
                }
                return ready == 1;
            }
        }

        static Sprite SpriteOf(string name)
        {
            if (!sprites.TryGetValue(name, out Sprite sprite)) sprites[name] = sprite = OsrsSprites.Load(name);
            return sprite;
        }

        /// <summary>
        /// Call once; every other entry point depends on these hooks and on the HUD component added
        /// in HUD_Awake.
        /// </summary>
        public static void Hook()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;
            On.RoR2.HealthComponent.HandleDamageDealt += HealthComponent_HandleDamageDealt;
            On.RoR2.DamageNumberManager.SpawnDamageNumber += DamageNumberManager_SpawnDamageNumber;
            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
        }

        /// <summary>
        /// The original Awake runs first so the HUD is set up before the component is added, and a
        /// failure to add it is only logged.
        /// </summary>
        static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
        {
            orig(self);
            try { self.gameObject.AddComponent<AdventurerHitsplats>(); }
            catch (Exception e) { Log.Error("hitsplats: " + e); }
        }

        // O numero de dano do jogo fica retido enquanto a mensagem de dano e tratada; se o hit
        // virar splat, ele e descartado, senao e mostrado no fim.
        static void HealthComponent_HandleDamageDealt(On.RoR2.HealthComponent.orig_HandleDamageDealt orig, NetworkMessage netMsg)
        {
            // Reset here so a pending flag left from an earlier message cannot carry over.
            insideDamageDealt = true;
            pending = false;
            try { orig(netMsg); }
            finally
            {
                insideDamageDealt = false;
                // Still pending means no Adventurer splat claimed this hit, so the held game
                // number is spawned with its original arguments.
                if (pending)
                {
                    pending = false;
                    try { pendingOrig(pendingSelf, pendingAmount, pendingPosition, pendingCrit, pendingTeam, pendingColor); }
                    catch (Exception e) { LogOnce(e); }
                }
                // Cleared whether or not the number was replayed, so the delegate and manager are
                // not held past this message.
                pendingOrig = null;
                pendingSelf = null;
            }
        }

        static void DamageNumberManager_SpawnDamageNumber(On.RoR2.DamageNumberManager.orig_SpawnDamageNumber orig, DamageNumberManager self,
            float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex damageColorIndex)
        {
            // Only the first number inside a message is held; any later one in the same message
            // passes straight through.
            if (insideDamageDealt && !pending && Enabled)
            {
                pending = true;
                pendingOrig = orig; pendingSelf = self;
                pendingAmount = amount; pendingPosition = position; pendingCrit = crit;
                pendingTeam = teamIndex; pendingColor = damageColorIndex;
                return;
            }
            orig(self, amount, position, crit, teamIndex, damageColorIndex);
        }

        /// <summary>
        /// Acts only while a number is held, so it relies on the notification arriving during the
        /// hooked message handling.
        /// </summary>
        static void OnClientDamageNotified(DamageDealtMessage msg)
        {
            if (!pending || msg == null) return;
            try
            {
                if (!HasAdventurer(msg.attacker) && !HasAdventurer(msg.victim)) return;
                long value = Value(msg.damage);
                bool local = IsLocalBody(msg.attacker) || IsLocalBody(msg.victim);
                Kind kind;
                // A value of 0 is a block, and it counts as "me" when a local body is the attacker
                // or the victim.
                if (value <= 0) kind = local ? Kind.BlockMe : Kind.BlockOther;
                else if (!DotKind(msg, out kind)) kind = msg.crit && IsLocalBody(msg.attacker) ? Kind.MaxHit : (local ? Kind.DamageMe : Kind.DamageOther);
                CharacterBody body = msg.victim ? msg.victim.GetComponent<CharacterBody>() : null;
                // The splat follows the victim's body centre when there is a body, and otherwise
                // uses the message position.
                Add(msg.victim, body, body ? body.corePosition : msg.position, kind, value);
                // Clearing pending drops the held game number, because the splat replaces it.
                pending = false;
            }
            catch (Exception e) { LogOnce(e); }
        }

        /// <summary>
        /// Returns false when hitsplats are off so the caller can fall back; the splat has no
        /// victim, so it sits in the centre slot at a fixed point, and it is "me" when any local
        /// user's body is on the attacker team.
        /// </summary>
        public static bool AddFixed(float damage, Vector3 point, TeamIndex attackerTeam)
        {
            if (!Enabled) return false;
            long value = Value(damage);
            bool local = false;
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
                if (user?.cachedBody && user.cachedBody.teamComponent && user.cachedBody.teamComponent.teamIndex == attackerTeam) local = true;
            Kind kind = value <= 0 ? (local ? Kind.BlockMe : Kind.BlockOther) : (local ? Kind.DamageMe : Kind.DamageOther);
            Add(null, null, point, kind, value);
            return true;
        }

        // DoT ganha a caixa do seu tipo pela cor do dano; um DoT de outra cor fica como hit comum.
        static bool DotKind(DamageDealtMessage msg, out Kind kind)
        {
            kind = Kind.DamageOther;
            if ((msg.damageType.damageType & DamageType.DoT) == 0) return false;
            switch (msg.damageColorIndex)
            {
                case DamageColorIndex.Poison: kind = AdventurerVenom.IsVenom(msg.damageType) ? Kind.Venom : Kind.Poison; return true;
                case DamageColorIndex.Burn: kind = Kind.Burn; return true;
                case DamageColorIndex.Bleed:
                case DamageColorIndex.SuperBleed: kind = Kind.Bleed; return true;
                default: return false;
            }
        }

        static long Value(float damage)
        {
            // Written as !(damage > 0) so NaN also gives 0.
            if (!(damage > 0)) return 0;
            // teto de 1e15 para nao estourar o long.
            return Math.Max(1L, (long)Math.Round(Math.Min(damage, 1e15f)));
        }

        // Inteiro ate 9999, em milhares com K ate 999999, depois em milhoes com M.
        static string Text(long value)
        {
            if (value <= 9999) return value.ToString(CultureInfo.InvariantCulture);
            if (value <= 999999) return (value / 1000).ToString(CultureInfo.InvariantCulture) + "K";
            return (value / 1000000).ToString(CultureInfo.InvariantCulture) + "M";
        }

        static bool HasAdventurer(GameObject obj)
        {
            return obj && obj.GetComponent<AdventurerStyleController>();
        }

        static bool IsLocalBody(GameObject obj)
        {
            if (!obj) return false;
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
                if (user != null && user.cachedBodyObject == obj) return true;
            return false;
        }

        /// <summary>
        /// Prune runs first so expired splats do not hold slots; slots are tracked per victim, and
        /// splats with no victim never compete for them.
        /// </summary>
        static void Add(GameObject victim, CharacterBody body, Vector3 point, Kind kind, long value)
        {
            Prune();
            Splat splat = new Splat { victim = victim, body = body, point = point, kind = kind, text = Text(value), start = Time.time };
            if (victim)
            {
                int used = 0; Splat oldest = null;
                foreach (Splat other in splats)
                {
                    // The object cast makes this a plain reference comparison instead of Unity's
                    // overloaded equality.
                    if ((object)other.victim != victim) continue;
                    used |= 1 << other.slot;
                    if (oldest == null || other.start < oldest.start) oldest = other;
                }
                int slot = -1;
                // Takes the lowest free bit: with slots 0, 1 and 3 in use the mask is 1011, so
                // slot 2 is picked.
                for (int i = 0; i < maxSlots && slot < 0; i++) if ((used & (1 << i)) == 0) slot = i;
                // All four slots are in use, so the oldest splat on this victim is removed and its
                // slot reused.
                if (slot < 0) { slot = oldest.slot; splats.Remove(oldest); }
                splat.slot = slot;
            }
            splats.Add(splat);
        }

        static void Prune()
        {
            float now = Time.time;
            // Also drops a splat whose start is later than the current time.
            splats.RemoveAll(delegate (Splat splat) { return now - splat.start >= duration || now < splat.start; });
        }

        static void LogOnce(Exception e) { if (!errorLogged) { errorLogged = true; Log.Error("hitsplats: " + e); } }

        void Awake()
        {
            hud = GetComponent<HUD>();
        }

        /// <summary>
        /// Layout runs once per UI camera per frame through this event; OnDisable unsubscribes and
        /// hides every view.
        /// </summary>
        void OnEnable()
        {
            UICamera.onUICameraPreCull += OnUICameraPreCull;
        }

        void OnDisable()
        {
            UICamera.onUICameraPreCull -= OnUICameraPreCull;
            HideFrom(0);
        }

        void OnUICameraPreCull(UICamera uiCamera)
        {
            try { Layout(uiCamera); }
            catch (Exception e) { LogOnce(e); }
        }

        void Layout(UICamera uiCamera)
        {
            // Only the camera that renders this HUD's canvas is handled, so each HUD lays out once
            // for its own camera.
            if (!hud || !hud.canvas || !uiCamera || uiCamera.camera != hud.canvas.worldCamera) return;
            Prune();
            int used = 0;
            CameraRigController rig = uiCamera.cameraRigController;
            Camera cam = rig ? rig.sceneCam : null;
            if (splats.Count > 0 && cam && EnsureContainer() && container.gameObject.activeInHierarchy)
            {
                // One grid pixel equals scale screen pixels; slot offsets are multiplied by the
                // same factor.
                int scale = Mathf.Max(1, Mathf.RoundToInt(cam.pixelHeight / pixelsPerScale));
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, Vector2.zero, uiCamera.camera, out Vector2 a)
                    || !RectTransformUtility.ScreenPointToLocalPointInRectangle(container, new Vector2(scale, 0), uiCamera.camera, out Vector2 b))
                {
                    HideFrom(0); return;
                }
                // Measures how many container units scale screen pixels cover, so Build can size
                // the art in whole screen pixels on any canvas scaling.
                float unit = Mathf.Abs(b.x - a.x);
                foreach (Splat splat in splats)
                {
                    // Splats with a body follow it as it moves, and the stored point is updated
                    // for when the body is gone.
                    if (splat.body) splat.point = splat.body.corePosition;
                    Vector3 pos = cam.WorldToScreenPoint(splat.point);
                    if (pos.z <= 0) continue; // nao desenha nada atras da camera
                    Vector2Int off = slotOffsets[splat.slot];
                    // The screen position is rounded to whole pixels so the pixel art stays on the
                    // pixel grid.
                    Vector2 screen = new Vector2(Mathf.Round(pos.x) + off.x * scale, Mathf.Round(pos.y) + off.y * scale);
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, screen, uiCamera.camera, out Vector2 local)) continue;
                    // Views are handed out in splat order, and HideFrom(used) then hides the rest
                    // of the pool.
                    View view = GetView(used++);
                    view.root.localPosition = new Vector3(local.x, local.y, 0f);
                    if (view.shown != splat || view.shownUnit != unit) Build(view, splat, unit);
                }
            }
            HideFrom(used);
        }

        /// <summary>
        /// Created lazily under the HUD's main container, stretched to fill it; it fails until that
        /// container exists.
        /// </summary>
        bool EnsureContainer()
        {
            if (container) return true;
            if (!hud.mainContainer) return false;
            GameObject go = new GameObject("OsrsHitsplats", typeof(RectTransform));
            container = (RectTransform)go.transform;
            container.SetParent(hud.mainContainer.transform, false);
            container.anchorMin = Vector2.zero; container.anchorMax = Vector2.one; container.pivot = new Vector2(0.5f, 0.5f);
            container.offsetMin = Vector2.zero; container.offsetMax = Vector2.zero;
            container.SetAsFirstSibling(); // atras dos demais elementos do HUD
            go.AddComponent<LayoutElement>().ignoreLayout = true; // fora do layout do MainContainer
            return true;
        }

        /// <summary>
        /// Grows the pool up to index and reactivates a view that an earlier frame hid.
        /// </summary>
        View GetView(int index)
        {
            while (views.Count <= index)
            {
                View view = new View();
                GameObject go = new GameObject("Hitsplat", typeof(RectTransform));
                view.root = (RectTransform)go.transform;
                view.root.SetParent(container, false);
                view.root.pivot = view.root.anchorMin = view.root.anchorMax = new Vector2(0.5f, 0.5f);
                view.root.sizeDelta = Vector2.zero;
                view.background = NewImage(view.root, "Background");
                view.backgroundCopy = NewImage(view.root, "BackgroundCopy");
                views.Add(view);
            }
            View result = views[index];
            if (!result.root.gameObject.activeSelf) result.root.gameObject.SetActive(true);
            return result;
        }

        /// <summary>
        /// The pivot is top-left while the anchor is the parent's centre, so Place positions are
        /// offsets from the splat centre with the image hanging down and to the right.
        /// </summary>
        static Image NewImage(RectTransform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0f, 1f);
            Image image = go.AddComponent<Image>();
            image.raycastTarget = false; // nao bloqueia cliques
            return image;
        }

        /// <summary>
        /// Clearing shown forces a full Build the next time the view is reused.
        /// </summary>
        void HideFrom(int index)
        {
            for (int i = index; i < views.Count; i++)
                if (views[i].root && views[i].root.gameObject.activeSelf)
                {
                    views[i].root.gameObject.SetActive(false);
                    views[i].shown = null;
                }
        }

        static void Build(View view, Splat splat, float unit)
        {
            view.shown = splat; view.shownUnit = unit;
            // Caixa e caracteres em pixels da grade, cada um valendo "unit" na UI.

            Sprite box = SpriteOf(kindSprites[(int)splat.kind]);
            int boxW = Pixels(box.rect.width), boxH = Pixels(box.rect.height);
            int textW = 0;
            foreach (char c in splat.text) textW += Advance(c);
            // For a box 20 grid pixels wide and text "1234" (4 + 7 + 6 + 5 = 22), extra is
            // ceil((22 - 18) / 2) = 2, so the two box copies sit 2 pixels left and right, making
            // the background 24 wide.
            int extra = Mathf.Max(0, Mathf.CeilToInt((textW - (boxW - textMargin)) / 2f));
            int left = -(boxW / 2), top = -(boxH / 2);
            // Texto mais largo que a caixa: uma segunda copia da caixa, deslocada, alarga o fundo.
            Place(view.background, box, left - extra, top, unit);
            view.backgroundCopy.gameObject.SetActive(extra > 0);
            if (extra > 0) Place(view.backgroundCopy, box, left + extra, top, unit);
            // The text is centred on the splat by starting half its total advance to the left.
            int x = -(textW / 2), used = 0;
            foreach (char c in splat.text)
            {
                while (view.glyphs.Count <= used) view.glyphs.Add(NewImage(view.root, "Glyph"));
                Image image = view.glyphs[used++];
                image.gameObject.SetActive(true);
                Place(image, GlyphSprite(c), x + glyphLeft, top + glyphTop, unit);
                x += Advance(c);
            }
            // Hides glyphs left over from a longer earlier text.
            for (int i = used; i < view.glyphs.Count; i++) view.glyphs[i].gameObject.SetActive(false);
        }

        static void Place(Image image, Sprite sprite, int x, int y, float unit)
        {
            image.sprite = sprite;
            RectTransform rect = (RectTransform)image.transform;
            // Grid y grows downward and UI y grows upward, so y is negated.
            rect.anchoredPosition = new Vector2(x * unit, -y * unit);
            rect.sizeDelta = new Vector2(Pixels(sprite.rect.width) * unit, Pixels(sprite.rect.height) * unit);
        }

        static int Pixels(float spritePixels) { return Mathf.RoundToInt(spritePixels / spriteUpscale); }

        /// <summary>
        /// Only digits, K and M come from Text; any other character would index outside the digit
        /// arrays.
        /// </summary>
        static Sprite GlyphSprite(char c) { return c == 'K' ? SpriteOf(letterKSprite) : c == 'M' ? SpriteOf(letterMSprite) : SpriteOf(digitSprites[c - '0']); }

        static int Advance(char c) { return c == 'K' ? letterKAdvance : c == 'M' ? letterMAdvance : digitAdvance[c - '0']; }
    }

    // Som de dano levado pelo Adventurer do jogador local: acerto ou bloqueio.
    public static class AdventurerHurtSound
    {
        /// <summary>
        /// Starts at negative infinity so the first qualifying hit always plays.
        /// </summary>
        static float lastTime = float.NegativeInfinity;

        public static void Hook()
        {
            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
        }

        static void OnClientDamageNotified(DamageDealtMessage msg)
        {
            if (msg == null || !msg.victim || !AdventurerConfig.DamageTakenSound) return;
            // A delayed hit plays only on its first part.
            if (msg.delayedHit && !msg.firstDelayedHit) return;
            if ((msg.damageType.damageType & DamageType.DoT) != 0) return; // DoTs nao tocam
            CharacterBody body = msg.victim.GetComponent<CharacterBody>();
            // Plays only for a player-controlled body with an Adventurer style controller that
            // this client has authority over.
            if (!body || !body.isPlayerControlled || !body.hasEffectiveAuthority
                || !body.GetComponent<AdventurerStyleController>()) return;
            if (Time.time - lastTime < AdventurerStaticValues.hurtSoundMinInterval) return; // no maximo um som a cada 0.25s
            lastTime = Time.time;
            // Positive damage plays the hit sound; zero damage plays the block sound.
            Util.PlaySound(msg.damage > 0 ? "OsrsHumanHit" : "OsrsHumanBlock", body.gameObject);
        }
    }
}
