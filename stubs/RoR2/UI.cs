// Stand-in for the game's screen and messages: the HUD (its Awake goes through the On. hook chain; it
// keeps skill icons on the followed body's skills and a buff icon per buff), the UI camera event, the
// scene camera behind the followed body, chat with its subject-format messages, the teleport-out
// controller and the lobby mannequin slot. No pixels are drawn: the stand-in holds what the HUD would
// show. Written from the mod's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public GameObject mainContainer;
        public Canvas canvas;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public GameObject targetBodyObject;
        public Transform buffDisplay;
        readonly Dictionary<BuffIndex, BuffIcon> buffIcons = new Dictionary<BuffIndex, BuffIcon>();

        /// The local user's HUD following a body: canvas, main container, four skill icons, a UI camera.
        /// The canvas stands 100 m before the UI camera, scaled so that one canvas unit is one screen pixel.
        public static HUD Create(GameObject target)
        {
            var root = new GameObject("HUD", typeof(RectTransform));
            root.AddComponent<Canvas>();
            var rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            rig.sceneCam = rig.gameObject.AddComponent<Camera>();
            rig.target = target;
            var uiCamera = new GameObject("UICamera").AddComponent<UICamera>();
            Camera camera = uiCamera.camera = uiCamera.gameObject.AddComponent<Camera>();
            uiCamera.cameraRigController = rig;
            root.GetComponent<Canvas>().worldCamera = camera;
            var canvas = (RectTransform)root.transform;
            canvas.position = camera.transform.position + camera.transform.forward * 100f;
            canvas.localScale = Vector3.one * (200f * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f) / camera.pixelHeight);
            canvas.sizeDelta = new Vector2(camera.pixelWidth, camera.pixelHeight);
            var main = new GameObject("MainContainer", typeof(RectTransform));
            main.transform.SetParent(root.transform, false);
            ((RectTransform)main.transform).anchorMin = Vector2.zero;
            ((RectTransform)main.transform).anchorMax = Vector2.one;
            var icons = new SkillIcon[4];
            for (int i = 0; i < icons.Length; i++)
            {
                var iconObject = new GameObject("SkillIcon" + i, typeof(RectTransform));
                iconObject.transform.SetParent(main.transform, false);
                icons[i] = iconObject.AddComponent<SkillIcon>();
                icons[i].targetSkillSlot = (SkillSlot)i;
                icons[i].stockText = NewText(iconObject.transform, "Stock");
                icons[i].cooldownText = NewText(iconObject.transform, "Cooldown");
            }
            var buffs = new GameObject("BuffDisplay", typeof(RectTransform));
            buffs.transform.SetParent(main.transform, false);
            root.SetActive(false);
            HUD hud = root.AddComponent<HUD>();
            hud.mainContainer = main;
            hud.canvas = root.GetComponent<Canvas>();
            hud.skillIcons = icons;
            hud.buffDisplay = buffs.transform;
            hud.targetBodyObject = target;
            root.SetActive(true);
            return hud;
        }

        static TextMeshProUGUI NewText(Transform parent, string name)
        {
            var o = new GameObject(name, typeof(RectTransform));
            o.transform.SetParent(parent, false);
            return o.AddComponent<TextMeshProUGUI>();
        }

        void Awake() => On.RoR2.UI.HUD.CallAwake(this);
        internal void AwakeImpl() { }

        void Update()
        {
            SkillLocator skills = targetBodyObject ? targetBodyObject.GetComponent<SkillLocator>() : null;
            for (int i = 0; i < skillIcons.Length; i++) skillIcons[i].targetSkill = skills ? skills.GetSkill((SkillSlot)i) : null;
            CharacterBody body = targetBodyObject ? targetBodyObject.GetComponent<CharacterBody>() : null;
            foreach (BuffDef def in BuffCatalog.buffDefs)
            {
                bool has = body && body.HasBuff(def);
                if (has && !buffIcons.ContainsKey(def.buffIndex))
                {
                    var iconObject = new GameObject("BuffIcon", typeof(RectTransform));
                    iconObject.transform.SetParent(buffDisplay, false);
                    BuffIcon icon = iconObject.AddComponent<BuffIcon>();
                    icon.buffDef = def;
                    icon.UpdateIcon();
                    buffIcons[def.buffIndex] = icon;
                }
                else if (!has && buffIcons.TryGetValue(def.buffIndex, out BuffIcon old))
                {
                    Destroy(old.gameObject);
                    buffIcons.Remove(def.buffIndex);
                }
            }
        }

        public IEnumerable<BuffIcon> shownBuffIcons => buffIcons.Values;
    }

    /// One skill's icon: the cooldown seconds while it recharges, the stock count.
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public SkillSlot targetSkillSlot;
        public TextMeshProUGUI stockText, cooldownText;

        void Update()
        {
            if (!targetSkill || !cooldownText) return;
            bool cooling = targetSkill.stock < 1 && targetSkill.cooldownRemaining > 0f;
            cooldownText.gameObject.SetActive(cooling);
            if (cooling) cooldownText.SetText("{0}", Mathf.CeilToInt(targetSkill.cooldownRemaining));
            if (stockText) stockText.SetText("{0}", targetSkill.stock);
        }
    }

    public class BuffIcon : MonoBehaviour
    {
        public BuffDef buffDef;
        public void UpdateIcon() => On.RoR2.UI.BuffIcon.CallUpdateIcon(this);
        /// <summary>
        /// The icon's own update is empty in this stub, so no sprite, colour or stack count is ever
        /// set, whereas the game's BuffIcon.UpdateIcon fills its image from the buff definition.
        /// </summary>
        internal void UpdateIconImpl() { }
    }

    public struct TooltipContent
    {
        public string titleToken, bodyToken;
        public Color titleColor, bodyColor;
        public bool disableTitleRichText, disableBodyRichText;
        public string GetTitleString() => Language.GetString(titleToken);
        public string GetBodyString() => Language.GetString(bodyToken);
    }

    public class TooltipProvider : MonoBehaviour
    {
        public TooltipContent content { get; private set; }
        public void SetContent(TooltipContent tooltipContent) => content = tooltipContent;
    }
}

namespace RoR2
{
    /// The scene camera: 8 m behind and 3 m above the followed body, looking along its aim.
    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public GameObject target;
        static readonly List<CameraRigController> instances = new List<CameraRigController>();
        public static IReadOnlyList<CameraRigController> readOnlyInstancesList => instances;
        void Awake() => instances.Add(this);
        void OnDestroy() => instances.Remove(this);
        void LateUpdate()
        {
            InputBankTest input = target ? target.GetComponent<InputBankTest>() : null;
            if (!target || !sceneCam) return;
            Vector3 aim = input ? input.aimDirection : target.transform.forward;
            sceneCam.transform.SetPositionAndRotation(target.transform.position - aim.normalized * 8f + Vector3.up * 3f, Quaternion.LookRotation(aim));
        }
    }

    /// The camera that draws the HUD; before each frame it raises its pre-cull event.
    public class UICamera : MonoBehaviour
    {
        public Camera camera;
        public CameraRigController cameraRigController;
        public static event Action<UICamera> onUICameraPreCull;
        void LateUpdate() => onUICameraPreCull?.Invoke(this);
    }

    public abstract class ChatMessageBase
    {
        public abstract string ConstructChatString();
    }

    public static class Chat
    {
        static readonly List<string> log = new List<string>();
        public static IReadOnlyList<string> readOnlyLog => log;

        /// A message about a subject (a user or a body), formatted from a token with the subject's name.
        public class SubjectFormatChatMessage : ChatMessageBase
        {
            public string baseToken;
            public NetworkUser subjectAsNetworkUser;
            public CharacterBody subjectAsCharacterBody;
            public override string ConstructChatString()
            {
                string subject = subjectAsNetworkUser ? subjectAsNetworkUser.userName : subjectAsCharacterBody ? subjectAsCharacterBody.GetDisplayName() : "";
                return string.Format(Language.GetString(baseToken), subject);
            }
        }

        public static void AddMessage(string message) => log.Add(message);
        public static void AddMessage(ChatMessageBase message) => On.RoR2.Chat.CallAddMessage(message);
        internal static void AddMessageImpl(ChatMessageBase message) => AddMessage(message.ConstructChatString());
        public static void Clear() => log.Clear();
    }

    /// Takes a body out of the stage; on the client it starts the teleport graphic.
    public class TeleportOutController : MonoBehaviour
    {
        public GameObject target;

        /// <summary>
        /// The alpha and duration arguments are ignored here, and the controller is a bare new
        /// object whose OnStartClient is called directly; the game uses those arguments for the
        /// fade-out.
        /// </summary>
        public static TeleportOutController AddTPOutEffect(CharacterModel characterModel, float beginAlpha, float endAlpha, float duration)
        {
            CharacterBody body = characterModel ? characterModel.body : null;
            if (!body) return null;
            var controller = new GameObject("TeleportOutController").AddComponent<TeleportOutController>();
            controller.target = body.gameObject;
            controller.OnStartClient();
            return controller;
        }

        public void OnStartClient() => On.RoR2.TeleportOutController.CallOnStartClient(this);
        /// <summary>
        /// Empty in this stub, so nothing is shown and the target body stays as it is, unlike the
        /// game, where starting on the client begins the teleport graphic.
        /// </summary>
        internal void OnStartClientImpl() { }
    }
}

namespace RoR2.SurvivorMannequins
{
    /// One lobby mannequin: shows the survivor's display prefab for a network user, in the skin of the user's loadout.
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public GameObject mannequinInstance { get; private set; }
        SurvivorDef shown;

        public void Show(SurvivorDef survivor)
        {
            if (mannequinInstance) Destroy(mannequinInstance);
            shown = survivor;
            if (survivor && survivor.displayPrefab) mannequinInstance = Instantiate(survivor.displayPrefab, transform);
            ApplySkin(networkUser);
        }

        void OnEnable() => NetworkUser.onLoadoutChangedGlobal += ApplySkin;
        void OnDisable() => NetworkUser.onLoadoutChangedGlobal -= ApplySkin;

        void ApplySkin(NetworkUser user)
        {
            ModelSkinController skins = mannequinInstance ? mannequinInstance.GetComponentInChildren<ModelSkinController>() : null;
            if (!skins || !user || user != networkUser) return;
            var loadout = new Loadout();
            user.networkLoadout.CopyLoadout(loadout);
            skins.ApplySkin((int)loadout.bodyLoadoutManager.GetSkinIndex(BodyCatalog.FindBodyIndex(shown.bodyPrefab)));
        }
    }
}
