// Stand-in for the game's UI (RoR2.UI): the loadout panel, the game's buttons and texts, tooltips,
// the event system and the UI layer stack.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TMP_Text
    {
    }

    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;

        /// <summary>Keeps the text showing its token's string, as the game's controller does.</summary>
        private void LateUpdate()
        {
            TMP_Text text = GetComponent<TMP_Text>();
            if (text && !string.IsNullOrEmpty(token)) text.text = Language.GetString(token);
        }
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText;
        public string overrideBodyText;
        public Color titleColor = Color.white;
    }

    public class UILayer : ScriptableObject
    {
        public int priority;
    }

    /// <summary>Keys of active objects form a stack; the one whose layer has the highest priority is on top.</summary>
    public class UILayerKey : MonoBehaviour
    {
        private static readonly List<UILayerKey> active = new List<UILayerKey>();

        public UILayer layer;
        public UnityEvent onBeginRepresentTopLayer = new UnityEvent();
        public UnityEvent onEndRepresentTopLayer = new UnityEvent();

        public bool representsTopLayer
        {
            get
            {
                UILayerKey top = null;
                foreach (UILayerKey key in active)
                {
                    if (key.layer && (!top || key.layer.priority > top.layer.priority)) top = key;
                }
                return top == this;
            }
        }

        private void OnEnable() => active.Add(this);

        private void OnDisable() => active.Remove(this);
    }

    public class MPButton : Button
    {
        public bool disableGamepadClick;
        public bool disablePointerClick;
        public UILayerKey requiredTopLayer;

        /// <summary>A click reaches the listeners only when the button is usable and its layer is on top.</summary>
        public bool Click()
        {
            if (!interactable || disablePointerClick || !isActiveAndEnabled || requiredTopLayer && !requiredTopLayer.representsTopLayer) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class HGButton : MPButton
    {
        public LanguageTextMeshController hoverLanguageTextMeshController;
        public string hoverToken;
        public bool updateTextOnHover;
    }

    public class MPEventSystem : MonoBehaviour
    {
        public InputSource currentInputSource;
        public LocalUser localUser;
        public Rewired.Player player = new Rewired.Player();
        public enum InputSource
        {
            MouseAndKeyboard,
            Gamepad
        }

        /// <summary>The stand-in draws no focus, so the selection is not kept.</summary>
        public void SetSelectedObject(GameObject selected)
        {
        }
    }

    public class MPEventSystemLocator : MonoBehaviour
    {
        /// <summary>The event system of the local user whose UI this is.</summary>
        public static MPEventSystem main;

        public MPEventSystem eventSystem => main;
    }

    /// <summary>
    /// Rows of the character's loadout, each from the game's row prefab: one per skill slot with a
    /// button per variant, then one for the skins. A click picks that choice for the next spawn.
    /// </summary>
    public class LoadoutPanelController : MonoBehaviour
    {
        public LanguageTextMeshController hoverTextDescription;
        public UILayerKey requiredUILayerKey;

        public void Rebuild() => On.RoR2.UI.LoadoutPanelController.Run(this, self => self.RebuildBase());

        private void RebuildBase()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child.name.StartsWith("Row ")) DestroyImmediate(child.gameObject);
            }
            MPEventSystem events = GetComponent<MPEventSystemLocator>() ? GetComponent<MPEventSystemLocator>().eventSystem : null;
            NetworkUser user = events && events.localUser != null ? events.localUser.currentNetworkUser : null;
            CharacterBody body = user ? BodyCatalog.GetBodyPrefabBodyComponent(user.bodyIndexPreference) : null;
            GameObject rowPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/Row");
            if (!body || !rowPrefab) return;
            foreach (GenericSkill skill in body.GetComponents<GenericSkill>())
            {
                SkillDef[] variants = skill.skillFamily ? skill.skillFamily.variants.Select(v => v.skillDef).ToArray() : Array.Empty<SkillDef>();
                AddRow(rowPrefab, skill.skillName, string.IsNullOrEmpty(skill.loadoutTitleToken) ? "LOADOUT_SKILL_" + skill.skillName.ToUpperInvariant() : skill.loadoutTitleToken,
                    variants.Select(d => d.skillName).ToArray(), variants.Select(d => d.skillNameToken).ToArray(), variants.Select(d => d.icon).ToArray(),
                    Game.Loadout.TryGetValue(skill.skillName, out int picked) ? picked : 0, choice => Game.Loadout[skill.skillName] = choice);
            }
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            ModelSkinController skins = model ? model.GetComponent<ModelSkinController>() : null;
            if (!skins || skins.skins.Length == 0) return;
            AddRow(rowPrefab, "Skin", "LOADOUT_SKIN", skins.skins.Select(s => s.name).ToArray(), skins.skins.Select(s => s.nameToken).ToArray(), skins.skins.Select(s => s.icon).ToArray(),
                (int)Game.Skin, choice => Game.Skin = (uint)choice);
        }

        /// <summary>
        /// A row titled with its token, holding one button per choice, named after it and titled with
        /// its token; the row's highlight sits on the picked one.
        /// </summary>
        private void AddRow(GameObject rowPrefab, string slot, string titleToken, string[] names, string[] tokens, Sprite[] icons, int picked, Action<int> pick)
        {
            GameObject row = Instantiate(rowPrefab, transform);
            row.name = "Row " + slot;
            Transform label = row.transform.Find("SlotLabel");
            LanguageTextMeshController controller = label ? label.GetComponent<LanguageTextMeshController>() : null;
            if (controller) controller.token = titleToken;
            Transform container = row.transform.Find("ButtonContainer");
            Transform highlight = row.transform.Find("ButtonSelectionHighlight, Checkbox");
            GameObject buttonPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/LoadoutButton");
            for (int i = container.childCount - 1; i >= 0; i--) DestroyImmediate(container.GetChild(i).gameObject);
            for (int i = 0; i < names.Length; i++)
            {
                int choice = i;
                GameObject button = Instantiate(buttonPrefab, container);
                button.name = names[i];
                button.GetComponent<Image>().sprite = icons[i];
                button.AddComponent<TooltipProvider>().overrideTitleText = Language.GetString(tokens[i]);
                button.GetComponent<HGButton>().onClick.AddListener(() =>
                {
                    pick(choice);
                    highlight.SetParent(button.transform, false);
                });
                if (i == picked) highlight.SetParent(button.transform, false);
            }
        }
    }
}
