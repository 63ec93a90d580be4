/*
 * Builds and runs a modal editor for a five-slot card loadout, laid over the whole screen on top
 * of the loadout panel. Open clones the stored loadout and builds the UI once. Each click then
 * edits only that clone through Pick, ChangeRank or ClearActiveSlot. Each edit goes through
 * Changed, which redraws the picker and the calling row. Close throws the clone away and redraws
 * the row from storage; SaveAndClose writes the clone back to storage first, and only when it is
 * complete. A static reference keeps a single picker open at a time, and a dedicated UI layer
 * limits input to this picker while it is the top layer.
 */
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.UI;
using RoR2BepInExPack;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DrogozSurvivor.Components
{
    /// <summary>
    /// Every control is created in code from game prefabs. The rules (slot count, rank cap, point
    /// budget) are enforced here before any change reaches the CardLoadout copy.
    /// </summary>
    public sealed class DrogozCardPicker : MonoBehaviour
    {
        private const int CatalogColumns = 8;
        /// <summary>
        /// Fits two grid rows of 128-unit cells with 8 units of spacing between them: 128 + 8 + 128
        /// = 264.
        /// </summary>
        private const float CatalogHeight = 264f;
        private const int SlotCount = 5;
        private const int MaxRank = 5;
        /// <summary>
        /// CanReplaceWith refuses any edit that would push the sum of all slot ranks above this
        /// value.
        /// </summary>
        private const int PointBudget = 15;

        /// <summary>
        /// Shared by every picker; LoadPrefabs creates it once with priority 1000. Each picker's
        /// UILayerKey points at it, and every button requires that key as its top layer.
        /// </summary>
        private static UILayer layer;
        private static GameObject rowPrefab;
        private static GameObject loadoutButtonPrefab;
        private static GameObject menuButtonPrefab;
        private static Sprite editIcon;
        private static Sprite plateSprite;
        /// <summary>
        /// The live picker, or null. Open reuses it instead of building a second one, and Close,
        /// SaveAndClose and OnDestroy reset it.
        /// </summary>
        private static DrogozCardPicker open;
        private LoadoutPanelController panel;
        private DrogozCardLoadoutRow row;
        /// <summary>
        /// A clone of the stored loadout; all edits land here until SaveAndClose assigns it back to
        /// storage.
        /// </summary>
        private CardLoadout loadout;
        private Color bodyColor;
        private UILayerKey key;
        private MPEventSystemLocator locator;
        /// <summary>
        /// Index of the slot being edited; Show clamps it to 0..SlotCount-1.
        /// </summary>
        private int active;
        /// <summary>
        /// Set by the first of Close or SaveAndClose to run, so a second close request after that
        /// returns at once.
        /// </summary>
        private bool closing;
        private HGButton[] slotButtons;
        private HGTextMeshProUGUI[] slotRankLabels;
        private HGTextMeshProUGUI pointsLabel;
        private HGTextMeshProUGUI validationLabel;
        private HGTextMeshProUGUI activeLabel;
        private HGTextMeshProUGUI rankLabel;
        private MPButton minusButton;
        private MPButton plusButton;
        private MPButton clearButton;
        private MPButton closeButton;

        public static bool IsOpen => open != null;

        /// <summary>
        /// Either retargets the existing picker or builds a new one. Nothing is built if cards are
        /// disabled in config, the panel is gone, no stored loadout exists, the row prefabs fail to
        /// load, or the clone or root canvas is missing.
        /// </summary>
        public static void Open(LoadoutPanelController panel, DrogozCardLoadoutRow row, Color bodyColor, int slot)
        {
            // An open picker keeps its unsaved edits; it only switches to the new row and slot.
            if (open)
            {
                open.row = row;
                open.Show(slot);
                return;
            }
            if (!DrogozConfig.LoadoutCardsEnabled.Value || !panel || DrogozCardLoadoutStorage.Current == null) return;
            LoadPrefabs();
            if (!rowPrefab || !loadoutButtonPrefab) return;
            // Editing a clone means that closing without saving leaves the stored loadout
            // untouched.
            CardLoadout copy = DrogozCardLoadoutStorage.Current.Clone();
            if (copy == null) return;
            Canvas sourceCanvas = panel.GetComponentInParent<Canvas>();
            if (!sourceCanvas || !sourceCanvas.rootCanvas) return;
            // The holder sits under the root canvas rather than the panel, so its stretched rect
            // covers the whole screen, and SetAsLastSibling draws it above everything already
            // there.
            GameObject holder = NewRect("DrogozCardPicker", sourceCanvas.rootCanvas.transform);
            holder.transform.SetAsLastSibling();
            Stretch((RectTransform)holder.transform, Vector2.zero);
            // Stays inactive while components and children are added, and is activated only after
            // open points at the new picker.
            holder.SetActive(false);
            DrogozCardPicker picker = holder.AddComponent<DrogozCardPicker>();
            picker.panel = panel;
            picker.row = row;
            picker.loadout = copy;
            picker.bodyColor = bodyColor;
            picker.locator = holder.AddComponent<MPEventSystemLocator>();
            picker.key = holder.AddComponent<UILayerKey>();
            // The key puts this picker's buttons on the shared high-priority layer; fresh
            // UnityEvents give the key begin and end callbacks without any listeners.
            picker.key.layer = layer;
            picker.key.onBeginRepresentTopLayer = new UnityEvent();
            picker.key.onEndRepresentTopLayer = new UnityEvent();
            picker.Build();
            open = picker;
            holder.SetActive(true);
            picker.Show(slot);
        }

        /// <summary>
        /// Loads each shared asset only while its static field is null or destroyed, so later opens
        /// reuse them. The Addressables loads block through WaitForCompletion, so every asset is
        /// ready when this returns.
        /// </summary>
        private static void LoadPrefabs()
        {
            if (!layer)
            {
                layer = ScriptableObject.CreateInstance<UILayer>();
                layer.priority = 1000;
            }
            if (!rowPrefab)
                rowPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/Row");
            if (!loadoutButtonPrefab)
                loadoutButtonPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/LoadoutButton");
            if (!editIcon)
                editIcon = LegacyResourcesAPI.Load<Sprite>("Textures/MiscIcons/texEditIcon");
            if (!menuButtonPrefab)
                menuButtonPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_UI.NakedButton_prefab).WaitForCompletion();
            if (!plateSprite)
                plateSprite = Addressables.LoadAssetAsync<Sprite>(GameAssetPathsBetter.RoR2_Base_UI.texUIPopupRect_png_texUIPopupRect_).WaitForCompletion();
        }

        /// <summary>
        /// Builds the column from top to bottom: header, validation text, slot buttons, rank
        /// controls, card grid and close button. Refresh fills in the live values later, and
        /// WireNavigation runs last because it links buttons that must all exist by then.
        /// </summary>
        private void Build()
        {
            // The full-screen dimmer is itself a button, so a click outside the column closes
            // without saving. Its navigation is None so gamepad selection never lands on it. It
            // sits behind the column rather than above it, so a click inside the column never
            // bubbles up to it.
            GameObject dimmer = NewRect("Dimmer", transform);
            Stretch((RectTransform)dimmer.transform, Vector2.zero);
            Image overlay = dimmer.AddComponent<Image>();
            overlay.color = new Color(0f, 0f, 0f, .5f);
            Button overlayButton = dimmer.AddComponent<Button>();
            overlayButton.targetGraphic = overlay;
            overlayButton.transition = Selectable.Transition.None;
            overlayButton.onClick = new Button.ButtonClickedEvent();
            overlayButton.onClick.AddListener(Close);
            Navigation overlayNavigation = overlayButton.navigation;
            overlayNavigation.mode = Navigation.Mode.None;
            overlayButton.navigation = overlayNavigation;

            // Centred at a fixed width of 1240; the ContentSizeFitter sets its height to the
            // summed preferred heights of the rows.
            GameObject column = NewRect("Column", transform);
            RectTransform panelRect = (RectTransform)column.transform;
            panelRect.anchorMin = new Vector2(.5f, .5f);
            panelRect.anchorMax = new Vector2(.5f, .5f);
            panelRect.pivot = new Vector2(.5f, .5f);
            panelRect.sizeDelta = new Vector2(1240f, 0f);
            panelRect.anchoredPosition = Vector2.zero;
            VerticalLayoutGroup vertical = column.AddComponent<VerticalLayoutGroup>();
            vertical.spacing = 10f;
            vertical.childAlignment = TextAnchor.MiddleCenter;
            vertical.childControlWidth = true;
            vertical.childControlHeight = true;
            vertical.childForceExpandWidth = true;
            vertical.childForceExpandHeight = false;
            vertical.padding = new RectOffset(24, 24, 20, 20);
            ContentSizeFitter fitter = column.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // Added after the layout components, but Backing moves itself to the first child and
            // opts out of layout.
            Backing(panelRect);

            // Shows 0 points until the first Refresh writes the real total.
            pointsLabel = Label(panelRect, CardHeader(), 24f, 44f, bodyColor);
            // Placeholder text only; Refresh replaces it with the count of missing cards and
            // points.
            validationLabel = Label(panelRect, "Fill all 5 slots and use 15 / 15 points.", 18f, 28f, new Color(1f, .65f, .25f));
            Label(panelRect, "Equipped slots", 18f, 28f, new Color(.85f, .85f, .85f));
            Transform slotRow = IconRow(panelRect, 140f);
            slotButtons = new HGButton[SlotCount];
            slotRankLabels = new HGTextMeshProUGUI[SlotCount];
            for (int i = 0; i < slotButtons.Length; i++)
            {
                // The loop variable is copied so each lambda keeps its own slot number instead of
                // the loop's final value.
                int slot = i;
                HGButton button = IconButton(slotRow, editIcon, "Empty slot", "Choose a card for slot " + (slot + 1) + ".", () => Show(slot));
                button.gameObject.name = "Equipped Slot " + (slot + 1);
                button.GetComponent<LayoutElement>().preferredWidth = 104f;
                button.GetComponent<LayoutElement>().preferredHeight = 104f;
                // Slot number pinned to the top edge of the button; the rank label below is pinned
                // to the bottom edge and rewritten by Refresh.
                OverlayLabel(button.transform, (slot + 1).ToString(), 16f, 20f, TextAlignmentOptions.Top, new Color(.9f, .9f, .9f), true).text = (slot + 1).ToString();
                slotRankLabels[slot] = OverlayLabel(button.transform, "R0", 18f, 24f, TextAlignmentOptions.Bottom, bodyColor, false);
                slotButtons[slot] = button;
            }

            Rule(panelRect);
            activeLabel = Label(panelRect, "Slot 1", 20f, 26f, bodyColor);
            Transform rankRow = IconRow(panelRect, 48f);
            // Lowering from rank 1 reaches 0, which ChangeRank turns into a clear.
            minusButton = TextButton(rankRow, "Minus", 110f, () => ChangeRank(-1), "Decrease rank", "Lower the rank by one. Rank one clears the slot.");
            rankLabel = Label(rankRow, "R0", 22f, 48f, bodyColor);
            rankLabel.alignment = TextAlignmentOptions.Center;
            rankLabel.GetComponent<LayoutElement>().preferredWidth = 120f;
            plusButton = TextButton(rankRow, "Plus", 100f, () => ChangeRank(1), "Increase rank", "Raise the rank by one, up to rank " + MaxRank + ".");
            clearButton = TextButton(rankRow, "Clear", 150f, ClearActiveSlot, "Clear slot", "Remove the card from this slot.");
            BuildCatalog(panelRect);
            Transform actionRow = IconRow(panelRect, 48f);
            // Refresh relabels this Save or Close depending on whether the loadout is complete,
            // and CloseOrSave performs the matching action.
            closeButton = TextButton(actionRow, "Close", 200f, CloseOrSave, "Close", "Close without saving or save a valid loadout.");
            WireNavigation();
        }

        /// <summary>
        /// Lays out every catalog card in an 8-column grid of 128-unit cells (8 × 128 + 7 × 8 =
        /// 1080 units wide). It also fills catalogRows with the same layout, which WireNavigation
        /// needs for vertical moves.
        /// </summary>
        private void BuildCatalog(Transform column)
        {
            Label(column, "Available cards", 18f, 30f, new Color(.85f, .85f, .85f));
            GameObject grid = NewRect("Cards", column);
            LayoutElement gridElement = grid.AddComponent<LayoutElement>();
            gridElement.minHeight = CatalogHeight;
            gridElement.preferredHeight = CatalogHeight;
            gridElement.flexibleHeight = 0f;
            GridLayoutGroup layout = grid.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(128f, 128f);
            layout.spacing = new Vector2(8f, 8f);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = CatalogColumns;
            layout.startCorner = GridLayoutGroup.Corner.UpperLeft;
            layout.startAxis = GridLayoutGroup.Axis.Horizontal;
            layout.childAlignment = TextAnchor.UpperCenter;

            CardDefinition[] cards = DrogozCardCatalog.Cards;
            if (cards != null)
            {
                for (int i = 0; i < cards.Length; i++)
                {
                    CardDefinition card = cards[i];
                    // Skipped cards take no grid cell and no navigation slot, so the indexes below
                    // count only valid cards.
                    if (card == null || string.IsNullOrEmpty(card.Id)) continue;
                    // The row is computed before the entry is added. For example, the tenth valid
                    // card sees entries.Count = 9, and 9 / 8 = 1, so it goes in the second row.
                    int rowIndex = entries.Count / CatalogColumns;
                    while (catalogRows.Count <= rowIndex)
                        catalogRows.Add(new List<Entry>());
                    // Cards without an icon show the edit icon instead.
                    HGButton button = IconButton(grid.transform, card.Icon ? card.Icon : editIcon, card.Name, card.Description, () => Pick(card.Id));
                    button.gameObject.name = "Card: " + card.Name;
                    LayoutElement element = button.GetComponent<LayoutElement>();
                    if (!element) element = button.gameObject.AddComponent<LayoutElement>();
                    element.minWidth = 0f;
                    element.minHeight = 0f;
                    element.preferredWidth = 128f;
                    element.preferredHeight = 128f;
                    OverlayLabel(button.transform, card.Name, 14f, 30f, TextAlignmentOptions.Bottom, Color.white, false);
                    Entry entry = new Entry { Card = card, Button = button };
                    entries.Add(entry);
                    catalogRows[rowIndex].Add(entry);
                }
            }
            // An empty catalog shows a message instead. Navigation then sends the action buttons
            // down to the close button.
            if (entries.Count == 0)
                Label(grid.transform, "No loadout cards are available.", 18f, 40f, Color.white);
        }

        /// <summary>
        /// Clones the game's loadout button for its look. The prefab's click event is replaced by a
        /// new one holding only onClick, and requiredTopLayer makes the button react only while
        /// this picker's layer is on top.
        /// </summary>
        private HGButton IconButton(Transform parent, Sprite icon, string title, string description, UnityAction onClick)
        {
            HGButton button = Instantiate(loadoutButtonPrefab, parent).GetComponent<HGButton>();
            if (!button) button = button.gameObject.AddComponent<HGButton>();
            if (!button.GetComponent<LayoutElement>()) button.gameObject.AddComponent<LayoutElement>();
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(onClick);
            button.updateTextOnHover = false;
            button.requiredTopLayer = key;
            button.disableGamepadClick = false;
            button.disablePointerClick = false;
            button.interactable = true;
            SetIcon(button, icon);
            SetTooltip(button, title, description, bodyColor);
            return button;
        }

        /// <summary>
        /// Uses the plain menu button when it loaded, otherwise the loadout button prefab. The
        /// height is always 48, and the width comes from the caller.
        /// </summary>
        private MPButton TextButton(Transform parent, string text, float width, UnityAction onClick, string tooltipTitle, string tooltipBody)
        {
            GameObject buttonObject = Instantiate(menuButtonPrefab ? menuButtonPrefab : loadoutButtonPrefab, parent);
            buttonObject.name = text;
            MPButton button = buttonObject.GetComponent<MPButton>();
            if (!button) button = buttonObject.AddComponent<MPButton>();
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(onClick);
            button.requiredTopLayer = key;
            button.disableGamepadClick = false;
            button.disablePointerClick = false;
            button.interactable = true;
            LayoutElement element = buttonObject.GetComponent<LayoutElement>();
            if (!element) element = buttonObject.AddComponent<LayoutElement>();
            element.preferredWidth = width;
            element.preferredHeight = 48f;
            SetButtonText(buttonObject, text);
            SetTooltip(button, tooltipTitle, tooltipBody, bodyColor);
            return button;
        }

        /// <summary>
        /// Removes the language controllers so the literal text set here stays. It writes the text
        /// into every label on the button and creates a centred label only when the prefab has
        /// none.
        /// </summary>
        private static void SetButtonText(GameObject buttonObject, string text)
        {
            foreach (LanguageTextMeshController controller in buttonObject.GetComponentsInChildren<LanguageTextMeshController>(true))
            {
                controller.enabled = false;
                Destroy(controller);
            }
            HGTextMeshProUGUI[] labels = buttonObject.GetComponentsInChildren<HGTextMeshProUGUI>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].text = text;
                labels[i].raycastTarget = false;
            }
            if (labels.Length > 0) return;
            HGTextMeshProUGUI label = new GameObject("Text", typeof(RectTransform)).AddComponent<HGTextMeshProUGUI>();
            label.transform.SetParent(buttonObject.transform, false);
            Stretch(label.rectTransform, Vector2.zero);
            label.text = text;
            label.fontSize = 20f;
            label.alignment = TextAlignmentOptions.Center;
            label.color = Color.white;
            label.raycastTarget = false;
        }

        /// <summary>
        /// Clones the row prefab's SlotLabel when present, so the text matches the game's label
        /// style; otherwise it builds a bare label.
        /// </summary>
        private HGTextMeshProUGUI Label(Transform parent, string text, float size, float height, Color color)
        {
            Transform template = rowPrefab.transform.Find("SlotLabel");
            GameObject holder = template
                ? Instantiate(template.gameObject, parent, false)
                : new GameObject("Label", typeof(RectTransform));
            if (!template)
            {
                holder.transform.SetParent(parent, false);
                holder.AddComponent<HGTextMeshProUGUI>();
            }
            holder.name = "Label";
            Stretch((RectTransform)holder.transform, Vector2.zero);
            HGTextMeshProUGUI label = holder.GetComponent<HGTextMeshProUGUI>();
            MakePlainText(label);
            label.text = text;
            label.fontSize = size;
            label.alignment = TextAlignmentOptions.Center;
            label.color = color;
            label.margin = Vector4.zero;
            label.raycastTarget = false;
            // The cloned fitter is removed so the LayoutElement heights below decide the label's
            // size inside layout groups.
            ContentSizeFitter fitter = holder.GetComponent<ContentSizeFitter>();
            if (fitter) Destroy(fitter);
            LayoutElement element = holder.GetComponent<LayoutElement>();
            if (!element) element = holder.AddComponent<LayoutElement>();
            element.minHeight = height;
            element.preferredHeight = height;
            element.flexibleHeight = 0f;
            return label;
        }

        /// <summary>
        /// Pins a label to the top or bottom edge of a button instead of letting it fill the
        /// button.
        /// </summary>
        private HGTextMeshProUGUI OverlayLabel(Transform parent, string text, float size, float height, TextAlignmentOptions alignment, Color color, bool top)
        {
            HGTextMeshProUGUI label = Label(parent, text, size, height, color);
            RectTransform rect = label.rectTransform;
            rect.anchorMin = top ? new Vector2(0f, 1f) : new Vector2(0f, 0f);
            rect.anchorMax = top ? new Vector2(1f, 1f) : new Vector2(1f, 0f);
            rect.pivot = top ? new Vector2(.5f, 1f) : new Vector2(.5f, 0f);
            rect.anchoredPosition = top ? new Vector2(0f, -2f) : new Vector2(0f, 2f);
            // A width delta of -8 insets the label 4 units from each side; the height stays fixed.
            rect.sizeDelta = new Vector2(-8f, height);
            label.alignment = alignment;
            return label;
        }

        /// <summary>
        /// Children keep their own preferred widths and are centred, so buttons of different widths
        /// in one row don't stretch.
        /// </summary>
        private static Transform IconRow(Transform parent, float height)
        {
            GameObject row = NewRect("Row", parent);
            HorizontalLayoutGroup layout = row.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 10f;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            row.AddComponent<LayoutElement>().preferredHeight = height;
            return row.transform;
        }

        /// <summary>
        /// Fills the column behind every row with a flat panel, plus a sliced border when the plate
        /// sprite loaded.
        /// </summary>
        private void Backing(Transform column)
        {
            GameObject backing = NewRect("Backing", column);
            // As the first child it draws beneath every other row of the column.
            backing.transform.SetAsFirstSibling();
            Stretch((RectTransform)backing.transform, Vector2.zero);
            Image image = backing.AddComponent<Image>();
            image.color = new Color(.16f, .17f, .19f, 1f);
            // The backing takes the clicks that land in the column's gaps, so they don't fall
            // through to the dimmer.
            image.raycastTarget = true;
            // Ignored by the vertical layout, so it neither takes a row nor adds spacing, while
            // Stretch still sizes it to the column.
            backing.AddComponent<LayoutElement>().ignoreLayout = true;
            if (!plateSprite) return;
            GameObject edge = NewRect("Edge", backing.transform);
            Stretch((RectTransform)edge.transform, Vector2.zero);
            Image edgeImage = edge.AddComponent<Image>();
            edgeImage.sprite = plateSprite;
            edgeImage.type = Image.Type.Sliced;
            edgeImage.color = new Color(.6f, .6f, .65f, 1f);
            edgeImage.raycastTarget = false;
        }

        /// <summary>
        /// A 2-unit divider line; the vertical layout sets its width.
        /// </summary>
        private static void Rule(Transform parent)
        {
            GameObject rule = NewRect("Rule", parent);
            Image image = rule.AddComponent<Image>();
            image.color = new Color(.6f, .6f, .65f, .5f);
            image.raycastTarget = false;
            rule.AddComponent<LayoutElement>().preferredHeight = 2f;
        }

        private RectTransform TakeFrame()
        {
            Transform frame = rowPrefab.transform.Find("ButtonSelectionHighlight, Checkbox");
            if (!frame) return null;
            GameObject copy = Instantiate(frame.gameObject);
            copy.name = "Selection Frame";
            copy.SetActive(false);
            return (RectTransform)copy.transform;
        }

        /// <summary>
        /// Sets explicit gamepad links for every control. Rows wrap left and right, and up or down
        /// moves to the nearest item in the adjacent row by column index.
        /// </summary>
        private void WireNavigation()
        {
            for (int i = 0; i < slotButtons.Length; i++)
                SetNavigation(slotButtons[i], slotButtons[(i + slotButtons.Length - 1) % slotButtons.Length], slotButtons[(i + 1) % slotButtons.Length], null, minusButton);

            MPButton[] actions = { minusButton, plusButton, clearButton };
            for (int i = 0; i < actions.Length; i++)
            {
                // Minus, plus and clear go down to catalog entries 0, 1 and 2 (clamped when fewer
                // exist), or to the close button when the catalog is empty.
                Selectable down = entries.Count > 0 ? entries[Mathf.Min(i, entries.Count - 1)].Button : closeButton;
                SetNavigation(actions[i], actions[(i + actions.Length - 1) % actions.Length], actions[(i + 1) % actions.Length],
                    slotButtons[Mathf.Min(i, slotButtons.Length - 1)], down);
            }

            for (int rowIndex = 0; rowIndex < catalogRows.Count; rowIndex++)
            {
                List<Entry> rowEntries = catalogRows[rowIndex];
                for (int columnIndex = 0; columnIndex < rowEntries.Count; columnIndex++)
                {
                    // The first catalog row goes up to the action buttons; columns 3 to 8 all
                    // clamp to the clear button.
                    Selectable up = rowIndex > 0
                        ? catalogRows[rowIndex - 1][Mathf.Min(columnIndex, catalogRows[rowIndex - 1].Count - 1)].Button
                        : actions[Mathf.Min(columnIndex, actions.Length - 1)];
                    // Clamping handles a shorter last row: with 10 cards, column 5 of the first
                    // row goes down to the last card of the second row. The last row goes down to
                    // the close button.
                    Selectable down = rowIndex + 1 < catalogRows.Count
                        ? catalogRows[rowIndex + 1][Mathf.Min(columnIndex, catalogRows[rowIndex + 1].Count - 1)].Button
                        : closeButton;
                    // Left and right wrap within the card's own grid row.
                    SetNavigation(rowEntries[columnIndex].Button,
                        rowEntries[(columnIndex + rowEntries.Count - 1) % rowEntries.Count].Button,
                        rowEntries[(columnIndex + 1) % rowEntries.Count].Button, up, down);
                }
            }

            // Close goes up to the last card, or to minus without cards; left and right both lead
            // to clear.
            Selectable catalogUp = entries.Count > 0 ? entries[entries.Count - 1].Button : minusButton;
            SetNavigation(closeButton, clearButton, clearButton, catalogUp, null);
        }

        /// <summary>
        /// Starts from a default Navigation, so any null direction means no move that way.
        /// </summary>
        private static void SetNavigation(Selectable selectable, Selectable left, Selectable right, Selectable up, Selectable down)
        {
            Navigation navigation = default;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = left;
            navigation.selectOnRight = right;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;
            selectable.navigation = navigation;
        }

        /// <summary>
        /// Makes a slot active and redraws. On gamepad it moves selection to the active slot's card
        /// in the catalog, or to the slot button when the slot is empty.
        /// </summary>
        public void Show(int slot)
        {
            active = Mathf.Clamp(slot, 0, SlotCount - 1);
            Refresh();
            MPEventSystem eventSystem = locator ? locator.eventSystem : null;
            if (eventSystem == null || eventSystem.currentInputSource != MPEventSystem.InputSource.Gamepad) return;
            Entry selected = FindEntry(ActiveCardId());
            GameObject target = selected != null ? selected.Button.gameObject : slotButtons[active].gameObject;
            eventSystem.SetSelectedObject(target);
        }

        /// <summary>
        /// Picking a card that sits in another slot jumps to that slot instead of moving the card.
        /// A new card enters the active slot at rank 1, replacing any card already there.
        /// </summary>
        private void Pick(string cardId)
        {
            if (string.IsNullOrEmpty(cardId)) return;
            for (int i = 0; i < SlotCount; i++)
                if (loadout.Slots[i].CardId == cardId && i != active) { Show(i); return; }
            // Any other rank here means the card is in the active slot already, so only a redraw
            // happens.
            if (loadout.GetRank(cardId) > 0) { Refresh(); return; }
            // For example, with 15 points used and the active slot at rank 3, a new card costs 15
            // - 3 + 1 = 13, so it is accepted.
            if (CanReplaceWith(cardId, 1))
            {
                loadout.SetSlot(active, cardId, 1);
                Changed();
            }
        }

        /// <summary>
        /// Moves the active rank within 0..MaxRank. For example, rank 1 with delta -1 clamps to 0
        /// and clears the slot. Rank 5 with delta +1 stays 5, and the method returns without
        /// changes.
        /// </summary>
        private void ChangeRank(int delta)
        {
            int rank = Mathf.Clamp(ActiveRank() + delta, 0, MaxRank);
            if (rank == ActiveRank()) return;
            if (rank == 0) { ClearActiveSlot(); return; }
            string cardId = ActiveCardId();
            // Raising an empty slot stops here, because only Pick can place a card.
            if (string.IsNullOrEmpty(cardId) || !CanReplaceWith(cardId, rank)) return;
            loadout.SetSlot(active, cardId, rank);
            Changed();
        }

        /// <summary>
        /// Skips the change and redraw when the slot already has no card and no rank.
        /// </summary>
        private void ClearActiveSlot()
        {
            CardSlot slot = loadout.Slots[active];
            if (string.IsNullOrEmpty(slot.CardId) && slot.Rank == 0) return;
            loadout.ClearSlot(active);
            Changed();
        }

        /// <summary>
        /// Checks a proposed card and rank for the active slot: rank in range, card not used in
        /// another slot, and new total within the budget.
        /// </summary>
        private bool CanReplaceWith(string cardId, int rank)
        {
            if (rank < 1 || rank > MaxRank || string.IsNullOrEmpty(cardId)) return false;
            CardSlot previous = loadout.Slots[active];
            for (int i = 0; i < loadout.Slots.Length; i++)
                if (i != active && loadout.Slots[i].CardId == cardId) return false;
            // The active slot's old rank is swapped for the new one. For example, with a total of
            // 15 and the active slot at 2, raising it to 3 gives 15 - 2 + 3 = 16, which is
            // refused.
            int total = loadout.TotalPoints() - Mathf.Max(0, previous.Rank) + rank;
            return total <= PointBudget;
        }

        private string ActiveCardId()
        {
            return loadout.Slots[active].CardId;
        }

        /// <summary>
        /// Returns 0 for a slot with no card, whatever rank it stores.
        /// </summary>
        private int ActiveRank()
        {
            CardSlot slot = loadout.Slots[active];
            return !string.IsNullOrEmpty(slot.CardId) ? Mathf.Clamp(slot.Rank, 0, MaxRank) : 0;
        }

        /// <summary>
        /// Every edit ends here, so the picker and the calling row always show the same unsaved
        /// state.
        /// </summary>
        private void Changed()
        {
            Refresh();
            if (row) row.Refresh(loadout);
        }

        /// <summary>
        /// Redraws all live values from the clone: header, active slot, per-slot icons and
        /// tooltips, catalog highlights, button states and validation text.
        /// </summary>
        private void Refresh()
        {
            // Does nothing until Build has created the controls.
            if (slotButtons == null) return;
            string activeId = ActiveCardId();
            int activeRank = ActiveRank();
            CardDefinition activeCard = FindCard(activeId);
            pointsLabel.text = CardHeader(loadout.TotalPoints());
            activeLabel.text = "Slot " + (active + 1) + " - " + (activeCard != null ? activeCard.Name : "Empty");
            rankLabel.text = "R" + activeRank;
            for (int i = 0; i < slotButtons.Length; i++)
            {
                CardSlot slot = loadout.Slots[i];
                string slotId = slot.CardId;
                // A slot holding a card shows at least R1 even if its stored rank is 0.
                int rank = string.IsNullOrEmpty(slotId) ? 0 : Mathf.Clamp(slot.Rank, 1, MaxRank);
                CardDefinition card = FindCard(slotId);
                bool isActiveSlot = i == active;
                SetIcon(slotButtons[i], card != null && card.Icon != null ? card.Icon : editIcon);
                SetTooltip(slotButtons[i], card != null ? card.Name : "Empty slot",
                    card != null ? card.Description + "\nRank " + rank + " of " + MaxRank + "." : "Choose a card for slot " + (i + 1) + ".", bodyColor);
                // Empty slots show "+" instead of a rank.
                slotRankLabels[i].text = rank > 0 ? "R" + rank : "+";
                LayoutElement layout = slotButtons[i].GetComponent<LayoutElement>();
                layout.preferredWidth = 112f;
                layout.preferredHeight = 112f;
                // Lowers the colour multiplier to mark slots that are not being edited.
                Dim(slotButtons[i], isActiveSlot ? 1f : .65f);
            }
            for (int i = 0; i < entries.Count; i++)
            {
                // Only the active slot's card keeps full brightness in the grid.
                bool selected = entries[i].Card.Id == activeId;
                Dim(entries[i].Button, selected ? 1f : .55f);
            }
            minusButton.interactable = activeRank > 0;
            // Plus needs a card in the slot, a rank below 5 and room in the budget for one more
            // point.
            plusButton.interactable = activeRank > 0 && activeRank < MaxRank && CanReplaceWith(activeId, activeRank + 1);
            // Clear stays usable when the slot still holds an id, even if its rank reads 0.
            clearButton.interactable = activeRank > 0 || !string.IsNullOrEmpty(activeId);
            closeButton.interactable = true;
            // The same button label and tooltip switch between Save and Close on every redraw.
            SetButtonText(closeButton.gameObject, loadout.IsComplete() ? "Save" : "Close");
            SetTooltip(closeButton, loadout.IsComplete() ? "Save" : "Close", loadout.IsComplete() ? "Save this complete loadout and close the picker." : "Close without saving. Fill all five slots and use exactly 15 points to save.", bodyColor);
            int filled = 0;
            for (int i = 0; i < loadout.Slots.Length; i++)
                if (!string.IsNullOrEmpty(loadout.Slots[i].CardId) && loadout.Slots[i].Rank > 0) filled++;
            // A slot counts as filled only with both an id and a positive rank. For example, 3
            // filled slots using 9 points give "Needs 2 card(s) and 6 point(s)."
            int missingSlots = Mathf.Max(0, SlotCount - filled);
            int missingPoints = Mathf.Max(0, PointBudget - loadout.TotalPoints());
            validationLabel.text = loadout.IsComplete() ? "Loadout valid. Press Save." : "Needs " + missingSlots + " card(s) and " + missingPoints + " point(s).";
            SetTooltip(plusButton, "Increase rank", plusButton.interactable ? "Raise the rank by one." : "The rank or point limit has been reached.", bodyColor);
        }

        /// <summary>
        /// Called without an argument during Build, so the header reads 0 until Refresh runs.
        /// </summary>
        private static string CardHeader(int points = 0)
        {
            return "Loadout Cards    " + points + " / " + PointBudget + " points";
        }

        /// <summary>
        /// Searches only the built buttons, so a card skipped in BuildCatalog has no entry here.
        /// </summary>
        private Entry FindEntry(string cardId)
        {
            if (string.IsNullOrEmpty(cardId)) return null;
            for (int i = 0; i < entries.Count; i++)
                if (entries[i].Card.Id == cardId) return entries[i];
            return null;
        }

        /// <summary>
        /// Searches the catalog itself, so a slot can show a card's name and icon even without a
        /// grid entry.
        /// </summary>
        private static CardDefinition FindCard(string cardId)
        {
            if (string.IsNullOrEmpty(cardId) || DrogozCardCatalog.Cards == null) return null;
            for (int i = 0; i < DrogozCardCatalog.Cards.Length; i++)
            {
                CardDefinition card = DrogozCardCatalog.Cards[i];
                if (card != null && card.Id == cardId) return card;
            }
            return null;
        }

        /// <summary>
        /// Changes the tint multiplier only; the button stays interactable.
        /// </summary>
        private static void Dim(Selectable button, float multiplier)
        {
            ColorBlock colors = button.colors;
            colors.colorMultiplier = multiplier;
            button.colors = colors;
        }

        private void Park(RectTransform frame, HGButton button)
        {
            if (!frame) return;
            if (!button)
            {
                frame.gameObject.SetActive(false);
                return;
            }
            frame.SetParent(button.transform, false);
            frame.SetAsFirstSibling();
            frame.anchorMin = Vector2.zero;
            frame.anchorMax = Vector2.one;
            frame.offsetMin = new Vector2(4f, 4f);
            frame.offsetMax = new Vector2(-4f, -4f);
            foreach (Graphic graphic in frame.GetComponentsInChildren<Graphic>(true))
            {
                graphic.raycastTarget = false;
                graphic.color = bodyColor;
            }
            frame.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only buttons whose target graphic is an Image get the icon; aspect is preserved so
        /// non-square icons are not stretched.
        /// </summary>
        private static void SetIcon(Selectable button, Sprite icon)
        {
            Image image = button.targetGraphic as Image;
            if (!image) return;
            image.sprite = icon;
            image.preserveAspect = true;
        }

        /// <summary>
        /// Reuses an existing TooltipProvider, so repeated Refresh calls overwrite the text instead
        /// of stacking components.
        /// </summary>
        private static void SetTooltip(Selectable button, string title, string description, Color color)
        {
            TooltipProvider provider = button.GetComponent<TooltipProvider>();
            if (!provider) provider = button.gameObject.AddComponent<TooltipProvider>();
            provider.titleColor = color;
            provider.overrideTitleText = title;
            provider.overrideBodyText = description;
        }

        /// <summary>
        /// SetParent with false keeps local values, so the new rect takes its size from the
        /// parent's space.
        /// </summary>
        private static GameObject NewRect(string name, Transform parent)
        {
            GameObject rectObject = new GameObject(name, typeof(RectTransform));
            rectObject.transform.SetParent(parent, false);
            return rectObject;
        }

        /// <summary>
        /// Anchors to all four corners and applies the same offset vector to both corners.
        /// </summary>
        private static void Stretch(RectTransform rect, Vector2 offsets)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = offsets;
            rect.offsetMax = offsets;
        }

        /// <summary>
        /// Destroying the language controllers keeps the literal text on the label instead of text
        /// driven by a language token.
        /// </summary>
        private static void MakePlainText(HGTextMeshProUGUI label)
        {
            foreach (LanguageTextMeshController controller in label.GetComponentsInChildren<LanguageTextMeshController>(true))
            {
                controller.enabled = false;
                Destroy(controller);
            }
        }

        /// <summary>
        /// The cancel input closes without saving, but only while this picker's layer is on top.
        /// </summary>
        private void Update()
        {
            MPEventSystem eventSystem = locator ? locator.eventSystem : null;
            if (eventSystem != null && eventSystem.player != null && key && key.representsTopLayer && eventSystem.player.GetButtonDown("UICancel"))
                Close();
        }

        /// <summary>
        /// Saves when the clone is complete; otherwise it discards edits, matching the button's
        /// current label.
        /// </summary>
        private void CloseOrSave()
        {
            if (loadout != null && loadout.IsComplete()) SaveAndClose();
            else Close();
        }

        /// <summary>
        /// Discards the clone. The row is redrawn from the stored loadout, so any edits it showed
        /// are undone.
        /// </summary>
        public void Close()
        {
            if (closing) return;
            closing = true;
            if (row) row.Refresh(DrogozCardLoadoutStorage.Current);
            if (open == this) open = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Checks completeness again before writing, so an incomplete clone never replaces the
        /// stored loadout.
        /// </summary>
        private void SaveAndClose()
        {
            if (closing || loadout == null || !loadout.IsComplete()) return;
            closing = true;
            // The clone becomes the stored instance itself, and Save runs on it.
            DrogozCardLoadoutStorage.Current = loadout;
            DrogozCardLoadoutStorage.Current.Save();
            if (row) row.Refresh(DrogozCardLoadoutStorage.Current);
            if (open == this) open = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Clears the static reference when the object is destroyed some other way, so the next
        /// Open builds a fresh picker.
        /// </summary>
        private void OnDestroy()
        {
            if (open == this) open = null;
        }

        /// <summary>
        /// Catalog buttons in grid order; Refresh, FindEntry and WireNavigation index into it.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// The same entries split into grid rows of up to 8, used only for vertical navigation.
        /// </summary>
        private readonly List<List<Entry>> catalogRows = new List<List<Entry>>();

        /// <summary>
        /// Pairs a catalog card with the button built for it.
        /// </summary>
        private class Entry
        {
            public CardDefinition Card;
            public HGButton Button;
        }
    }
}
