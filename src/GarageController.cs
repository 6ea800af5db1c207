/*
 * Drives the garage screen: it steps through car definitions, spawns the chosen model under a
 * rotating display, and lets the player paint and decorate it. Start finds the UI controls by
 * checking which of their persistent listeners point back at this component, then fills them from
 * the user's saved customization. Each edit handler writes into the shared CarCustomization, saves
 * the user, and asks the CustomizationHandler on the displayed model to reapply paint or decals.
 * Store purchase and upgrade events update the lock overlay, the stat sliders and the user's CTS
 * value.
 */
using System;
using System.Collections;
using UnityEngine;
using Soomla.Store;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MELDENEX;
using MELDENEX.UI;

namespace MELDENEX
{
    public class GarageController : MonoBehaviour
    {
        public CarDefinitionsDatabase m_db;
        public CarUpgradesDatabase m_upgrades;

        public ColorDatasource m_colors;
        public SkinDatasource m_skins;
        public FontDatasource m_fonts;
        public StickersDatasource m_stickers;

        public SliderAnimator m_speedSlider;
        public SliderAnimator m_accelerationSlider;
        public SliderAnimator m_engineSlider;
        public SliderAnimator m_suspensionsSlider;

        public Transform m_carDisplay;
        public float m_displayRotationRate;
        public float m_rotationDragFactor;

        public Text m_carName;
        public GameObject m_lock;
        public Image m_lockBG;
        public Image m_lockImage;
        public Text m_lockText;
        public Sprite m_lockedLevelBGSprite;
        public Sprite m_lockedNotOwnedBGSprite;
        public Sprite m_lockedLevelSprite;
        public Sprite m_lockedNotOwnedSprite;
        public Color m_lockedLevelColor;
        public Color m_lockedNotOwnedColor;

        /// <summary>
        /// The model instance currently under m_carDisplay; UpdateDisplay destroys and replaces it
        /// on every car change.
        /// </summary>
        GameObject m_currentlyDisplayed;
        /// <summary>
        /// Index into m_db.m_models of the car being shown, which may be a locked car that is not
        /// the user's selected car.
        /// </summary>
        int m_selectionIndex;
        /// <summary>
        /// When true, Update spins the display each frame; a drag clears it and EndCarDrag sets it
        /// again after a delay.
        /// </summary>
        bool m_rotateCar;
        /// <summary>
        /// Pending delayed resume started by EndCarDrag, kept so a new drag can cancel it before it
        /// fires.
        /// </summary>
        IEnumerator m_resumeRotation;
        CarDefinition m_currentDefinition;
        /// <summary>
        /// Component added to the displayed model; it stays null until the first UpdateDisplay,
        /// which is why the edit handlers return early on null.
        /// </summary>
        CustomizationHandler m_handler;
        CarCustomization m_customization;
        /// <summary>
        /// These graphics are the swatches of the buttons found in Start, so they stay null if no
        /// button targets the matching Open method.
        /// </summary>
        Graphic m_color1;
        Graphic m_color2;
        Graphic m_color3;
        Graphic m_numberColor;
        Graphic m_teamNameColor;
        /// <summary>
        /// The number input field, found in Start; OnNumberEndChange writes the formatted number
        /// back into it.
        /// </summary>
        InputField m_number;

        public GameObject m_colorPicker;
        /// <summary>
        /// Both picker parts are looked up lazily on the first OpenColorPicker and cached through
        /// the null-coalescing assignments there.
        /// </summary>
        Text m_colorPickerTitle;
        Collection m_colorPickerCollection;
        /// <summary>
        /// Last colour picked in the open picker, used by ColorsSorted to put the selection back on
        /// the same colour after the list is reordered.
        /// </summary>
        Color m_selectedColor;

        public UpgradeButton[] m_upgradeButtons;
        public CarUpgradesDatabase m_allUpgrades;

        public CarUpgrades m_accelerationUpgrades;
        public CarUpgrades m_speedUpgrades;
        public CarUpgrades m_engineUpgrades;
        public CarUpgrades m_suspensionsUpgrades;


        /// <summary>
        /// Walks the sequence in order and returns the position of the first item that matches, or
        /// -1 if none does or the sequence is empty; for example a match on the third item returns
        /// 2.
        /// </summary>
        static int GetIndex(System.Collections.IEnumerable enumerable, Func<object, bool> predicate)
        {
            int i = -1;
            foreach (var item in enumerable)
            {
                ++i;
                if (predicate(item))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Each lookup casts the datasource items to their wrapper type and compares the wrapped
        /// colour or id, so the result is the position that a Collection's selectedIndex expects.
        /// </summary>
        int GetColorIndex(Color c) { return GetIndex(m_colors, o => ((CustomizationElementWrapper<Color>)o).m_item == c); }
        int GetFontIndex(Guid fontId) { return GetIndex(m_fonts, o => ((CustomizationElementWrapper<SkinFont>)o).m_item.m_id == fontId); }
        int GetSkinIndex(Guid skinId) { return GetIndex(m_skins, o => ((CustomizationElementWrapper<SkinPattern>)o).m_item.m_id == skinId); }
        int GetStickersIndex(Guid stickersId) { return GetIndex(m_stickers, o => ((CustomizationElementWrapper<Stickers>)o).m_item.m_id == stickersId); }

        /// <summary>
        /// Subscribes to store and sort events, then gives every owned car (balance above zero) one
        /// of each of its upgrades that the player does not hold yet.
        /// </summary>
        void Awake()
        {
            StoreEvents.OnItemPurchased += ItemPurchased;
            StoreEvents.OnGoodUpgrade += CarUpgraded;
            m_colors.OnColorsSorted += ColorsSorted;
            foreach (var car in m_db.m_models)
            {
                if (VirtualEconomy.GetBalance(car) > 0)
                {
                    foreach (var upgrade in m_upgrades.GetAllUpgradesForCar(car))
                    {
                        if (VirtualEconomy.GetBalance(upgrade) == 0)
                            StoreInventory.GiveItem(upgrade.id, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Each control type is scanned the same way: for every persistent listener whose target is
        /// this component, the method name picks which customization value is copied into the
        /// control, so renaming a handler here stops its control from being filled.
        /// </summary>
        void Start()
        {
            m_customization = User.CurrentUser.carCustomization;

            foreach (var c in GetComponentsInChildren<InputField>(true))
            {
                var ev = c.onValueChange;
                for (int i = 0; i < ev.GetPersistentEventCount(); ++i)
                {
                    if (ev.GetPersistentTarget(i) != this)
                        continue;
                    switch (ev.GetPersistentMethodName(i))
                    {
                        case "OnNumberChange":
                            m_number = c;
                            // The "00" format pads to two digits, so a saved number 7 shows as
                            // "07".
                            c.text = m_customization.m_number.ToString("00");
                            break;
                        case "OnTeamNameChange":
                            c.text = m_customization.m_teamName;
                            break;
                    }
                }
            }

            foreach (var c in GetComponentsInChildren<Button>(true))
            {
                var ev = c.onClick;
                for (int i = 0; i < ev.GetPersistentEventCount(); ++i)
                {

                    if (ev.GetPersistentTarget(i) != this)
                        continue;
                    switch (ev.GetPersistentMethodName(i))
                    {
                        case "OpenColor1":
                            m_color1 = c.targetGraphic;
                            m_color1.color = m_customization.m_color1;
                            break;
                        case "OpenColor2":
                            m_color2 = c.targetGraphic;
                            m_color2.color = m_customization.m_color2;
                            break;
                        case "OpenColor3":
                            m_color3 = c.targetGraphic;
                            m_color3.color = m_customization.m_color3;
                            break;
                        case "OpenNumberColor":
                            m_numberColor = c.targetGraphic;
                            m_numberColor.color = m_customization.m_numberColor;
                            break;
                        case "OpenTeamNameColor":
                            m_teamNameColor = c.targetGraphic;
                            m_teamNameColor.color = m_customization.m_teamNameColor;
                            break;
                    }
                }
            }

            foreach (var c in GetComponentsInChildren<Collection>(true))
            {
                var ev = c.onSelectionChangeItem;
                for (int i = 0; i < ev.GetPersistentEventCount(); ++i)
                {
                    if (ev.GetPersistentTarget(i) != this)
                        continue;
                    switch (ev.GetPersistentMethodName(i))
                    {
                        case "OnNumberFontChange":
                            c.selectedIndex = GetFontIndex(m_customization.m_numberFont);
                            break;
                        case "OnTeamNameFontChange":
                            c.selectedIndex = GetFontIndex(m_customization.m_teamNameFont);
                            break;
                        case "ChangePattern":
                            c.selectedIndex = GetSkinIndex(m_customization.m_pattern);
                            break;
                        case "ChangeStickers":
                            c.selectedIndex = GetStickersIndex(m_customization.m_stickers);
                            break;
                    }
                }
            }

            foreach (var c in GetComponentsInChildren<Toggle>(true))
            {
                var ev = c.onValueChanged;
                for (int i = 0; i < ev.GetPersistentEventCount(); ++i)
                {
                    if (ev.GetPersistentTarget(i) != this)
                        continue;
                    switch (ev.GetPersistentMethodName(i))
                    {
                        case "OnNumberOutline":
                            c.isOn = m_customization.m_numberOutline;
                            break;
                        case "OnTeamNameOutline":
                            c.isOn = m_customization.m_teamNameOutline;
                            break;
                    }
                }
            }

            // Starts on the user's current car; the display starts rotating and the first model is
            // built straight away.
            m_selectionIndex = Array.FindIndex(m_db.m_models, d => d.m_id == User.CurrentUser.car);
            m_currentDefinition = m_db.m_models[m_selectionIndex];
            m_rotateCar = true;
            UpdateDisplay();
        }

        /// <summary>
        /// Removes the same three handlers that Awake added, so the static store events stop
        /// calling into this destroyed component.
        /// </summary>
        void OnDestroy()
        {
            StoreEvents.OnItemPurchased -= ItemPurchased;
            StoreEvents.OnGoodUpgrade -= CarUpgraded;
            m_colors.OnColorsSorted -= ColorsSorted;
        }

        /// <summary>
        /// On re-enable, decals are reapplied with the current player name, but only once a model
        /// and its handler exist.
        /// </summary>
        void OnEnable()
        {
            if (m_handler != null)
            {
                m_handler.ApplyDecals(User.CurrentUser.playerName);
            }
        }

        /// <summary>
        /// Rebuilds the whole preview for m_currentDefinition: old model out, new model in,
        /// customization applied, upgrade buttons pointed at the car, sliders refreshed.
        /// </summary>
        void UpdateDisplay()
        {
            if (m_currentlyDisplayed != null)
            {
                // Stops the delayed decal refresh, which would target the model being destroyed.
                StopCoroutine("UpdateDecals");
                GameObject.Destroy(m_currentlyDisplayed);
            }
            m_carName.text = m_currentDefinition.m_name;
            m_currentlyDisplayed = (GameObject)GameObject.Instantiate(m_currentDefinition.m_model, m_carDisplay.position, m_carDisplay.rotation);
            m_currentlyDisplayed.transform.parent = m_carDisplay;
            // Puts the whole model hierarchy on the "Car" layer and anchors every mesh's
            // light-probe sampling to the model root.
            m_currentlyDisplayed.SetHierarchyLayer(LayerMask.NameToLayer("Car"));
            foreach (var r in m_currentlyDisplayed.GetComponentsInChildren<MeshRenderer>())
            {
                r.useLightProbes = true;
                r.lightProbeAnchor = m_currentlyDisplayed.transform;
            }

            // The handler's databases, target and customization are all set before ApplyAll, which
            // uses the player name for name decals.
            m_handler = m_currentlyDisplayed.AddComponent<CustomizationHandler>();
            m_handler.m_db = m_db;
            m_handler.m_fonts = m_fonts;
            m_handler.m_stickers = m_stickers;
            m_handler.SetTarget(m_currentlyDisplayed, m_currentDefinition);
            m_handler.customization = m_customization;
            m_handler.ApplyAll(User.CurrentUser.playerName);

            Array.ForEach(m_upgradeButtons, (UpgradeButton b) => b.SetCar(m_currentDefinition));

            UpdateSliders();
        }

        /// <summary>
        /// Looks up the upgrade good of the given category for the car being shown and returns its
        /// current level in the store inventory.
        /// </summary>
        int GetUpgradeLevel(CarUpgrades upgrades)
        {
            var upgrade = m_allUpgrades.GetUpgradesForCar(m_currentDefinition, upgrades);
            return StoreInventory.GetGoodUpgradeLevel(upgrade.id);
        }

        /// <summary>
        /// Each slider shows the setup's base level plus the bought upgrade level for the car being
        /// shown.
        /// </summary>
        void UpdateSliders()
        {
            int accel = GetUpgradeLevel(m_accelerationUpgrades);
            int speed = GetUpgradeLevel(m_speedUpgrades);
            int engine = GetUpgradeLevel(m_engineUpgrades);
            int sus = GetUpgradeLevel(m_suspensionsUpgrades);

            var setup = Array.Find(m_db.m_setups, s => s.m_id == m_currentDefinition.m_setup);

            m_speedSlider.value = setup.m_engine.m_speedBaseLevel + speed;
            m_accelerationSlider.value = setup.m_engine.m_performanceBaseLevel + accel;
            m_engineSlider.value = setup.m_engine.m_lifeBaseLevel + engine;
            // Suspension uses the mean of three base levels, for example (3 + 4 + 5) * 0.333 =
            // 3.996, plus the suspension upgrade level.
            m_suspensionsSlider.value = (setup.m_frontSuspension.m_lifeBaseLevel + setup.m_rearSuspension.m_lifeBaseLevel + setup.m_wheels.m_lifeBaseLevel) * 0.333f + sus;
        }

        /// <summary>
        /// Automatic spin scales with frame time, so m_displayRotationRate is degrees per second
        /// around the vertical axis.
        /// </summary>
        void Update()
        {
            if (m_rotateCar)
                m_carDisplay.Rotate(0f, Time.deltaTime * m_displayRotationRate, 0f);
        }

        /// <summary>
        /// Steps back with wrap-around: with 4 models, index 0 becomes -1 and then 3. Only an
        /// unlocked car becomes the user's car; a locked one is just shown.
        /// </summary>
        public void PreviousCar()
        {
            m_selectionIndex -= 1;
            if (m_selectionIndex < 0)
                m_selectionIndex = m_db.m_models.Length - 1;
            m_currentDefinition = m_db.m_models[m_selectionIndex];
            if (!SetLock())
                SelectCar(m_currentDefinition);
            UpdateDisplay();
        }

        public void NextCar()
        {
            // Modulo wraps forward: with 4 models, index 3 becomes (3 + 1) % 4 = 0.
            m_selectionIndex = (m_selectionIndex + 1) % m_db.m_models.Length;
            m_currentDefinition = m_db.m_models[m_selectionIndex];
            if (!SetLock())
                SelectCar(m_currentDefinition);
            UpdateDisplay();
        }

        /// <summary>
        /// A car is locked when the player's level is below its requirement or the player owns none
        /// of it. When both hold, the level-lock sprites, colour and text win; the overlay is shown
        /// only when locked, and the result tells callers whether to select the car.
        /// </summary>
        bool SetLock()
        {
            var car = m_db.m_models[m_selectionIndex];
            bool locked = PlayerLeveling.level < car.m_levelRequired || VirtualEconomy.GetBalance(car) == 0;
            bool levelLocked = PlayerLeveling.level < car.m_levelRequired;
            m_lockBG.sprite = levelLocked ? m_lockedLevelBGSprite : m_lockedNotOwnedBGSprite;
            m_lockText.text = levelLocked ? string.Format("LEVEL {0} REQUIRED", car.m_levelRequired) : "TAP TO UNLOCK";
            m_lockText.color = levelLocked ? m_lockedLevelColor : m_lockedNotOwnedColor;
            m_lockImage.sprite = levelLocked ? m_lockedLevelSprite : m_lockedNotOwnedSprite;
            m_lock.SetActive(locked);
            return locked;
        }

        /// <summary>
        /// Stores the car as the user's choice, recomputes CTS before the save so both go out
        /// together, and logs a selection event only when the car actually changed.
        /// </summary>
        void SelectCar(CarDefinition car)
        {
            var oldCarId = User.CurrentUser.car;
            User.CurrentUser.car = car.m_id;
            UpdateCTS();
            User.CurrentUser.SaveAsync();

            if (car.m_id != oldCarId)
                AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Car").SetEventAction("Select").SetEventLabel(car.displayName));
        }

        /// <summary>
        /// CTS is the sum of four setup base levels plus the four upgrade levels; for example bases
        /// 2, 3, 4, 1 and upgrades 1, 0, 2, 0 give 10 + 3 = 13. The upgrade levels are also written
        /// into the user's upgrades dictionary.
        /// </summary>
        void UpdateCTS()
        {
            // The setup comes from m_currentDefinition, so callers must have set it to the car
            // being scored first.
            var setup = Array.Find(m_db.m_setups, s => s.m_id == m_currentDefinition.m_setup);

            int cts = 
                setup.m_engine.m_lifeBaseLevel +
                setup.m_engine.m_performanceBaseLevel +
                setup.m_engine.m_speedBaseLevel +
                setup.m_wheels.m_lifeBaseLevel;

            var upgrades = User.CurrentUser.upgrades;
            upgrades["acceleration"] = GetUpgradeLevel(m_accelerationUpgrades);
            upgrades["speed"] = GetUpgradeLevel(m_speedUpgrades);
            upgrades["engine"] = GetUpgradeLevel(m_engineUpgrades);
            upgrades["suspensions"] = GetUpgradeLevel(m_suspensionsUpgrades);

            cts += upgrades["acceleration"] + upgrades["speed"] + upgrades["engine"] + upgrades["suspensions"];

            User.CurrentUser.CTS = cts;
        }

        /// <summary>
        /// Opens the buy popup for the car being shown; a completed purchase comes back through
        /// ItemPurchased.
        /// </summary>
        public void UnlockCar()
        {
            BuyPopup.ShowBuyPopup(m_db.m_models[m_selectionIndex]);
        }

        public void ChangePattern(int index)
        {
            if (m_handler == null)
                return;

            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("SkinPattern").SetEventAction("Select").SetEventLabel(index.ToString()));
        }

        /// <summary>
        /// Called with the selected datasource item, which must be a wrapped SkinPattern; it stores
        /// the pattern id, saves, and repaints only the pattern.
        /// </summary>
        public void ChangePattern(object o)
        {
            if (m_handler == null)
                return;

            var pattern = ((CustomizationElementWrapper<SkinPattern>)o).m_item;
            m_customization.m_pattern = pattern.m_id;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyPattern();
        }

        /// <summary>
        /// Shows the picker, sets its title and preselects the current colour, then adds the
        /// tracking listener and the optional per-slot callback. These runtime listeners stay in
        /// place until CloseColorPicker removes them, so the picker is expected to be closed before
        /// it is opened again.
        /// </summary>
        void OpenColorPicker(string title, Color selected, UnityEngine.Events.UnityAction<object> callback = null)
        {
            m_colorPicker.SetActive(true);
            m_colorPickerTitle = m_colorPickerTitle ?? m_colorPicker.GetComponentInChildren<Text>();
            m_colorPickerCollection = m_colorPickerCollection ?? m_colorPicker.GetComponentInChildren<Collection>();
            m_colorPickerTitle.text = title;
            m_colorPickerCollection.selectedIndex = GetColorIndex(selected);
            m_selectedColor = selected;

            m_colorPickerCollection.onSelectionChangeItem.AddListener(PickerColorChanged);
            if(callback != null)
                m_colorPickerCollection.onSelectionChangeItem.AddListener(callback);
        }

        void PickerColorChanged(object o)
        {
            m_selectedColor = ((CustomizationElementWrapper<Color>)o).m_item;
        }

        public void CloseColorPicker()
        {
            // RemoveAllListeners clears only the runtime listeners added in OpenColorPicker, not
            // the persistent ones set up in the editor.
            m_colorPickerCollection.onSelectionChangeItem.RemoveAllListeners();
            m_colorPicker.SetActive(false);
        }

        /// <summary>
        /// Keeps the picker's highlight on the same colour after the datasource reorders its list,
        /// since the stored index would otherwise point at a different colour.
        /// </summary>
        void ColorsSorted()
        {
            m_colorPickerCollection.selectedIndex = GetColorIndex(m_selectedColor);
        }

        public void OpenColor1()
        {
            OpenColorPicker("COLOR 1", m_customization.m_color1, ChangeColor1);
        }

        public void OpenColor2()
        {
            OpenColorPicker("COLOR 2", m_customization.m_color2, ChangeColor2);
        }

        public void OpenColor3()
        {
            OpenColorPicker("COLOR 3", m_customization.m_color3, ChangeColor3);
        }

        public void OpenNumberColor()
        {
            OpenColorPicker("COLOR", m_customization.m_numberColor, OnNumberColorChange);
        }

        public void OpenTeamNameColor()
        {
            OpenColorPicker("COLOR", m_customization.m_teamNameColor, OnTeamNameColorChange);
        }

        /// <summary>
        /// The three paint handlers do the same steps for their slot: update the swatch, store and
        /// save the colour, repaint the model, publish it on that slot's ColorType channel, and log
        /// it as hex.
        /// </summary>
        void ChangeColor1(object o)
        {
            var c = ((CustomizationElementWrapper<Color>)o).m_item;
            m_color1.color = c;
            m_customization.m_color1 = c;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyPaintColors();
            Event.Get<Color>(ColorType.Paint1).OnNext(c);

            // Converting to Color32 gives byte channels, so r 255, g 128, b 0 is logged as
            // "#FF8000".
            var color = (Color32)c;
            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Color").SetEventAction("Select primary").SetEventLabel(string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b)));
        }

        void ChangeColor2(object o)
        {
            var c = ((CustomizationElementWrapper<Color>)o).m_item;
            m_color2.color = c;
            m_customization.m_color2 = c;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyPaintColors();
            Event.Get<Color>(ColorType.Paint2).OnNext(c);

            var color = (Color32)c;
            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Color").SetEventAction("Select secondary").SetEventLabel(string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b)));
        }

        void ChangeColor3(object o)
        {
            var c = ((CustomizationElementWrapper<Color>)o).m_item;
            m_color3.color = c;
            m_customization.m_color3 = c;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyPaintColors();
            Event.Get<Color>(ColorType.Paint3).OnNext(c);

            var color = (Color32)c;
            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Color").SetEventAction("Select tertiary").SetEventLabel(string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b)));
        }

        /// <summary>
        /// Text that does not parse is ignored, and the value is clamped to 0..99, so "123" becomes
        /// 99. Decals are redrawn through the delayed UpdateDecals coroutine, which restarts on
        /// each change so typing fast triggers only one redraw.
        /// </summary>
        public void OnNumberChange(string number)
        {
            if (m_handler == null)
                return;

            int newNumber;
            if (!int.TryParse(number, out newNumber))
                return;

            newNumber = Mathf.Clamp(newNumber, 0, 99);
            if (newNumber != m_customization.m_number)
            {
                m_customization.m_number = newNumber;
                User.CurrentUser.SaveCustomization();
                User.CurrentUser.SaveAsync();
                StopCoroutine("UpdateDecals");
                StartCoroutine("UpdateDecals");
            }
        }

        /// <summary>
        /// When editing ends, the field is rewritten from the stored value, so "7" becomes "07" and
        /// a clamped or rejected entry shows the saved number.
        /// </summary>
        public void OnNumberEndChange(string number)
        {
            m_number.text = m_customization.m_number.ToString("00");
        }

        /// <summary>
        /// Waits two seconds before redrawing decals; it is started and stopped by name so
        /// OnNumberChange, OnTeamNameChange and UpdateDisplay can cancel it.
        /// </summary>
        IEnumerator UpdateDecals()
        {
            yield return new WaitForSeconds(2f);
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        public void OnNumberOutline(bool outline)
        {
            if (m_handler == null)
                return;

            m_customization.m_numberOutline = outline;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        public void OnNumberFontChange(object o)
        {
            if (m_handler == null)
                return;

            var font = ((CustomizationElementWrapper<SkinFont>)o).m_item;
            m_customization.m_numberFont = font.m_id;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        void OnNumberColorChange(object o)
        {
            if (m_handler == null)
                return;

            var c = ((CustomizationElementWrapper<Color>)o).m_item;
            m_numberColor.color = c;
            m_customization.m_numberColor = c;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        /// <summary>
        /// Keys for the Event.Get&lt;Color&gt; channels that the three paint handlers publish on.
        /// </summary>
        public enum ColorType
        {
            Paint1,
            Paint2,
            Paint3
        }

        /// <summary>
        /// Unchanged text is ignored; otherwise the name is saved and decals are redrawn after the
        /// same two-second delay as number edits.
        /// </summary>
        public void OnTeamNameChange(string teamName)
        {
            if (m_handler == null || teamName == m_customization.m_teamName)
                return;

            m_customization.m_teamName = teamName;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            StopCoroutine("UpdateDecals");
            StartCoroutine("UpdateDecals");
        }

        /// <summary>
        /// The team-name outline, font and colour controls also set the matching player-name
        /// values, so both decals always share one style.
        /// </summary>
        public void OnTeamNameOutline(bool outline)
        {
            if (m_handler == null)
                return;

            m_customization.m_teamNameOutline = outline;
            m_customization.m_playerNameOutline = outline;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        public void OnTeamNameFontChange(object o)
        {
            if (m_handler == null)
                return;

            var font = ((CustomizationElementWrapper<SkinFont>)o).m_item;
            m_customization.m_teamNameFont = font.m_id;
            m_customization.m_playerNameFont = font.m_id;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        void OnTeamNameColorChange(object o)
        {
            if (m_handler == null)
                return;

            var c = ((CustomizationElementWrapper<Color>)o).m_item;
            m_teamNameColor.color = c;
            m_customization.m_teamNameColor = c;
            m_customization.m_playerNameColor = c;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        public void ChangeStickers(int index)
        {
            if (m_handler == null)
                return;

            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Stickers").SetEventAction("Select").SetEventLabel(index.ToString()));
        }

        /// <summary>
        /// Called with a wrapped Stickers item; stickers are drawn as decals, so the whole decal
        /// pass runs again.
        /// </summary>
        public void ChangeStickers(object o)
        {
            if (m_handler == null)
                return;

            var stickers = ((CustomizationElementWrapper<Stickers>)o).m_item;
            m_customization.m_stickers = stickers.m_id;
            User.CurrentUser.SaveCustomization();
            User.CurrentUser.SaveAsync();
            m_handler.ApplyDecals(User.CurrentUser.playerName);
        }

        /// <summary>
        /// Cancels any pending auto-rotate resume so it cannot restart the spin during this drag.
        /// </summary>
        public void BeginCarDrag(UnityEngine.EventSystems.BaseEventData ev)
        {
            if (m_resumeRotation != null)
                StopCoroutine(m_resumeRotation);
            m_rotateCar = false;
        }

        public void CarDrag(UnityEngine.EventSystems.BaseEventData ev)
        {
            var evtPointer = (UnityEngine.EventSystems.PointerEventData)ev;
            // Rotates against the horizontal pointer delta, scaled by m_rotationDragFactor, so
            // dragging right by 10 pixels with a factor of 0.5 turns the display -5 degrees.
            m_carDisplay.Rotate(0f, -evtPointer.delta.x * m_rotationDragFactor, 0f);
        }

        public void EndCarDrag(UnityEngine.EventSystems.BaseEventData ev)
        {
            // Automatic spin comes back five seconds after the drag ends; the handle is kept so
            // BeginCarDrag can cancel it.
            StartCoroutine(m_resumeRotation = Cx.CallLater(this, 5f, () =>
                {
                    m_rotateCar = true;
                }));
        }

        /// <summary>
        /// Reacts only when the purchased item is the car being shown; other purchases are ignored.
        /// </summary>
        void ItemPurchased(PurchasableVirtualItem pvi, string payload)
        {
            var car = m_db.m_models[m_selectionIndex];
            if (pvi.ItemId != car.id)
                return;

            // Unlocking a car also unlocks all its upgrades
            foreach (var u in m_upgrades.GetAllUpgradesForCar(car))
                StoreInventory.GiveItem(u.id, 1);

            // The purchase payload goes into custom dimension 1 of the unlock event.
            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder().SetEventCategory("Car").SetEventAction("Unlock").SetEventLabel(car.displayName).SetCustomDimension(1, payload));

            // The overlay is hidden directly because SetLock is not called again here, and the car
            // is made the user's selection at once.
            m_lock.SetActive(false);
            SelectCar(car);
        }

        /// <summary>
        /// Any upgrade purchase refreshes the sliders and CTS for the car being shown, then saves
        /// the user.
        /// </summary>
        void CarUpgraded(VirtualGood pvi, UpgradeVG upgrade)
        {
            UpdateSliders();
            UpdateCTS();
            User.CurrentUser.SaveAsync();
        }
    }
}
