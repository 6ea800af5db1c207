/*
 * Keeps the top bar in step with the player's level, experience, gold, credits and gas tank,
 * including any active and queued experience or gas bonus with its time left. Start draws the
 * current values, then store and leveling events update single parts. The gas bar widens with tank
 * capacity, gets separators between units that are hidden during a Lock bonus, and is tinted by
 * fill level or by an active bonus. Handlers are attached in Awake and detached in OnDestroy
 * because the events are static.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using System;

namespace MELDENEX
{
    public class TopBarController : MonoBehaviour
    {
        public Text m_level;
        public Slider m_experience;
        public Text m_xpBonus;
        public Text m_nextXpBonus;
        public Sprite m_normalXPBar;
        public Sprite m_bonusXPBar;

        public Text m_gold;
        public Text m_credits;

        public Slider m_gas;
        public Text m_gasBonus;
        public Text m_nextGasBonus;
        public Color m_gasFullColor = Color.green;
        public Color m_gasMidColor = Color.yellow;
        public Color m_gasEmptyColor = Color.red;
        public Color m_gasBonusColor = Color.blue;
        public float m_gasWidthPerUnit;
        public GenericPurchasable m_moreGas;
        public RectTransform m_gasSeparator;

        /// <summary>
        /// Separator instances created so far. They are reused and only ever added to, never
        /// removed.
        /// </summary>
        List<RectTransform> m_gasSeparators = new List<RectTransform>();
        /// <summary>
        /// Every image recolored by the gas tint: the slider's own images plus those of each
        /// separator added later.
        /// </summary>
        List<Image> m_gasImages;
        LayoutElement m_gasBar;

        void Awake()
        {
            // Collected in Awake, before Start creates any separators, so the list starts with
            // only the slider's images.
            m_gasImages = new List<Image>(m_gas.GetComponentsInChildren<Image>());
            m_gasBar = m_gas.GetComponentInChildren<LayoutElement>();

            StoreEvents.OnCurrencyBalanceChanged += OnCurrencyBalanceChanged;
            StoreEvents.OnItemPurchased += OnItemPurchased;

            PlayerLeveling.OnExperienceAwarded += ExperienceAwarded;
            PlayerLeveling.OnReachedLevel += LevelReached;
            PlayerLeveling.OnBonusAdded += XPBonusAdded;
            GasTank.OnBonusAdded += GasBonusAdded;
        }

        void Start()
        {
            m_gold.text = StoreInventory.GetItemBalance("gold").ToString();
            m_credits.text = StoreInventory.GetItemBalance("credits").ToString();

            m_level.text = "LVL " + PlayerLeveling.level;
            m_experience.minValue = 0f;
            m_experience.maxValue = PlayerLeveling.currentLevelMaxExperience;
            m_experience.value = PlayerLeveling.experience;
            
            UpdateXPBonus();

            UpdateGasTankVisuals();
        }

        void OnDestroy()
        {
            StoreEvents.OnCurrencyBalanceChanged -= OnCurrencyBalanceChanged;
            StoreEvents.OnItemPurchased -= OnItemPurchased;

            PlayerLeveling.OnExperienceAwarded -= ExperienceAwarded;
            PlayerLeveling.OnReachedLevel -= LevelReached;
            PlayerLeveling.OnBonusAdded -= XPBonusAdded;
            GasTank.OnBonusAdded -= GasBonusAdded;
        }

        void UpdateXPBonus()
        {
            var currentBonus = PlayerLeveling.currentBonus;
            var nextBonus = PlayerLeveling.nextBonus;

            if (currentBonus != null)
            {
                m_xpBonus.gameObject.SetActive(true);
                // Shows the rate and the time left; rate 2 with 3 hours 20 minutes left gives "X2!
                // 3h".
                m_xpBonus.text = string.Format("X{0}! {1}", currentBonus.m_rate, FormatTime(currentBonus.m_end - DateTime.UtcNow));
                m_experience.fillRect.GetComponent<Image>().sprite = m_bonusXPBar;
            }
            else
            {
                m_xpBonus.gameObject.SetActive(false);
                m_experience.fillRect.GetComponent<Image>().sprite = m_normalXPBar;
            }

            if (nextBonus != null)
            {
                m_nextXpBonus.gameObject.SetActive(true);
                // The queued bonus's time is measured from the end of the current bonus, not from
                // now.
                m_nextXpBonus.text = string.Format("X{0}! {1}", nextBonus.m_rate, FormatTime(nextBonus.m_end - currentBonus.m_end));
            }
            else
            {
                m_nextXpBonus.gameObject.SetActive(false);
            }
        }

        void UpdateGasTankVisuals()
        {
            // Bar width grows with capacity; 5 units at 20 per unit gives a minimum width of 100.
            m_gasBar.minWidth = m_gasWidthPerUnit * GasTank.instance.capacity;

            m_gas.maxValue = GasTank.instance.capacity;
            m_gas.value = GasTank.instance.quantity;

            var currentBonus = GasTank.instance.currentBonus;

            if (currentBonus != null && currentBonus.m_type == GasTank.Bonus.Type.Lock)
            {
                m_gasSeparators.ForEach(r => r.gameObject.SetActive(false));
            }
            else 
            {
                // Creates separators until there is one fewer than the capacity, so capacity 5
                // needs 4. Sibling index 1 places each new separator right after the first child.
                while (m_gasSeparators.Count < GasTank.instance.capacity - 1)
                {
                    var separator = (RectTransform)Instantiate(m_gasSeparator);
                    separator.SetParent(m_gasBar.transform, false);
                    separator.SetSiblingIndex(1);
                    
                    m_gasSeparators.Add(separator);

                    m_gasImages.AddRange(separator.GetComponentsInChildren<Image>());
                }

                for (var i = 0; i < m_gasSeparators.Count; ++i)
                {
                    var separator = m_gasSeparators[i];

                    // Spaces the separators evenly; with 4 separators, the i-th sits at (i+1)/5,
                    // that is 0.2, 0.4, 0.6 and 0.8 of the width, over the full height.
                    separator.anchorMin = new Vector2((i + 1) / (float)(m_gasSeparators.Count + 1), 0f);
                    separator.anchorMax = new Vector2((i + 1) / (float)(m_gasSeparators.Count + 1), 1f);

                    separator.gameObject.SetActive(true);
                }
            }
            
            Color gasColor;

            // An active bonus overrides the fill-based tint. Otherwise 3 of 5 units gives 0.6,
            // which is not above 0.6001, so the bar shows the middle color.
            if (GasTank.instance.currentBonus != null)
            {
                gasColor = m_gasBonusColor;
            }
            else if (m_gas.normalizedValue > 0.6001)
            {
                gasColor = m_gasFullColor;
            }
            else if (m_gas.normalizedValue > 0.2001)
            {
                gasColor = m_gasMidColor;
            }
            else
            {
                gasColor = m_gasEmptyColor;
            }

            m_gasImages.ForEach(i => i.color = gasColor);

            var nextBonus = GasTank.instance.nextBonus;

            if (currentBonus != null)
            {
                m_gasBonus.gameObject.SetActive(true);

                // A Lock bonus shows MAX instead of a rate, and this format leaves the rate
                // argument unused.
                var bonusFormat = currentBonus.m_type != GasTank.Bonus.Type.Lock ? "X{0}! {1}" : "MAX! {1}";

                m_gasBonus.text = string.Format(bonusFormat, currentBonus.m_rate, FormatTime(currentBonus.m_end - DateTime.UtcNow));
            }
            else
            {
                m_gasBonus.gameObject.SetActive(false);
            }

            if (nextBonus != null)
            {
                m_nextGasBonus.gameObject.SetActive(true);

                var bonusFormat = nextBonus.m_type != GasTank.Bonus.Type.Lock ? "X{0}! {1}" : "MAX! {1}";

                m_nextGasBonus.text = string.Format(bonusFormat, nextBonus.m_rate, FormatTime(nextBonus.m_end - currentBonus.m_end));
            }
            else
            {
                m_nextGasBonus.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows only the largest non-zero unit, truncated: 1 day 5 hours gives "1d", 45 minutes
        /// gives "45m", and 30 seconds gives "0m".
        /// </summary>
        static string FormatTime(TimeSpan t)
        {
            if (t.Days > 0)
            {
                return t.Days + "d";
            }
            else if (t.Hours > 0)
            {
                return t.Hours + "h";
            }

            return t.Minutes + "m";
        }

        void OnCurrencyBalanceChanged(VirtualCurrency currency, int balance, int added)
        {
            switch (currency.ID)
            {
                case "credits":
                    m_credits.text = balance.ToString(); break;
                case "gold":
                    m_gold.text = balance.ToString(); break;
                // Gas is handled as a currency, so any change in its balance redraws the whole
                // tank.
                case "gas":
                    UpdateGasTankVisuals(); break;
                default:
                    break;
            }
        }

        void OnItemPurchased(PurchasableVirtualItem pvi, string payload)
        {
            // Only the purchasable assigned to m_moreGas triggers a redraw; other purchases leave
            // the bar as it is.
            if (pvi.ItemId == m_moreGas.id)
            {
                UpdateGasTankVisuals();
            }
        }

        void ExperienceAwarded(int amount)
        {
            // Adds experience to the bar step by step. LevelReached re-reads the full values from
            // PlayerLeveling.
            m_experience.value += amount;
        }

        void LevelReached(int level)
        {
            m_level.text = "LVL " + level;
            m_experience.maxValue = PlayerLeveling.currentLevelMaxExperience;
            m_experience.value = PlayerLeveling.experience;
        }

        void XPBonusAdded(PlayerLeveling.Bonus bonus, int index)
        {
            // Index 0 is the active bonus and 1 the queued one, matching what UpdateXPBonus draws;
            // any other index changes nothing.
            if (index == 0)
            {
                m_xpBonus.gameObject.SetActive(true);
                m_xpBonus.text = string.Format("X{0}! {1}", bonus.m_rate, FormatTime(bonus.m_end - DateTime.UtcNow));
                m_experience.fillRect.GetComponent<Image>().sprite = m_bonusXPBar;
            }
            else if (index == 1)
            {
                m_nextXpBonus.gameObject.SetActive(true);
                m_nextXpBonus.text = string.Format("X{0}! {1}", bonus.m_rate, FormatTime(bonus.m_end - PlayerLeveling.currentBonus.m_end));
            }
        }

        void GasBonusAdded(GasTank.Bonus bonus, int index)
        {
            if (index == 0)
            {
                // A new active gas bonus tints the bar at once without a full redraw. A Lock bonus
                // also hides the separators.
                m_gasImages.ForEach(i => i.color = m_gasBonusColor);
                m_gasBonus.gameObject.SetActive(true);
                var bonusFormat = string.Empty;

                if (bonus.m_type == GasTank.Bonus.Type.Lock)
                {
                    bonusFormat = "MAX! {1}";
                    m_gasSeparators.ForEach(r => r.gameObject.SetActive(false));
                }
                else
                {
                    bonusFormat = "X{0}! {1}";
                }

                m_gasBonus.text = string.Format(bonusFormat, bonus.m_rate, FormatTime(bonus.m_end - DateTime.UtcNow));
            }
            else if (index == 1)
            {
                m_nextGasBonus.gameObject.SetActive(true);

                var bonusFormat = bonus.m_type != GasTank.Bonus.Type.Lock ? "X{0}! {1}" : "MAX! {1}";
                
                m_nextGasBonus.text = string.Format(bonusFormat, bonus.m_rate, FormatTime(bonus.m_end - GasTank.instance.currentBonus.m_end));
            }
        }
    }
}
