/*
 * Turns a clone of the vanilla loadout row into a row of CardLoadout.SlotCount card slots and
 * keeps it matched to the stored card loadout. Build runs once after the row is instantiated. It
 * places the row among the panel's children, restyles the header and adds a rim, then replaces the
 * container's buttons with new card buttons and rank labels, wires navigation and calls Refresh.
 * Refresh reads the current loadout from storage and rewrites each slot's icon, tooltip, hover
 * text and rank label. Clicking a slot hands the panel, this row, the body color and the slot
 * index to the card picker.
 */
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DrogozSurvivor.Components
{
    // The custom loadout row, placed right under the talent row: five card slots with
    // hover descriptions, a rim and a header label in the body color.
    public sealed class DrogozCardLoadoutRow : MonoBehaviour
    {
        private LoadoutPanelController panel;
        private Color bodyColor;
        private HGTextMeshProUGUI rowLabel;
        /// <summary>
        /// These arrays are indexed by slot and are created together in Build. They stay null until
        /// Build reaches the button container, and Refresh checks that before doing anything.
        /// </summary>
        private HGTextMeshProUGUI[] rankLabels;
        private HGButton[] slotButtons;
        /// <summary>
        /// This sprite is shown on empty slots, and on filled slots whose card is unknown or has no
        /// icon.
        /// </summary>
        private Sprite editIcon;

        public void Build(LoadoutPanelController panel, CharacterBody body, GameObject buttonPrefab)
        {
            this.panel = panel;
            bodyColor = body.bodyColor;
            Transform root = transform;

            // Placement runs before any early return, so the row is moved even when its button
            // container is missing.
            PlaceUnderTalent(panel, root);

            Transform label = root.Find("SlotLabel");
            rowLabel = label ? label.GetComponent<HGTextMeshProUGUI>() : null;
            // When the prefab has no SlotLabel, rowLabel stays null and CreateRankLabel returns
            // null for every slot. Refresh tolerates this by checking each entry.
            if (rowLabel)
            {
                MakePlainText(rowLabel);
                rowLabel.color = bodyColor;
            }

            AddRim(root);

            // The rim is a separate object parented to root, so hiding this checkbox group does
            // not hide the rim that AddRim already made from it.
            Transform checkbox = root.Find("ButtonSelectionHighlight, Checkbox");
            if (checkbox)
            {
                checkbox.gameObject.SetActive(false);
            }

            Transform buttonContainer = root.Find("ButtonContainer");
            // Without a container the row keeps its header and rim but gets no slot arrays, so
            // Refresh returns at once.
            if (!buttonContainer)
            {
                return;
            }
            // Destroy takes effect at the end of the frame, so the prefab's old buttons sit
            // alongside the new slots until then.
            for (int i = buttonContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(buttonContainer.GetChild(i).gameObject);
            }
            HorizontalLayoutGroup layout = buttonContainer.GetComponent<HorizontalLayoutGroup>();
            if (layout)
            {
                layout.spacing = 8f;
                // Alignment is applied only when the container has a HorizontalLayoutGroup.
                AlignWithVanillaRows(panel, root, layout);
            }

            slotButtons = new HGButton[CardLoadout.SlotCount];
            rankLabels = new HGTextMeshProUGUI[CardLoadout.SlotCount];
            for (int i = 0; i < slotButtons.Length; i++)
            {
                // Copying the index into a local gives each click listener its own slot rather
                // than the loop variable shared by every iteration.
                int slot = i;
                GameObject slotObject = Instantiate(buttonPrefab, buttonContainer);
                slotObject.name = "Card Slot " + (slot + 1);
                HGButton button = slotObject.GetComponent<HGButton>();
                if (!button)
                {
                    button = slotObject.AddComponent<HGButton>();
                }
                // A fresh click event drops any listeners the prefab button came with, so a click
                // only opens the picker.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() => DrogozCardPicker.Open(panel, this, bodyColor, slot));
                button.updateTextOnHover = true;
                // On hover, the panel's description controller shows the hoverToken that Refresh
                // builds for this button.
                button.hoverLanguageTextMeshController = panel.hoverTextDescription;
                button.requiredTopLayer = panel.requiredUILayerKey;
                button.disableGamepadClick = false;
                button.disablePointerClick = false;
                button.interactable = true;

                LayoutElement layoutElement = slotObject.GetComponent<LayoutElement>();
                if (!layoutElement)
                {
                    layoutElement = slotObject.AddComponent<LayoutElement>();
                }
                layoutElement.preferredWidth = 104f;
                layoutElement.preferredHeight = 104f;

                rankLabels[slot] = CreateRankLabel(slotObject.transform, slot);
                slotButtons[slot] = button;
            }
            // Navigation needs every button to exist, so it is wired after the loop. The edit icon
            // must be loaded before Refresh assigns sprites.
            WireSlotNavigation();
            LoadEditIcon();
            Refresh();
        }

        // The vanilla skill rows carry a rim around their button, nested under
        // the "ButtonSelectionHighlight, Checkbox" group. Replicate it in the row's
        // body color around the whole card cluster.
        private void AddRim(Transform root)
        {
            Transform rimSource = root.Find("ButtonSelectionHighlight, Checkbox/Highlight");
            Image rimImage = rimSource ? rimSource.GetComponent<Image>() : null;
            if (!rimImage)
            {
                return;
            }
            GameObject rim = new GameObject("Rim", typeof(RectTransform));
            rim.transform.SetParent(root, false);
            // Making the rim the last sibling draws it above the row's other children.
            rim.transform.SetAsLastSibling();
            RectTransform rt = (RectTransform)rim.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // The anchors span the parent, so the 4-unit offsets put the rim 4 units outside each
            // edge of the row.
            const float overhang = 4f;
            rt.offsetMin = new Vector2(-overhang, -overhang);
            rt.offsetMax = new Vector2(overhang, overhang);
            Image rimCopy = rim.AddComponent<Image>();
            rimCopy.sprite = rimImage.sprite;
            rimCopy.type = rimImage.type;
            rimCopy.material = rimImage.material;
            rimCopy.pixelsPerUnitMultiplier = rimImage.pixelsPerUnitMultiplier;
            rimCopy.color = bodyColor;
            // With raycasts off, the rim does not swallow clicks meant for the cards under it.
            rimCopy.raycastTarget = false;
        }

        // Directly under the talent row, or near the end of the panel when there is none.
        private static void PlaceUnderTalent(LoadoutPanelController panel, Transform row)
        {
            // The loop never stops early, so the last child whose label token contains TALENT
            // wins. For example, with a talent row at index 3 the row moves to index 4. With six
            // children and no talent row it moves to index 4 (childCount - 2).
            int talentIndex = -1;
            for (int i = 0; i < panel.transform.childCount; i++)
            {
                Transform child = panel.transform.GetChild(i);
                Transform label = child.Find("SlotLabel");
                LanguageTextMeshController controller = label ? label.GetComponent<LanguageTextMeshController>() : null;
                if (controller && !string.IsNullOrEmpty(controller.token) && controller.token.Contains("TALENT"))
                {
                    talentIndex = i;
                }
            }
            // The row is already a child of the panel, so childCount includes it. Mathf.Max keeps
            // the index at zero or above for panels with fewer than two children.
            row.SetSiblingIndex(talentIndex >= 0 ? talentIndex + 1 : Mathf.Max(0, panel.transform.childCount - 2));
        }

        // When the panel holds another row without a scroll panel, shift the cluster
        // by a fixed left padding of 136 to line it up with the vanilla rows.
        private static void AlignWithVanillaRows(LoadoutPanelController panel, Transform row, HorizontalLayoutGroup layout)
        {
            for (int i = 0; i < panel.transform.childCount; i++)
            {
                Transform child = panel.transform.GetChild(i);
                // Children holding a RowScrollPanel are skipped. The first child that is neither
                // this row nor scrolled sets the padding and ends the search.
                if (child == row || child.Find("RowScrollPanel"))
                {
                    continue;
                }
                // Only the left padding is replaced; the right, top and bottom values are kept.
                layout.padding = new RectOffset(136, layout.padding.right, layout.padding.top, layout.padding.bottom);
                return;
            }
        }

        // Small rank readout in a thin band at the bottom of each card, cloned from the
        // row label and colored in the body color.
        private HGTextMeshProUGUI CreateRankLabel(Transform parent, int slot)
        {
            if (!rowLabel)
            {
                return null;
            }
            GameObject label = Instantiate(rowLabel.gameObject, parent, false);
            label.name = "Rank " + (slot + 1);
            RectTransform rt = (RectTransform)label.transform;
            // The label spans the card's width at its bottom edge. The size is 8 units narrower
            // than the card and 22 tall, and it sits 2 units above the bottom.
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, 2f);
            rt.sizeDelta = new Vector2(-8f, 22f);
            HGTextMeshProUGUI text = label.GetComponent<HGTextMeshProUGUI>();
            text.fontSize = 20f;
            text.alignment = TextAlignmentOptions.Bottom;
            text.color = bodyColor;
            text.margin = Vector4.zero;
            text.raycastTarget = false;
            // The label stays hidden until Refresh finds the slot filled.
            label.SetActive(false);
            return text;
        }

        // Deck-style navigation: each slot selects its left/right neighbor directly, instead of
        // the auto-navigation guessing individual geometric overlaps.
        private void WireSlotNavigation()
        {
            for (int i = 0; i < slotButtons.Length; i++)
            {
                Navigation navigation = slotButtons[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                // Adding Length before subtracting keeps the modulo non-negative, so navigation
                // wraps at both ends. With five slots, slot 0's left neighbor is (0 + 4) % 5 = 4
                // and slot 4's right neighbor is 0.
                navigation.selectOnLeft = slotButtons[(i + slotButtons.Length - 1) % slotButtons.Length];
                navigation.selectOnRight = slotButtons[(i + 1) % slotButtons.Length];
                slotButtons[i].navigation = navigation;
            }
        }

        private void LoadEditIcon()
        {
            if (!editIcon)
            {
                // The sprite is loaded once and cached in the field for later refreshes.
                editIcon = LegacyResourcesAPI.Load<Sprite>("Textures/MiscIcons/texEditIcon");
            }
        }

        private void OnEnable()
        {
            // AddComponent on an active object runs OnEnable before Build, and that first Refresh
            // returns early because the arrays are still null. Unsubscribing in OnDisable keeps
            // disabled or destroyed rows off the static event.
            DrogozCardLoadoutStorage.Changed += OnStorageChanged;
            Refresh();
        }

        private void OnDisable()
        {
            DrogozCardLoadoutStorage.Changed -= OnStorageChanged;
        }

        private void OnStorageChanged()
        {
            Refresh();
        }

        public void Refresh()
        {
            Refresh(DrogozCardLoadoutStorage.Current);
        }

        internal void Refresh(CardLoadout loadout)
        {
            if (slotButtons == null || rankLabels == null)
            {
                return;
            }
            if (rowLabel)
            {
                // The header text is rewritten on every refresh.
                rowLabel.text = "Loadout Cards";
            }
            for (int i = 0; i < slotButtons.Length; i++)
            {
                string cardId = string.Empty;
                int rank = 0;
                // A null loadout, or a slot beyond the stored array, is treated as empty.
                if (loadout != null && loadout.Slots != null && i < loadout.Slots.Length)
                {
                    cardId = loadout.Slots[i].CardId;
                    rank = loadout.Slots[i].Rank;
                }
                // A slot counts as filled only with a non-empty id and a rank above zero, so an id
                // stored with rank 0 shows as empty.
                bool filled = !string.IsNullOrEmpty(cardId) && rank > 0;
                CardDefinition card = filled ? FindCard(cardId) : null;
                HGButton button = slotButtons[i];
                if (button)
                {
                    string title;
                    string description;
                    if (filled)
                    {
                        // An id that is not in the catalog shows its raw id as the title and an
                        // empty description.
                        title = card != null ? card.Name : cardId;
                        description = card != null ? card.Description : string.Empty;
                        // The rank is clamped only for display. With a MaxRank of 3, a stored rank
                        // of 5 reads "Rank 3 of 3."
                        description += "\nRank " + Mathf.Clamp(rank, 1, CardLoadout.MaxRank)
                            + " of " + CardLoadout.MaxRank + ".";
                    }
                    else
                    {
                        title = "Edit Loadout Cards";
                        description = "Choose a card for slot " + (i + 1) + ".";
                    }
                    SetTooltip(button, filled && card != null && card.Icon ? card.Icon : editIcon, title, description, bodyColor);
                    Color descriptionColor = bodyColor;
                    // The body color with alpha 0.2 is passed to the hover format as an RGBA hex
                    // string, after the title and description.
                    descriptionColor.a = 0.2f;
                    button.hoverToken = RoR2.Language.GetStringFormatted(
                        "LOGBOOK_HOVER_DESCRIPTION_FORMAT", title, description, ColorUtility.ToHtmlStringRGBA(descriptionColor));
                    if (rankLabels[i])
                    {
                        // The text is set even for empty slots, where the clamp yields R1, but the
                        // label is then hidden.
                        rankLabels[i].text = "R" + Mathf.Clamp(rank, 1, CardLoadout.MaxRank);
                        rankLabels[i].gameObject.SetActive(filled);
                    }
                }
            }
        }

        /// <summary>
        /// This is a linear search using ordinal string equality. The first match wins and null
        /// entries are skipped.
        /// </summary>
        private static CardDefinition FindCard(string cardId)
        {
            if (string.IsNullOrEmpty(cardId) || DrogozCardCatalog.Cards == null)
            {
                return null;
            }
            CardDefinition[] cards = DrogozCardCatalog.Cards;
            for (int i = 0; i < cards.Length; i++)
            {
                CardDefinition candidate = cards[i];
                if (candidate != null && candidate.Id == cardId)
                {
                    return candidate;
                }
            }
            return null;
        }

        private static void SetTooltip(HGButton button, Sprite icon, string title, string description, Color color)
        {
            // Reusing an existing TooltipProvider keeps repeated refreshes from stacking
            // components on the button.
            TooltipProvider tooltip = button.GetComponent<TooltipProvider>();
            if (!tooltip)
            {
                tooltip = button.gameObject.AddComponent<TooltipProvider>();
            }
            tooltip.titleColor = color;
            tooltip.overrideTitleText = title;
            tooltip.overrideBodyText = description;
            // Only a target graphic that is an Image receives the sprite. preserveAspect keeps the
            // art from stretching inside the 104-unit square.
            if (button.targetGraphic is Image image && image)
            {
                image.sprite = icon;
                image.preserveAspect = true;
            }
        }

        // Row labels carry LanguageTextMeshController, which resets the text to the
        // vanilla header token; disable and destroy it so the raw text stays.
        private static void MakePlainText(HGTextMeshProUGUI label)
        {
            // The true argument also reaches controllers on inactive children.
            LanguageTextMeshController[] controllers = label.GetComponentsInChildren<LanguageTextMeshController>(true);
            for (int i = 0; i < controllers.Length; i++)
            {
                controllers[i].enabled = false;
                Destroy(controllers[i]);
            }
        }
    }
}
