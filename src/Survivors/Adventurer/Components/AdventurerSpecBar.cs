/*
 * draws a special attack energy bar above the secondary skill icon of each HUD while that HUD's
 * target body has AdventurerStyleController. The HUD Awake hook adds one instance per HUD. Update
 * finds and caches the secondary icon, builds the bar on first need and sizes the fill from the
 * energy every frame. Dividers and text are rewritten only when the stock count, percent or
 * readiness changes. LateUpdate then rewrites the icon's cooldown number with the special's own
 * time to ready.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using OldSchoolRain.Modules.Osrs;
using OldSchoolRain.Survivors.Adventurer.SkillStates;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //special attack energy bar above the secondary skill icon, shown while the HUD follows an Adventurer
    public class AdventurerSpecBar : MonoBehaviour
    {
        /// <summary>
        /// frame sprite size in pixels and its border thickness; the fill is inset by border/size
        /// so it sits inside the drawn border: 2/150 on the sides and 2/26 at the top and bottom.
        /// </summary>
        private const float spriteWidth = 150f;
        private const float spriteHeight = 26f;
        private const float border = 2f;

        private static Sprite frameSprite;
        /// <summary>
        /// set on the first load attempt, so a missing sprite is not loaded again.
        /// </summary>
        private static bool frameTried;

        private HUD hud;
        private SkillIcon icon;
        private GameObject root;
        private RectTransform fill;
        private RectTransform dividers;
        private TextMeshProUGUI label;
        private TextMeshProUGUI shadow;
        /// <summary>
        /// last values written to the UI; -1 forces a write on the next Update.
        /// </summary>
        private int shownPercent = -1;
        private int shownMaxStock = -1;
        private int shownReady = -1;

        public static void Hook()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;
        }

        private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
        {
            orig(self);
            try
            {
                // a failure is logged, and the HUD keeps working without the bar.
                self.gameObject.AddComponent<AdventurerSpecBar>();
            }
            catch (System.Exception exception)
            {
                Log.Error("barra do special attack: " + exception);
            }
        }

        private static Sprite GetFrameSprite()
        {
            if (!frameTried)
            {
                frameTried = true;
                frameSprite = OsrsSprites.Load("specbar_frame");
            }
            return frameSprite;
        }

        private void Awake()
        {
            hud = GetComponent<HUD>();
        }

        private void Update()
        {
            GenericSkill secondary = FindSecondarySkill();
            // hides the bar when it is off in config, when the icon or skill is missing, or when
            // the followed body is not an Adventurer.
            if (!AdventurerConfig.SpecBar || !secondary || !hud.targetBodyObject
                || !hud.targetBodyObject.GetComponent<AdventurerStyleController>())
            {
                if (root)
                    root.SetActive(false);
                return;
            }
            if (!root)
                Build();
            if (!root)
                return;
            root.SetActive(true);
            int maxStock = Mathf.Max(1, secondary.maxStock);
            float energy = SpecialAttackSkillDef.Energy(secondary);
            // energy counts as 100 per stock, and ratio maps it onto the whole bar: 2 stocks and
            // 150 energy give 0.75.
            float ratio = Mathf.Clamp01(energy / (maxStock * 100f));
            float fillStart = border / spriteWidth;
            float fillEnd = 1f - border / spriteWidth;
            // only the right anchor moves, between the inner border edges: a ratio of 0.75 puts it
            // at 2/150 + 0.75 × 146/150 ≈ 0.743.
            fill.anchorMax = new Vector2(Mathf.Lerp(fillStart, fillEnd, ratio), fill.anchorMax.y);
            if (maxStock != shownMaxStock)
            {
                shownMaxStock = maxStock;
                BuildDividers(maxStock);
            }
            int ready = secondary.IsReady() ? 1 : 0;
            // the extra 0.01 keeps a value such as 99.996 from showing as 99.
            int percent = Mathf.FloorToInt(energy + 0.01f);
            if (percent != shownPercent || ready != shownReady)
            {
                shownPercent = percent;
                shownReady = ready;
                string line = Language.GetString("GARMEVIO_ADVENTURER_SECONDARY_SPEC_NAME") + ": " + percent + "%";
                label.text = line;
                shadow.text = line;
                label.color = ready == 1 ? AdventurerStaticValues.specBarReadyTextColor : AdventurerStaticValues.specBarTextColor;
                // the black shadow text shows only while the special is ready.
                shadow.enabled = ready == 1;
            }
        }

        //cooldown seconds on the icon while the special is not ready
        private void LateUpdate()
        {
            // runs in LateUpdate so this write comes after the frame's Update calls; it acts only
            // while the icon's own cooldown text is showing for a SpecialAttackSkillDef that is
            // not ready.
            GenericSkill skill = icon ? icon.targetSkill : null;
            if (!skill || !(skill.skillDef is SpecialAttackSkillDef) || !icon.cooldownText
                || !icon.cooldownText.gameObject.activeSelf)
                return;
            if (skill.IsReady())
                return;
            // shows whole seconds rounded up, so 2.1 shows 3.
            icon.cooldownText.SetText("{0}", Mathf.CeilToInt(SpecialAttackSkillDef.TimeToReady(skill)));
        }

        //marks between stocks, only when each segment is wide enough to read
        private void BuildDividers(int maxStock)
        {
            // old marks are removed before the rebuild.
            foreach (Transform child in dividers)
                Destroy(child.gameObject);
            if (maxStock <= 1)
                return;
            // checks the inner width per segment: with a bar width of 150 and 4 stocks, 150 ×
            // 146/150 / 4 = 36.5 must reach the minimum spacing.
            if (AdventurerStaticValues.specBarSize.x * (1f - 2f * border / spriteWidth) / maxStock < AdventurerStaticValues.specBarDividerMinSpacing)
                return;
            for (int i = 1; i < maxStock; i++)
            {
                // positions are fractions of the dividers rect, which matches the fill area, so
                // mark i lines up with the fill edge at i full stocks.
                float x = (float)i / maxStock;
                GameObject go = new GameObject("Divider" + i, typeof(RectTransform));
                RectTransform rect = (RectTransform)go.transform;
                rect.SetParent(dividers, false);
                rect.anchorMin = new Vector2(x, 0f);
                rect.anchorMax = new Vector2(x, 1f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(AdventurerStaticValues.specBarDividerWidth, 0f);
                rect.anchoredPosition = Vector2.zero;
                Image img = go.AddComponent<Image>();
                img.color = AdventurerStaticValues.specBarDividerColor;
                img.raycastTarget = false;
            }
        }

        private GenericSkill FindSecondarySkill()
        {
            // caches the first HUD skill icon in the secondary slot, then returns that icon's
            // current skill, which can be null.
            if (!icon)
            {
                if (hud == null || hud.skillIcons == null)
                    return null;
                foreach (SkillIcon candidate in hud.skillIcons)
                {
                    if (candidate && candidate.targetSkillSlot == SkillSlot.Secondary)
                    {
                        icon = candidate;
                        break;
                    }
                }
                if (!icon)
                    return null;
            }
            return icon.targetSkill;
        }

        private void Build()
        {
            Vector2 size = AdventurerStaticValues.specBarSize;
            root = new GameObject("AdventurerSpecBar", typeof(RectTransform));
            RectTransform rect = (RectTransform)root.transform;
            // parented to the icon and excluded from its layout; it is anchored at the icon's top
            // center with the pivot at the bar's bottom, so it sits specBarGap above the icon.
            rect.SetParent(icon.transform, false);
            LayoutElement layout = root.AddComponent<LayoutElement>();
            layout.ignoreLayout = true;
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 0f);
            rect.sizeDelta = size;
            rect.anchoredPosition = new Vector2(0f, AdventurerStaticValues.specBarGap);
            //frame sprite, or a plain empty-color plate without it
            Image frame = root.AddComponent<Image>();
            Sprite sprite = GetFrameSprite();
            if (sprite)
            {
                frame.sprite = sprite;
                frame.color = Color.white;
            }
            else
                frame.color = AdventurerStaticValues.specBarEmptyColor;
            frame.raycastTarget = false;
            //fill inside the frame border, grows left to right
            GameObject fillGo = new GameObject("Fill", typeof(RectTransform));
            fill = (RectTransform)fillGo.transform;
            fill.SetParent(rect, false);
            fill.anchorMin = new Vector2(border / spriteWidth, border / spriteHeight);
            fill.anchorMax = new Vector2(1f - border / spriteWidth, 1f - border / spriteHeight);
            fill.offsetMin = Vector2.zero;
            fill.offsetMax = Vector2.zero;
            Image fillImage = fillGo.AddComponent<Image>();
            fillImage.color = AdventurerStaticValues.specBarFillColor;
            fillImage.raycastTarget = false;
            GameObject dividersGo = new GameObject("Dividers", typeof(RectTransform));
            dividers = (RectTransform)dividersGo.transform;
            dividers.SetParent(rect, false);
            dividers.anchorMin = fill.anchorMin;
            dividers.anchorMax = fill.anchorMax;
            dividers.offsetMin = Vector2.zero;
            dividers.offsetMax = Vector2.zero;
            float shadowInset = AdventurerStaticValues.specBarTextShadowOffset;
            // the shadow is created before the label so it draws underneath it, offset right and
            // down.
            shadow = CreateText("TextShadow", rect, size, new Vector2(shadowInset, -shadowInset));
            shadow.color = Color.black;
            shadow.enabled = false;
            label = CreateText("Text", rect, size, Vector2.zero);
            label.color = AdventurerStaticValues.specBarTextColor;
            // reset so the next Update writes the dividers and text into the new objects.
            shownPercent = -1;
            shownMaxStock = -1;
            shownReady = -1;
        }

        private TextMeshProUGUI CreateText(string name, RectTransform parent, Vector2 size, Vector2 offset)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = offset;
            rect.offsetMax = offset;
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            // borrows the font of the icon's stock or cooldown text and keeps the default when
            // neither has one.
            TMP_Text source = icon.stockText ? icon.stockText : icon.cooldownText;
            if (source && source.font)
            {
                text.font = source.font;
                text.fontSharedMaterial = source.font.material;
            }
            text.alignment = TextAlignmentOptions.Center;
            text.enableAutoSizing = true;
            text.fontSizeMin = 6f;
            // auto-sizes from 6 up to 60 percent of the bar height.
            text.fontSizeMax = size.y * 0.6f;
            text.enableWordWrapping = false;
            text.raycastTarget = false;
            return text;
        }
    }
}
