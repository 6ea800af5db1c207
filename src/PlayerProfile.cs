/*
 * Keeps a player's profile, statistics, car setup, experience level and timed experience bonuses,
 * backed by Parse cloud objects and a local key-value cache. Statistics and User map properties
 * onto Parse fields; several getters create and store an empty value the first time they are read,
 * so reads can mark the object dirty or trigger saves. User's own SignUpAsync and SaveAsync route
 * sign-up and changes to username or email through cloud functions before any regular save.
 * PlayerLeveling is a MonoBehaviour whose static members read and write level and experience on
 * User.CurrentUser. It listens for store purchases to queue rate bonuses or grant levels, and
 * keeps the bonus queue in the local cache with a copy on the user's miscStorage object.
 */
using Parse;
using Soomla.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MELDENEX
{
    /// <summary>
    /// Per-player statistics object. Per-level details hang off the details dictionary, with the
    /// reserved key "_global" holding totals for all levels.
    /// </summary>
    [ParseClassName("Statistics")]
    public class Statistics : ParseObject
    {
        [ParseFieldName("carsUsed")]
        public IDictionary<string, int> carsUsed
        {
            get
            {
                // When the field is unset, an empty dictionary is created and stored on the
                // object, so callers can add entries to the returned dictionary without a null
                // check.
                var carsUsedDict = GetProperty<IDictionary<string, int>>("carsUsed");
                if (carsUsedDict == null)
                {
                    carsUsedDict = new Dictionary<string, int>();
                    SetProperty(carsUsedDict, "carsUsed");
                }
                return carsUsedDict;
            }
        }

        [ParseFieldName("averagePosition")]
        public float averagePosition
        {
            get
            {
                return GetProperty<float>("averagePosition");
            }
            set
            {
                SetProperty(value, "averagePosition");
            }
        }

        [ParseFieldName("forfeits")]
        public int forfeits
        {
            get
            {
                return GetProperty<int>("forfeits");
            }
            set
            {
                SetProperty(value, "forfeits");
            }
        }

        [ParseFieldName("backflips")]
        public int backflips
        {
            get
            {
                return GetProperty<int>("backflips");
            }
            set
            {
                SetProperty(value, "backflips");
            }
        }

        /// <summary>
        /// Always resolves the reserved "_global" entry, creating it on first access like any other
        /// level key.
        /// </summary>
        public ParseObject globalStats
        {
            get
            {
                return StatsForLevel("_global");
            }
        }

        /// <summary>
        /// Returns the existing details object for levelName, or creates a "StatisticsDetails"
        /// object, registers it in details and returns it. Repeated calls with the same name return
        /// the same instance. The new object is not saved here.
        /// </summary>
        public ParseObject StatsForLevel(string levelName)
        {
            ParseObject levelStats = null;
            if (!details.ContainsKey(levelName))
            {
                levelStats = new ParseObject("StatisticsDetails");
                // Access is granted to the currently logged-in user, not derived from this
                // Statistics object.
                levelStats.ACL = new ParseACL(User.CurrentUser); 
                details.Add(levelName, levelStats);
            }
            else
            {
                levelStats = details[levelName];
            }
            return levelStats;
        }

        [ParseFieldName("details")]
        public IDictionary<string, ParseObject> details
        {
            get
            {
                var detailsDict = GetProperty<IDictionary<string, ParseObject>>("details");
                if (detailsDict == null)
                {
                    detailsDict = new Dictionary<string, ParseObject>();
                    SetProperty(detailsDict, "details");
                }
                return detailsDict;
            }
        }

        /// <summary>
        /// Builds a fresh list on each call, so callers may change details while iterating the
        /// result. The "_global" entry is left out; an empty details dictionary yields an empty
        /// list.
        /// </summary>
        public IEnumerable<string> detailsKeys
        {
            get
            {
                List<string> keys = new List<string>();
                foreach (var key in this.details.Keys)
                {
                    if (key != "_global")
                    {
                        keys.Add(key);
                    }
                }
                return keys;
            }
        }
    }

    /// <summary>
    /// Parse user subclass registered under the built-in "_User" class, adding game profile fields
    /// and routing sign-up and sensitive edits through cloud functions.
    /// </summary>
    [ParseClassName("_User")]
    public class User : ParseUser
    {
        public static new User CurrentUser { get { return (User)ParseUser.CurrentUser; } }

        #region basic profile
        /// <summary>
        /// Write-only; the value is stored but cannot be read back through this class.
        /// </summary>
        [ParseFieldName("fbId")]
        public string facebookId
        {
            set
            {
                SetProperty(value, "facebookId");
            }
        }

        public bool hasPlayerName
        {
            get
            {
                // Checks the stored field directly, unlike playerName, which falls back to
                // Username, so this can be false while playerName still returns text.
                return !string.IsNullOrEmpty(GetProperty<string>("playerName"));
            }
        }

        [ParseFieldName("playerName")]
        public string playerName
        {
            get
            {
                // Falls back to Username when no player name is stored.
                return GetProperty<string>(Username, "playerName");
            }
            set
            {
                SetProperty(value, "playerName");
            }
        }

        public Guid car {
            get {
                // A null or empty stored id reads as Guid.Empty instead of being parsed.
                return !string.IsNullOrEmpty (carGuidStr) ? new Guid (carGuidStr) : Guid.Empty;
            }
            set {
                // An empty id on the assigned value is stored as Guid.EmptyGuid rather than an
                // empty string.
                carGuidStr = !string.IsNullOrEmpty (value.m_id) ? value.m_id : Guid.EmptyGuid;
            }
        }

        [ParseFieldName("car")]
        public string carGuidStr {
            get {
                return GetProperty<string> ("carGuidStr");
            }
            set {
                SetProperty (value, "carGuidStr");
            }
        }

        /// <summary>
        /// Cached parse of carCustomizationJSON, built on first read and kept until replaced
        /// through the setter.
        /// </summary>
        CarCustomization m_customization;
        public CarCustomization carCustomization {
            get {
                // The JSON is parsed only once; later changes to carCustomizationJSON are not seen
                // by an already cached object.
                if (m_customization == null) {
                    m_customization = CarCustomization.FromJson (carCustomizationJSON);
                }
                return m_customization;
            }
            set {
                m_customization = value;
                // Assigning writes the JSON field immediately. Changes made to the returned object
                // in place reach the field only after SaveCustomization is called.
                SaveCustomization ();
            }
        }

        [ParseFieldName("CTS")]
        public int CTS
        {
            get
            {
                return GetProperty<int>("CTS");
            }
            set
            {
                SetProperty(value, "CTS");
            }
        }

        #endregion // basic profile

        #region car customization

        /// <summary>
        /// Fields whose changes SaveAsync sends through the "editUser" cloud function before the
        /// regular save.
        /// </summary>
        readonly static string[] CRITICAL_FIELDS = new string[] { "username", "email" };

        #region upgrades

        [ParseFieldName("upgrades")]
        public IDictionary<string, int> upgrades
        {
            get
            {
                // Same lazy pattern as carsUsed: an unset field becomes a stored empty dictionary
                // on first read.
                var upgradesDict = GetProperty<IDictionary<string, int>>("upgrades");
                if (upgradesDict == null)
                {
                    upgradesDict = new Dictionary<string, int>();
                    SetProperty(upgradesDict, "upgrades");
                }
                return upgradesDict;
            }
            set
            {
                SetProperty(value, "upgrades");
            }
        }

        #endregion // upgrades

        [ParseFieldName("carCustomization")]
        public string carCustomizationJSON 
        {
            get
            {
                // An unset field reads as "{}", which CarCustomization.FromJson receives on first
                // access.
                return GetProperty<string>("{}", "carCustomizationJSON");
            }
            set
            {
                SetProperty(value, "carCustomizationJSON");
            }
        }

        public void SaveCustomization ()
        {
            // A null cached customization is written as "{}", the same value an unset field reads
            // as.
            carCustomizationJSON = m_customization == null ? "{}" : m_customization.ToJson ();
        }
        #endregion // car customization

        #region player experience and stats

        [ParseFieldName("level")]
        public int level
        {
            get
            {
                // Level defaults to 1 when unset, while experience defaults to 0.
                return GetProperty<int>(1, "level");
            }
            set
            {
                SetProperty(value, "level");
            }
        }
 
        [ParseFieldName("experience")]
        public int experience
        {
            get
            {
                return GetProperty<int>("experience");
            }
            set
            {
                SetProperty(value, "experience");
            }
        }

        [ParseFieldName("score")]
        public int? WDLScore
        {
            get
            {
                // Checks for the "score" key first so an unset score reads as null instead of 0.
                return ContainsKey("score") ? GetProperty<int>("WDLScore") : (int?)null;
            }
            set
            {
                // Negative values are clamped before storing, for example -5 is stored as 0.
                SetProperty(Mathf.Max(value.Value, 0), "WDLScore");
            }
        }

        [ParseFieldName("ranking")]
        public int? rankingAtMidnight
        {
            get
            {
                // Read-only here; null when the "ranking" key is absent.
                return ContainsKey("ranking") ? GetProperty<int>("rankingAtMidnight") : (int?)null;
            }
        }

        /// <summary>
        /// Plain in-memory value with no Parse field mapping, so it is not saved with the user.
        /// </summary>
        public int ranking { get; set; }
        #endregion // player experience

        #region profile stuff
        #region statistics
        public bool hasStatistics
        {
            get
            {
                // Tests for the reference without creating it, unlike the statistics getter.
                return HasReference<Statistics>("statistics");
            }
        }
 
        [ParseFieldName("statistics")]
        public Statistics statistics
        {
            get
            {
                // Reading this creates, attaches and saves a new Statistics object when none
                // exists yet.
                return GetReference<Statistics>("statistics");
            }
        }
        #endregion

        #region inventory
        public bool hasInventory
        {
            get
            {
                return HasReference<Inventory>("inventory");
            }
        }

        [ParseFieldName("inventory")]
        public Inventory inventory
        {
            get
            {
                return GetReference<Inventory>("inventory");
            }
        }

        public bool hasMiscStorage
        {
            get
            {
                // Reports whether miscStorage is set, without creating it.
                return HasReference<ParseObject>("miscStorage");
            }
        }

        [ParseFieldName("miscStorage")]
        public ParseObject miscStorage
        {
            get
            {
                // Creates a plain "MiscStorage" object on first read; PlayerLeveling writes bonus
                // backups into it.
                return GetReference("miscStorage", "MiscStorage");
            }
        }
        #endregion
        #endregion

        #region object utility methods
        /// <summary>
        /// Peeks at a pointer field with no side effects.
        /// </summary>
        private bool HasReference<T>(string propName) where T : ParseObject
        {
            return GetProperty<T>(propName) != null;
        }

        /// <summary>
        /// Lazily creates a referenced object of type T owned by this user. The new object is
        /// attached to the field and a save of this user is started, so the reference is persisted
        /// on the next write.
        /// </summary>
        private T GetReference<T>(string propName) where T : ParseObject, new()
        {
            var reference = GetProperty<T>(propName);
            if (reference == null)
            {
                reference = new T();
                reference.ACL = new ParseACL(this);
                SetProperty(reference, propName);
                // The save task is neither awaited nor observed, so failures are not reported to
                // the caller. It goes through this class's SaveAsync, so the critical-field check
                // applies.
                SaveAsync();
            }
            return reference;
        }

        /// <summary>
        /// Same as the generic overload but for a plain ParseObject whose Parse class name is given
        /// as text.
        /// </summary>
        private ParseObject GetReference(string propName, string className)
        {
            var reference = GetProperty<ParseObject>(propName);
            if (reference == null)
            {
                reference = new ParseObject(className);
                reference.ACL = new ParseACL(this);
                SetProperty(reference, propName);
                SaveAsync();
            }
            return reference;
        }
        #endregion
        #region login/logout and session

        public Task SignUpAsync()
        {
            return SignUpAsync(CancellationToken.None);
        }

        /// <summary>
        /// Sends the credentials and player name to the "signUp" cloud function, then takes the
        /// session token from the returned user and becomes that user, so on success CurrentUser is
        /// the new account.
        /// </summary>
        public Task SignUpAsync(CancellationToken cancellationToken)
        {
            // Sign up through the cloud function
            var parameters = new Dictionary<string, object> {
                { "username", Username },
                { "password", GetProperty<string>("Password") },
                { "email", Email },
                { "playerName", playerName }
            };

            return CallAsync("signUp", parameters, cancellationToken)
                .ContinueWith<Task<ParseUser>>(
                    task =>
                    {
                        // Cancellation is checked after the call returns, so a cancelled token
                        // faults the continuation even when the server call succeeded.
                        cancellationToken.ThrowIfCancellationRequested();
                        if (task.IsFaulted)
                        {
                            // Rethrows the first inner exception so the returned task carries the
                            // original error instead of a nested aggregate.
                            throw task.Exception.InnerExceptions[0];
                        }
                        var result = task.Result;
                        var sessionToken = ((User)result["user"]).Get<string>("sessionToken");
                        // BecomeAsync returns a task; Unwrap below makes the outer task finish
                        // only when the session switch does.
                        return ParseUser.BecomeAsync(sessionToken, cancellationToken);
                    }).Unwrap();
        }

        #endregion

        public Task SaveAsync() {
            return SaveAsync (CancellationToken.None);
        }

        /// <summary>
        /// Changes to username or email are sent to the "editUser" cloud function first, and the
        /// regular save runs only after it succeeds. With no dirty critical fields this is just the
        /// base save.
        /// </summary>
        public Task SaveAsync(CancellationToken cancellationToken) {
            var parameters = new Dictionary<string, object> { };
            foreach (var k in CRITICAL_FIELDS)
            {
                if (IsKeyDirty(k))
                {
                    // Only dirty critical fields are sent; unchanged ones are left out.
                    parameters.Add(k, this[k]);
                }
            }

            if (parameters.Count > 0)
            {
                return CallAsync("editUser", parameters, cancellationToken)
                    .ContinueWith<Task>(task =>
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (task.IsFaulted)
                            {
                                throw task.Exception.InnerExceptions[0];
                            }

                            // Runs after the cloud edit, so a failing "editUser" call prevents the
                            // regular save entirely.
                            return base.SaveAsync(cancellationToken);
                        })
                        .Unwrap();
            }
            else
            {
                return base.SaveAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Wraps a cloud function call so that both transport errors and error results returned as
        /// data come back as faulted tasks.
        /// </summary>
        static Task<IDictionary<string, object>> CallAsync(string funcName, IDictionary<string, object> parameters, CancellationToken cancellationToken) {
            return ParseCloud.CallFunctionAsync<IDictionary<string, object>> (funcName, parameters, cancellationToken)
                .ContinueWith<Task<IDictionary<string, object>>> (
                    task => {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (task.IsFaulted) {
                            throw task.Exception.InnerExceptions[0];
                        }

                        var result = task.Result;
                        // A result containing "code" is treated as a server-side error and turned
                        // into a ParseException with that code and the "message" text.
                        if (result.ContainsKey ("code")) {
                            throw new ParseException ((Parse.ParseException.ErrorCode)Convert.ToInt32 (result ["code"]), (string)result ["message"], null);
                        }
                        return Task.FromResult (task.Result);
                    }
                ).Unwrap ();
        }
    }

    /// <summary>
    /// Player leveling.
    /// Manages player experience, level, and experience bonus purchase effects
    /// </summary>
    public class PlayerLeveling : MonoBehaviour
    {
        #region events subscribed to by other classes
        /// <summary>
        /// Each event starts with an empty handler so it can be raised without checking for
        /// subscribers.
        /// </summary>
        public static event Action<int> OnExperienceAwarded = amount => { };
        public static event Action<int> OnReachedLevel = level => { };
        public static event Action<Bonus, int> OnBonusAdded = (bonus, index) => { };
        #endregion

        #region player experience and level
        /// <summary>
        /// Static pass-through to User.CurrentUser, so a current user must exist before any
        /// leveling member is used.
        /// </summary>
        public static int experience
        {
            get
            {
                return User.CurrentUser.experience;
            }
            private set
            {
                User.CurrentUser.experience = value;
            }
        }

        public static int level
        {
            get
            {
                return User.CurrentUser.level;
            }
            private set
            {
                User.CurrentUser.level = value;
            }
        }

        /// <summary>
        /// Experience needed to finish the current level: 100 plus an increment per completed level
        /// of 5 for the first 20, then 10, 20, 35 and 55 per band of 20. Level 1 needs 100, level
        /// 21 needs 200, level 41 needs 400, level 61 needs 800, level 81 needs 1500 and level 100
        /// needs 2545.
        /// </summary>
        public static int currentLevelMaxExperience
        {
            get
            {
                var retVal = 100;
                for (var i = 0; i < level - 1; i++)
                {
                    if (i < 20)
                        retVal += 5;
                    else if (i < 40)
                        retVal += 10;
                    else if (i < 60)
                        retVal += 20;
                    else if (i < 80)
                        retVal += 35;
                    else
                        retVal += 55;
                }
                return retVal;
            }
        }
        #endregion

        #region experience bonus purchases
        /// <summary>
        /// Matched by purchasable item id in OnItemPurchased; rate bonuses queue timed multipliers,
        /// level-up bonuses grant their m_rate as a number of levels.
        /// </summary>
        public IAPRateBonus[] m_rateBonuses;
        public IAPRateBonus[] m_levelUpBonuses;
        /// <summary>
        /// The earliest unexpired bonus, which is the one in effect, since queued bonuses run back
        /// to back.
        /// </summary>
        public static Bonus currentBonus
        {
            get
            {
                var bonuses = LoadBonuses();

                return bonuses.First == null ? null : bonuses.First.Value;
            }
        }

        /// <summary>
        /// The bonus queued after the current one, or null when fewer than two remain.
        /// </summary>
        public static Bonus nextBonus
        {
            get
            {
                var bonuses = LoadBonuses();
                var first = bonuses.First;
                return first == null ? null :
                    first.Next == null ? null :
                    first.Next.Value;
            }
        }

        private void Awake()
        {
            StoreEvents.OnItemPurchased += OnItemPurchased;
        }

        void OnDestroy()
        {
            StoreEvents.OnItemPurchased -= OnItemPurchased;
        }
        #endregion

        /// <summary>
        /// Experience multiplier from the bonus in effect, or 1 when none is active.
        /// </summary>
        private static int GetRate()
        {
            var bonuses = LoadBonuses();

            if (bonuses.Count == 0)
                return 1;
            
            return bonuses.First.Value.m_rate;
        }

        /// <summary>
        /// Awards experience to the player
        /// </summary>
        /// <param name="amount">Amount.</param>
        public static void AwardExperience(int amount)
        {
            var oldExperience = experience;

            // only award the increment needed to get to the next level
            amount = Mathf.Min(amount, currentLevelMaxExperience - oldExperience);
            // Caps the award at what the current level still needs, so a reward can never skip a
            // level. For example at level 1 with 90 of 100, an award of 30 becomes 10; at or above
            // the cap it becomes zero or less and nothing is given.
            if (amount < 1)
                return;

            // cannot get more experience in the last level
            if (level > 99)
                return;
            // The multiplier is applied after the cap, so with a rate of 2 the example above gives
            // 20 and reaches 110, which exceeds the cap and triggers the level-up below.
            experience = oldExperience + amount * GetRate();
            User.CurrentUser.SaveAsync();

            // Reports the multiplied gain actually added, not the requested amount.
            OnExperienceAwarded(experience - oldExperience);

            // check for level
            if (experience >= currentLevelMaxExperience)
            {
                // AwardLevel resets experience to 0, so any overflow past the cap is dropped.
                AwardLevel(1);
            }
        }

        /// <summary>
        /// Award levels to player. Has the side effect of resetting experience
        /// </summary>
        /// <param name="amount">Amount.</param>
        public static void AwardLevel(int amount)
        {         
            // Raises the level by amount, capped at 100, resets experience, saves and raises
            // OnReachedLevel. No-op for non-positive amounts or when already at 100.
            if (amount < 1)
                return;

            // don't allow more than level 100
            var newLevel = Mathf.Min(level + amount, 100);
            if (newLevel == level)
                return;
            
            // Integer division grants one gold when the level crosses a multiple of 5, for example
            // 4 to 5 gives gold but 5 to 6 does not. A jump crossing several multiples, such as 3
            // to 12, still gives only one.
            if (newLevel/5 != level/5)
            {
                // give the player a prize
                StoreInventory.GiveItem ("gold", 1);
            }

            // apply it, and post to the server and call out the event
            experience = 0;
            level = newLevel;
            // Fire-and-forget save; AwardExperience may already have started one before calling
            // here.
            User.CurrentUser.SaveAsync();

            OnReachedLevel (newLevel);
            GoogleAnalyticsV3.instance.LogEvent (new EventHitBuilder ().SetEventCategory ("Player").SetEventAction ("Level reached: " + newLevel));
        }

        /// <summary>
        /// Handles every store purchase; items matching neither bonus list are ignored and not
        /// consumed.
        /// </summary>
        private void OnItemPurchased(PurchasableVirtualItem pvi, string payload)
        {         
            var rateBonus = System.Array.Find (m_rateBonuses, b => b.m_purchasble.id == pvi.ItemId); 
            if (rateBonus != null) {
                var bonuses = LoadBonuses();

                // A new bonus starts when the last queued one ends, or now if none is queued. For
                // example with one bonus ending in ten minutes and a one-hour purchase, the new
                // one ends seventy minutes from now.
                var start = bonuses.Last == null ? DateTime.UtcNow : bonuses.Last.Value.m_end;

                var bonus = new Bonus() { m_end = start.AddSeconds (rateBonus.m_duration), m_rate = rateBonus.m_rate };
                bonuses.AddLast (bonus);

                SaveBonuses (bonuses);

                // The index is the new bonus's position in the unexpired queue, counting from 0.
                OnBonusAdded (bonus, bonuses.Count - 1);
            }
            var levelUpBonus = System.Array.Find (m_levelUpBonuses, b => b.m_purchasble.id == pvi.ItemId); 
            if (levelUpBonus != null) {
                // For level-up items, m_rate is used as the number of levels to grant.
                AwardLevel (levelUpBonus.m_rate); 
            }
            if (levelUpBonus != null || rateBonus != null) {
                // Consumes one unit of the purchased item once its effect has been applied.
                pvi.Take (1);
            }
        }

        /// <summary>
        /// Reads the bonus queue from the key-value cache in stored order, dropping expired
        /// entries. When any entry has expired, the compacted queue is written back, which also
        /// updates the miscStorage copy, so merely reading bonuses can trigger saves.
        /// </summary>
        private static LinkedList<Bonus> LoadBonuses()
        {
            var retVal = new LinkedList<Bonus>();

            var now = DateTime.UtcNow;

            // A missing count gives no iterations; entries at indices beyond the count are never
            // read.
            var count = KeyValueStorageCache.GetInt(keyLevelingBonusCount());
            bool shouldSave = false;
            for (var i = 0; i < count; i++)
            {
                var bonus = new Bonus()
                {
                    m_end = KeyValueStorageCache.GetDate(keyLevelingBonusEnd(i)),
                    m_rate = KeyValueStorageCache.GetInt(keyLevelingBonusRate(i))
                };

                if (bonus.m_end > now)
                {
                    retVal.AddLast(bonus);
                }
                else
                {
                    shouldSave = true;
                }
            }
            if (shouldSave)
            {
                SaveBonuses(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Rewrites the count and entries 0 to n-1 in list order. Entries left from a longer
        /// earlier queue remain in the cache but fall outside the new count.
        /// </summary>
        private static void SaveBonuses(LinkedList<Bonus> bonuses)
        {
            KeyValueStorageCache.Set(keyLevelingBonusCount(), bonuses.Count);

            var index = 0;
            foreach (var bonus in bonuses)
            {
                KeyValueStorageCache.Set(keyLevelingBonusEnd(index), bonus.m_end);
                KeyValueStorageCache.Set(keyLevelingBonusRate(index), bonus.m_rate);

                index++;
            }

            // also save a copy for future backups
            User.CurrentUser.miscStorage ["xpBonuses"] = new List<Bonus>(bonuses).ConvertAll(
                (b) => {
                    return b.AsDict();
                });
            User.CurrentUser.miscStorage.SaveAsync();
        }

        /// <summary>
        /// Writes backed-up bonuses into the local cache without filtering expired ones;
        /// LoadBonuses drops those on its next read. Null input leaves the cache untouched, and
        /// unlike SaveBonuses this does not update the miscStorage copy.
        /// </summary>
        public static void RestoreBonuses(IList<IDictionary<string,object>> bonuses)
        {
            Debug.Log ("Restoring experience bonuses");
            if (bonuses == null)
                return;
            
            KeyValueStorageCache.Set(keyLevelingBonusCount(), bonuses.Count);

            var index = 0;
            foreach(var bonus in bonuses)
            {
                KeyValueStorageCache.Set(keyLevelingBonusEnd(index), Convert.ToDateTime(bonus["end"]));
                KeyValueStorageCache.Set(keyLevelingBonusRate(index), Convert.ToInt32(bonus["rate"]));
                
                index++;
            }
        }

        public class Bonus
        {
            public DateTime m_end;
            public int m_rate;

            /// <summary>
            /// Produces the dictionary shape stored in miscStorage and expected by RestoreBonuses.
            /// </summary>
            public IDictionary<string, object> AsDict() {
                Dictionary<string, object> theDict = new Dictionary<string, object> ();
                theDict.Add ("end", m_end);
                theDict.Add ("rate", m_rate);
                return theDict;
            }
        }

        #region key generators
        /// <summary>
        /// Joins "player.experience" and the given parts with dots, for example
        /// "player.experience.bonus.count" or "player.experience.bonus.0.end".
        /// </summary>
        private static string keyLeveling(params string[] args)
        {
            var path = new List<string>() { "player.experience" };
            path.AddRange(args);

            return string.Join(".", path.ToArray());
        }

        private static string keyLevelingBonusCount()
        {
            return keyLeveling("bonus", "count");
        }

        private static string keyLevelingBonusEnd(int index)
        {
            return keyLeveling("bonus", index.ToString(), "end");
        }

        private static string keyLevelingBonusRate(int index)
        {
            return keyLeveling("bonus", index.ToString(), "rate");
        }
        #endregion
    }
}
