/*
 * Keeps the store's gas balance topped up over time and runs timed bonuses bought through the
 * store. Each frame, Fill counts the whole refill steps that have passed since the stored last
 * fill date. It walks the bonus queue in end order so each bonus covers its own slice, then gives
 * the units through StoreInventory, clamped to capacity. A purchase either appends a Lock or Rate
 * bonus that starts where the last queued one ends, or refills the tank at once. The fill date and
 * bonus queue live in key-value storage and are mirrored into the user's misc storage; the static
 * Restore methods write such data back into key-value storage.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;

namespace MELDENEX {
    public class GasTank : MonoBehaviour {

        /// <summary>
        /// One timed bonus. A Lock keeps the tank full and stops Consume from taking gas until
        /// m_end; a Rate divides the fill interval by m_rate.
        /// </summary>
        public class Bonus {
            public enum Type {
                Rate,
                Lock
            }
            public Type m_type;
            public DateTime m_end;
            public int m_rate;

            /// <summary>
            /// Keys match what RestoreBonuses reads back; the type is stored as its int value.
            /// </summary>
            public IDictionary<string, object> AsDict() {
                var dict = new Dictionary<string, object>();
                dict.Add("type", (int)m_type);
                dict.Add("end", m_end);
                dict.Add("rate", m_rate);
                return dict;
            }
        }

        public int m_defaultCapacity;
        public int m_maxCapacity;
        public int m_defaultFillInterval;
        public GenericPurchasable m_moreCapacity;
        public GenericPurchasable m_refill;
        public IAPRateBonus[] m_fillRateBonuses;
        public IAPBonus[] m_lockBonuses;
        public int m_initialCredits;

        /// <summary>
        /// Queued bonuses, ordered by end time because each new one starts where the previous one
        /// ends; Fill, GetActiveBonus and GetNextBonus rely on this order.
        /// </summary>
        private LinkedList<Bonus> m_bonuses;

        /// <summary>
        /// Raised after a purchased bonus is queued, with its index in the queue; the empty
        /// delegate lets it be raised without a null check.
        /// </summary>
        public static event Action<Bonus, int> OnBonusAdded = delegate { };

        public static GasTank instance { get; private set; }

        /// <summary>
        /// Store handlers are added here and removed in OnDestroy, so the two stay paired for the
        /// lifetime of this component.
        /// </summary>
        void Awake() {
            instance = this;
            StoreEvents.OnItemPurchased += OnItemPurchased;
            StoreEvents.OnCurrencyBalanceChanged += CurrencyBalanceChanged;
        }

        void OnDestroy() {
            StoreEvents.OnItemPurchased -= OnItemPurchased;
            StoreEvents.OnCurrencyBalanceChanged -= CurrencyBalanceChanged;
            instance = null;
        }

        /// <summary>
        /// LoadBonuses must run first, because Fill walks m_bonuses. A stored fill date equal to
        /// default(DateTime) marks a first run: the starting gas and credits are granted and the
        /// date is stamped, so the grant happens only once.
        /// </summary>
        void Start() {
            LoadBonuses();
            if (lastFillDate == default(DateTime)) {
                StoreInventory.GiveItem("gas", m_defaultCapacity);
                StoreInventory.GiveItem("credits", m_initialCredits);
                lastFillDate = DateTime.UtcNow;
            }
            Fill();
        }

        /// <summary>
        /// Fill runs every frame but gives nothing until a whole step has passed, so lastFillDate
        /// moves only when gas is owed.
        /// </summary>
        void Update() {
            Fill();
        }

        /// <summary>
        /// Catches up on all the refill owed since lastFillDate. Expired bonuses are walked in
        /// order and each covers its own time slice. The first bonus still running covers the time
        /// up to now and ends the walk; with none running, the rest is counted at the base rate of 1.
        /// </summary>
        void Fill() {
            DateTime now = DateTime.UtcNow;
            int amount = 0;
            DateTime lastDate = lastFillDate;
            bool removed = false;
            // Each pass removes the first bonus or ends the walk, so the next one is the new first.
            for (LinkedListNode<Bonus> it = m_bonuses.First; it != null; it = m_bonuses.First) {
                var bonus = it.Value;
                // The slice ends at the bonus end or at now, whichever is sooner.
                DateTime bonusEnd = bonus.m_end < now ? bonus.m_end : now;
                if (bonus.m_type == Bonus.Type.Rate) {
                    amount += GetFillAmount(bonus.m_rate, lastDate, bonusEnd);
                } else if (bonus.m_type == Bonus.Type.Lock) {
                    // A Lock owes a full tank, and Fill(int) clamps that to the free space, so
                    // each call while a lock runs tops the tank up.
                    amount += capacity;
                }
                lastDate = bonusEnd;
                if (bonus.m_end < now) {
                    m_bonuses.Remove(it);
                    removed = true;
                } else {
                    break;
                }
            }
            // The tail after the last expired bonus is counted at the base rate; it is empty while a
            // bonus is running, as the walk has counted up to now at that bonus's rate.
            amount += GetFillAmount(1, lastDate, now);
            Fill(amount);
            if (removed) {
                SaveBonuses();
            }
        }

        /// <summary>
        /// Counts whole steps of m_defaultFillInterval / rate seconds (integer division) that end
        /// strictly before `to`. Example: interval 600 and rate 2 give 300-second steps; over 960
        /// seconds they end at 300, 600 and 900, so the result is 3 and the remaining 60 seconds
        /// are not counted.
        /// </summary>
        int GetFillAmount(int rate, DateTime from, DateTime to) {
            int amount = 0;
            DateTime date = from.AddSeconds(m_defaultFillInterval / rate);
            while (date < to) {
                ++amount;
                date = date.AddSeconds(m_defaultFillInterval / rate);
            }
            return amount;
        }

        /// <summary>
        /// Returning early below one unit leaves lastFillDate where it was, so partial time keeps
        /// building across frames. Once gas is owed, the date moves to now and willBeFilled is set.
        /// The gift is clamped to the free space: capacity 5 with 4 held gives at most 1.
        /// </summary>
        void Fill(int amount) {
            if (amount < 1) {
                return;
            }
            willBeFilled = true;
            lastFillDate = DateTime.UtcNow;
            amount = Mathf.Min(amount, capacity - quantity);
            if (amount > 0) {
                StoreInventory.GiveItem("gas", amount);
            }
        }

        /// <summary>
        /// While a Lock bonus is active, no gas is taken.
        /// </summary>
        public void Consume() {
            var bonus = GetActiveBonus();
            if (bonus == null || bonus.m_type != Bonus.Type.Lock) {
                StoreInventory.TakeItem("gas", 1);
            }
        }

        /// <summary>
        /// Adds one step at the active bonus's rate, or at rate 1, to the last fill date.
        /// </summary>
        public DateTime GetNextFillDate() {
            int rate = 1;
            var bonus = GetActiveBonus();
            if (bonus != null && bonus.m_type == Bonus.Type.Rate) {
                rate = bonus.m_rate;
            }
            return lastFillDate.AddSeconds(m_defaultFillInterval / rate);
        }

        /// <summary>
        /// Rebuilds the queue from key-value storage. It reads exactly the stored count of entries
        /// in index order, which keeps the end-time order.
        /// </summary>
        void LoadBonuses() {
            if (m_bonuses == null) {
                m_bonuses = new LinkedList<Bonus>();
            }
            m_bonuses.Clear();
            int count = KeyValueStorageCache.GetInt(keyBonusCount());
            for (int i = 0; i < count; ++i) {
                var bonus = new Bonus {
                    m_type = (Bonus.Type)KeyValueStorageCache.GetInt(keyBonusType(i)),
                    m_end = KeyValueStorageCache.GetDate(keyBonusEnd(i)),
                    m_rate = KeyValueStorageCache.GetInt(keyBonusRate(i))
                };
                m_bonuses.AddLast(bonus);
            }
        }

        /// <summary>
        /// Writes the count and each entry under indexed keys, then mirrors the queue as AsDict
        /// dictionaries into misc storage. Entries at or beyond the new count are left in storage,
        /// but LoadBonuses stops at the count and never reads them.
        /// </summary>
        void SaveBonuses() {
            KeyValueStorageCache.Set(keyBonusCount(), m_bonuses.Count);
            int i = 0;
            foreach (var bonus in m_bonuses) {
                KeyValueStorageCache.Set(keyBonusType(i), (int)bonus.m_type);
                KeyValueStorageCache.Set(keyBonusEnd(i), bonus.m_end);
                KeyValueStorageCache.Set(keyBonusRate(i), bonus.m_rate);
                ++i;
            }

            User.CurrentUser.miscStorage["gasBonuses"] =
                new List<Bonus>(m_bonuses).ConvertAll(b => b.AsDict());
            User.CurrentUser.miscStorage.SaveAsync();
        }

        /// <summary>
        /// Writes only to key-value storage, without the misc-storage mirror that the lastFillDate
        /// setter does. The getter reads storage on every access, so the next Fill sees the
        /// restored date.
        /// </summary>
        public static void RestoreFillDate(DateTime fillDate) {
            Debug.Log("Restoring gas fill date");
            KeyValueStorageCache.Set(keyFillDate(), fillDate);
        }

        /// <summary>
        /// Writes the dictionaries in the layout SaveBonuses uses. The live queue is untouched, so
        /// they take effect when LoadBonuses next runs in Start. A null list leaves storage
        /// unchanged.
        /// </summary>
        public static void RestoreBonuses(IList<IDictionary<string, object>> bonuses) {
            Debug.Log("Restoring gas bonuses");
            if (bonuses == null) {
                return;
            }
            KeyValueStorageCache.Set(keyBonusCount(), bonuses.Count);
            int i = 0;
            foreach (var bonus in bonuses) {
                KeyValueStorageCache.Set(keyBonusType(i), Convert.ToInt32(bonus["type"]));
                KeyValueStorageCache.Set(keyBonusEnd(i), Convert.ToDateTime(bonus["end"]));
                KeyValueStorageCache.Set(keyBonusRate(i), Convert.ToInt32(bonus["rate"]));
                ++i;
            }
        }

        /// <summary>
        /// Returns the first bonus whose end has not passed, or null. Because of the end-time
        /// order, this is the bonus running now.
        /// </summary>
        Bonus GetActiveBonus() {
            if (m_bonuses.Count == 0) {
                return null;
            }
            DateTime now = DateTime.UtcNow;
            var it = m_bonuses.First;
            while (it != null && it.Value.m_end < now) {
                it = it.Next;
            }
            return it == null ? null : it.Value;
        }

        /// <summary>
        /// Returns the bonus queued right after the active one, or null when there is no active
        /// bonus or nothing follows it.
        /// </summary>
        Bonus GetNextBonus() {
            if (m_bonuses.Count == 0) {
                return null;
            }
            DateTime now = DateTime.UtcNow;
            var it = m_bonuses.First;
            while (it != null && it.Value.m_end < now) {
                it = it.Next;
            }
            return it == null ? null : it.Next == null ? null : it.Next.Value;
        }

        public Bonus currentBonus {
            get { return GetActiveBonus(); }
        }

        public Bonus nextBonus {
            get { return GetNextBonus(); }
        }

        void OnItemPurchased(PurchasableVirtualItem pvi, string payload) {
            // A new bonus starts where the last queued one ends, or now if the queue is empty.
            // Example: a last end 600 seconds from now plus a 300-second duration gives an end 900
            // seconds from now.
            DateTime prevLastDate = m_bonuses.Last == null ? DateTime.UtcNow : m_bonuses.Last.Value.m_end;
            Bonus bonus = null;
            var lockBonus = Array.Find(m_lockBonuses, b => b.m_purchasble.id == pvi.ItemId);
            if (lockBonus != null) {
                bonus = new Bonus {
                    m_type = Bonus.Type.Lock,
                    m_end = prevLastDate.AddSeconds(lockBonus.m_duration),
                    m_rate = -1
                };
            }
            // An item found in both arrays becomes the rate bonus, since it is built second.
            // m_type stays at its default, Rate, the first enum value.
            var rateBonus = Array.Find(m_fillRateBonuses, b => b.m_purchasble.id == pvi.ItemId);
            if (rateBonus != null) {
                bonus = new Bonus {
                    m_end = prevLastDate.AddSeconds(rateBonus.m_duration),
                    m_rate = rateBonus.m_rate
                };
            }
            // Once the bought item has become a bonus, one unit of it is taken back out of the
            // inventory.
            if (bonus != null) {
                pvi.Take(1);
                m_bonuses.AddLast(bonus);
                SaveBonuses();
                OnBonusAdded(bonus, m_bonuses.Count - 1);
            }
            // Tops up to capacity at once; Fill(int) does nothing when the tank is already full.
            if (pvi.ItemId == m_refill.id) {
                Fill(capacity - quantity);
                pvi.Take(1);
            }
        }

        /// <summary>
        /// Clears willBeFilled when the store reports a gas balance change.
        /// </summary>
        void CurrencyBalanceChanged(VirtualCurrency currency, int balance, int added) {
            if (currency.ItemId == "gas") {
                willBeFilled = false;
            }
        }

        /// <summary>
        /// Example: keyBonusEnd(2) builds "gastank.bonus.2.end".
        /// </summary>
        static string key(params string[] args) {
            return "gastank." + string.Join(".", args);
        }
        
        /// <summary>
        /// Read from storage on every access. Setting it also mirrors the date into misc storage
        /// and starts an async save.
        /// </summary>
        DateTime lastFillDate {
            get { return KeyValueStorageCache.GetDate(keyFillDate()); }
            set {
                KeyValueStorageCache.Set(keyFillDate(), value);
                User.CurrentUser.miscStorage["gasFillDate"] = value;
                User.CurrentUser.miscStorage.SaveAsync();
            }
        }

        static string keyFillDate() {
            return key("fill", "last");
        }

        static string keyBonusCount() {
            return key("bonus", "count");
        }

        static string keyBonusType(int index) {
            return key("bonus", index.ToString(), "type");
        }

        static string keyBonusEnd(int index) {
            return key("bonus", index.ToString(), "end");
        }

        static string keyBonusRate(int index) {
            return key("bonus", index.ToString(), "rate");
        }

        /// <summary>
        /// Owning at least one capacity upgrade raises the cap from the default to the maximum.
        /// </summary>
        public int capacity {
            get {
                return StoreInventory.GetItemBalance(m_moreCapacity.id) <= 0 ? m_defaultCapacity : m_maxCapacity;
            }
        }

        public int quantity {
            get {
                return StoreInventory.GetItemBalance("gas");
            }
        }

        public bool empty {
            get {
                return quantity < 1;
            }
        }

        /// <summary>
        /// Set when Fill(int) owes gas, and cleared by a gas balance change from the store.
        /// </summary>
        public bool willBeFilled { get; private set; }
    }
}
