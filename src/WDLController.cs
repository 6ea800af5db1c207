/*
 * Keeps a scrollable list of leaderboard players centred on the current user, filled from Parse
 * queries in either a worldwide or a Facebook-friends mode. Each mode is a LoadingMethods triple.
 * Its initial load fetches up to five players scoring at least as much as the user and up to five
 * scoring less. Its previous and next loads page in ten more at the top or bottom when Scroll sees
 * the content pulled past an edge. Query continuations run off the main thread and share m_players
 * and m_playerIndex under m_mutex, sending UI changes back through RunInMainThread. Facebook
 * sign-in and paged contacts arrive through profile events, which can trigger a pending invite or
 * friends switch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;
using Parse;
using Soomla.Profile;
using MELDENEX.UI;

namespace MELDENEX
{
    public class WDLController : MultithreadedBehaviour, IEnumerable, IDatasource // This controller handles the display, loading of worldwide, friends worldwide, and the user's own ranking.
    {
        /// <summary>
        /// Bundles the three loaders of one mode so that SwitchTo and Scroll can call whichever
        /// mode is active through m_methods without checking which it is.
        /// </summary>
        private class LoadingMethods
        {
            /// <summary>
            /// m_initial fills both sides of the user, m_previous inserts better-scored players at
            /// the top, and m_next appends worse-scored ones at the bottom; each returns the task
            /// kept in m_task.
            /// </summary>
            public readonly Func<CancellationToken, Task> m_initial;
            public readonly Func<CancellationToken, Task> m_previous;
            public readonly Func<CancellationToken, Task> m_next;

            public LoadingMethods(Func<CancellationToken, Task> initial, Func<CancellationToken, Task> previous, Func<CancellationToken, Task> next)
            {
                m_initial = initial;
                m_previous = previous;
                m_next = next;
            }
        }

        public GameObject m_spinner;
        public ScrollRect m_scroll; // The ScrollRect that will contain our views.
        /// <summary>
        /// How far, in world units, an edge of the content must be pulled inside the matching edge
        /// of the viewport before Scroll requests another page.
        /// </summary>
        public float m_distanceToLoad;

        private int m_playerRanking;
        /// <summary>
        /// The player's 0-based world rank, set by WDLSummary once its count comes back, before or
        /// after the first page: the world rows are ranked again from it.
        /// </summary>
        public int playerRanking
        {
            get { return m_playerRanking; }
            set
            {
                m_playerRanking = value;

                // Only world rows use this rank, since friend rows are numbered by list position.
                // Example: rank 41 with the user at index 4 numbers the first row 37.
                lock (m_mutex)
                    if (m_methods == m_world)
                        RankFrom(value - m_playerIndex);
            }
        }

        /// <summary>
        /// Set when InviteFriends has to sign in first, so that FBLoginFinished then sends the
        /// invite.
        /// </summary>
        bool m_invite = false;
        /// <summary>
        /// Set when SwitchToFriends has to sign in first: the login handler then shows the spinner,
        /// and FBGotFriends switches to friends once the last contacts page arrives.
        /// </summary>
        bool m_loadFriends = false;

        /// <summary>
        /// True after Scroll starts a page load, and kept true until the content settles flush
        /// against an edge again, so one drag starts at most one load.
        /// </summary>
        bool m_hasLoaded = false;

        /// <summary>
        /// Guards m_players, m_playerIndex and the rankings, which loader continuations change from
        /// worker threads.
        /// </summary>
        private readonly object m_mutex = new object();

        /// <summary>
        /// Ordered best score first: index 0 is the highest scorer loaded, and rows after
        /// m_playerIndex score less than the user.
        /// </summary>
        private readonly List<User> m_players = new List<User>();
        /// <summary>
        /// Position of the current user in m_players. Previous-page queries skip this many
        /// better-scored players, and next-page queries skip Count - m_playerIndex - 1 worse-scored
        /// ones, so each page moves it on by the rows it inserts above.
        /// </summary>
        private int m_playerIndex;

        /// <summary>
        /// Facebook profile IDs gathered page by page by FBGotFriends; friend queries match them
        /// against the fbId field, so a friends query sees only the IDs gathered before it runs.
        /// </summary>
        private readonly List<string> m_fbFriendIds = new List<string>();
        /// <summary>
        /// The user's score read at Start, 0 when it has none; every query splits players at this
        /// value.
        /// </summary>
        private int m_playerScore;
        /// <summary>
        /// One source is shared by all loads started since the last Clear, which cancels them
        /// together.
        /// </summary>
        private CancellationTokenSource m_taskCancel;
        /// <summary>
        /// The most recent load; loading reads it so Scroll won't start another page while one is
        /// pending.
        /// </summary>
        private Task m_task;

        private bool loading { get { return (m_task != null) && !m_task.IsCompleted; } }

        private LoadingMethods m_world;
        private LoadingMethods m_friends;
        private LoadingMethods m_methods;

        /// <summary>
        /// Subscribes to sign-in and contacts events and builds both loader triples here, before
        /// Start hands m_world to SwitchTo.
        /// </summary>
        private void Awake()
        {
            ProfileEvents.OnLoginFinished += FBLoginFinished;
            ProfileEvents.OnGetContactsFinished += FBGotFriends;

            m_world = new LoadingMethods(LoadWorld, LoadWorldPrevious, LoadWorldNext);
            m_friends = new LoadingMethods(LoadFriends, LoadFriendsPrevious, LoadFriendsNext);
            m_methods = m_world;
        }

        /// <summary>
        /// Unsubscribes so the static profile events no longer call into this destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            ProfileEvents.OnLoginFinished -= FBLoginFinished;
            ProfileEvents.OnGetContactsFinished -= FBGotFriends;
        }

        /// <summary>
        /// Creates the cancellation source before SwitchTo, which reads its token, then starts the
        /// world load. Friend IDs are requested right away when already signed in, so they may be
        /// ready before the friends view is opened.
        /// </summary>
        private void Start()
        {
            m_spinner.SetActive(true);
            m_playerScore = User.CurrentUser.WDLScore.GetValueOrDefault();

            m_taskCancel = new CancellationTokenSource();
            SwitchTo(m_world);

            // This initiates Facebook friends loading.
            if (SoomlaProfile.IsLoggedIn(Provider.FACEBOOK))
                SoomlaProfile.GetContacts(Provider.FACEBOOK, reset: true, payload: string.Empty);
        }

        public void SwitchToWorld()
        {
            // A friends request still waiting for its sign-in is dropped.
            m_loadFriends = false;
            // Clear cancels running loads and empties the list before the world load refills it.
            Clear();
            SwitchTo(m_world);
        }

        /// <summary>
        /// When signed in, the friends query runs at once with whatever friend IDs have arrived so
        /// far. When signed out, the list is emptied and the load waits for sign-in, then every
        /// contacts page, before FBGotFriends calls SwitchTo.
        /// </summary>
        public void SwitchToFriends()
        {
            Clear();
            if (SoomlaProfile.IsLoggedIn(Provider.FACEBOOK))
                SwitchTo(m_friends);
            else
            {
                m_loadFriends = true;
                SoomlaProfile.Login(Provider.FACEBOOK);
            }
        }

        /// <summary>
        /// Hides the list behind the spinner, seeds m_players with the current user at index 0, and
        /// starts the mode's initial load, which inserts better players in front of the user and
        /// appends worse ones after it.
        /// </summary>
        private void SwitchTo(LoadingMethods methods)
        {
            m_scroll.gameObject.SetActive(false);
            m_spinner.SetActive(true);

            m_methods = methods;

            lock (m_mutex)
            {
                m_players.Add(User.CurrentUser);
                m_playerIndex = 0;
            }

            // This initiates loading for either world or the friends scene.
            m_task = m_methods.m_initial(m_taskCancel.Token);
        }

        /// <summary>
        /// Cancels loads started with the old token and makes a fresh source so loads started
        /// afterwards are not cancelled at once.
        /// </summary>
        private void Clear()
        {
            m_taskCancel.Cancel();
            m_taskCancel = new CancellationTokenSource();

            m_spinner.SetActive(false);

            lock (m_mutex)
                m_players.Clear();
        }

        /// <summary>
        /// Compares the world-space vertical extents of the viewport and the content. When the
        /// content's top sits more than m_distanceToLoad below the viewport's top, the
        /// better-scored page above is requested, and when its bottom sits that far above the
        /// viewport's bottom, the worse-scored page below. Example: viewport top 500, content top
        /// 430, distance 50: 70 &gt; 50, so m_previous runs.
        /// </summary>
        public void Scroll(Vector2 v)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform) m_scroll.transform).GetWorldCorners(corners);

            float top, bottom, viewHeight, topCurrent, bottomCurrent, currentHeight;

            bottom = MathfX.Min(corners).y;
            top = MathfX.Max(corners).y;
            viewHeight = top - bottom;

            m_scroll.content.GetWorldCorners(corners);
            bottomCurrent = MathfX.Min(corners).y;
            topCurrent = MathfX.Max(corners).y;

            currentHeight = topCurrent - bottomCurrent;

            if (m_hasLoaded) // Prevents loading multiple pages of players in one scroll.
            {
                if ((bottomCurrent < bottom && Mathf.Abs(top - topCurrent) < 1f) ||
                    (topCurrent > top && Mathf.Abs(bottom - bottomCurrent) < 1f)) // 1 is the leeway preventing more than one page load per scroll.
                    m_hasLoaded = false;

                return;
            }

            // No new page is asked for while m_task is still running. If both sides qualify in one
            // call, both pages are requested and m_task keeps the later one.
            bool loadAbove = !loading && ((top - topCurrent) > m_distanceToLoad);
            bool loadBelow = !loading && ((bottomCurrent - bottom) > m_distanceToLoad);

            if (loadAbove) // We've scrolled up and are too low, let's get those lower players.
            {
                m_spinner.SetActive(true);
                m_task = m_methods.m_previous(m_taskCancel.Token);
            }

            if (loadBelow) // We've scrolled down and are too high, let's get those higher players.
            {
                m_spinner.SetActive(true);
                m_task = m_methods.m_next(m_taskCancel.Token);
            }

            m_hasLoaded = loadAbove || loadBelow; // This will become true when we're loading but will be reset when we're at the bottom or when we're at the top and it wants to load more pages.
        }

        /// <summary>
        /// Only getting the enumerator is locked; the caller walks m_players afterwards, outside
        /// m_mutex.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            IEnumerator enumerator;
            lock (m_mutex)
                enumerator = m_players.GetEnumerator();

            return enumerator;
        }

        /// <summary>
        /// Read under m_mutex since loader continuations change the list from worker threads.
        /// </summary>
        public int Count
        {
            get
            {
                int count;
                lock (m_mutex)
                    count = m_players.Count;
                
                return count;
            }
        }

        /// <summary>
        /// Counts by walking the sequence, as the query results are typed only as IEnumerable here;
        /// each call walks it again.
        /// </summary>
        private static int IECount(IEnumerable items)
        {
            int count = 0;
            foreach (object o in items)
                ++count;

            return count;
        }

        /// <summary>
        /// Runs two queries at once: up to five other players scoring at least m_playerScore and up
        /// to five scoring less, each nearest to the user first. Example: user at 100, players
        /// above at 101, 103 and 110 end up as 110, 103, 101, user, and players below at 99 and 95
        /// are appended after the user.
        /// </summary>
        private Task LoadWorld(CancellationToken cancellationToken)
        {
            Debug.Log("WDLController::LoadWorld() enter");

            return Task.WhenAll(
                ParseUser.Query
                .WhereExists("score")
                .WhereNotEqualTo("objectId", User.CurrentUser.ObjectId)
                .WhereGreaterThanOrEqualTo("score", m_playerScore)
                .OrderBy("score")
                .Limit(5)
                .FindAsync(cancellationToken)
                .ContinueWith(task =>
                    {
                        Debug.Log("WDLController::LoadWorld() prev");

                        // Reversed so the best of this batch lands at index 0; the current user
                        // seeded by SwitchTo moves down by the batch size.
                        lock (m_mutex)
                            m_players.InsertRange(0, task.Result.Cast<User>().Reverse());

                        RunInMainThread(() => Debug.Log("WDLController::LoadWorld() prev end"));
                    }),
                ParseUser.Query
                .WhereExists("score")
                .WhereLessThan("score", m_playerScore)
                .OrderByDescending("score")
                .Limit(5)
                .FindAsync(cancellationToken)
                .ContinueWith(task =>
                    {
                        Debug.Log("WDLController::LoadWorld() next");

                        lock (m_mutex)
                            m_players.AddRange(task.Result.Cast<User>());

                        RunInMainThread(() => Debug.Log("WDLController::LoadWorld() next end"));
                    })
            ).ContinueWith(task =>
                {
                    // This continuation runs on a worker thread once both queries end, whatever
                    // their outcome, so the list is shown and the spinner hidden in every case,
                    // even before the cancellation check.
                    RunInMainThread(() =>
                        {
                            Debug.Log("WDLController::LoadWorld() final");

                            m_scroll.gameObject.SetActive(true);
                            m_spinner.SetActive(false);
                        });

                    // A cancelled load stops here, before it can empty the list or overwrite
                    // m_playerIndex or rankings for a list a newer load now owns.
                    cancellationToken.ThrowIfCancellationRequested();

                    // A failed query's continuation throws when reading task.Result, faulting the
                    // combined task, so one failed side drops every row, the current user's
                    // included.
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        lock (m_mutex)
                            m_players.Clear();
                    }

                    if (task.IsFaulted)
                    {
                        RunInMainThread(() => Debug.LogException(task.Exception.InnerExceptions[0]));
                    }
                    else
                    {
                        lock (m_mutex)
                        {
                            // Finds where the user ended up after both insertions; later previous
                            // pages skip this many. Example: five players above put the user at
                            // index 5, and a 0-based rank of 41 numbers the rows from 36.
                            m_playerIndex = m_players.FindIndex(u => u.HasSameId(User.CurrentUser));

                            RankFrom(playerRanking - m_playerIndex);
                        }
                    }

                    RunInMainThread(() => Debug.Log("WDLController::LoadWorld() final end"));
                });
        }

        /// <summary>
        /// Numbers the rows in order from the rank of the first one. Callers hold m_mutex.
        /// </summary>
        private void RankFrom(int first)
        {
            for (int i = 0; i < m_players.Count; i++)
                m_players[i].ranking = first + i;
        }

        /// <summary>
        /// Skips the m_playerIndex better-scored players already above the user and fetches the
        /// next ten, ordered by rising score. Example: with the user at index 5, the five nearest
        /// are skipped and the sixth to fifteenth nearest come back.
        /// </summary>
        private Task LoadWorldPrevious(CancellationToken cancellationToken)
        {
            Debug.Log("WDLController::LoadWorldPrevious() enter");

            return ParseUser.Query
                .WhereExists("score")
                .WhereNotEqualTo("objectId", User.CurrentUser.ObjectId)
                .WhereGreaterThanOrEqualTo("score", m_playerScore)
                .OrderBy("score")
                .Skip(m_playerIndex)
                .Limit(10)
                .FindAsync(cancellationToken)
                .ContinueWith(task => RunInMainThread(() =>
                    {
                        // Runs on the main thread; a failed page is logged and leaves the list as
                        // it was.
                        m_spinner.SetActive(false);

                        if (task.IsFaulted)
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                        else
                        {
                            Debug.Log("WDLController::LoadWorldPrevious() " + IECount(task.Result));

                            lock (m_mutex)
                            {
                                m_players.InsertRange(0, task.Result.Cast<User>().Reverse());
                                // The user's index moves by exactly the rows inserted above,
                                // keeping the next previous-page skip in step with the list.
                                m_playerIndex += IECount(task.Result);

                                RankFrom(playerRanking - m_playerIndex);
                            }

                            Debug.Log("WDLController::LoadWorldPrevious() end");
                        }
                    })
                );
        }

        /// <summary>
        /// Skips the worse-scored rows already after the user. Example: 11 rows with the user at
        /// index 5 skip 11 - 5 - 1 = 5. No objectId filter is needed, as the user's own score fails
        /// the less-than test.
        /// </summary>
        private Task LoadWorldNext(CancellationToken cancellationToken)
        {
            Debug.Log("WDLController::LoadWorldNext() enter");

            return ParseUser.Query
                .WhereExists("score")
                .WhereLessThan("score", m_playerScore)
                .OrderByDescending("score")
                .Skip(m_players.Count - m_playerIndex - 1)
                .Limit(10)
                .FindAsync(cancellationToken)
                .ContinueWith(task => RunInMainThread(() =>
                    {
                        m_spinner.SetActive(false);

                        if (task.IsFaulted)
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                        else
                        {
                            Debug.Log("WDLController::LoadWorldNext() " + IECount(task.Result));

                            lock (m_mutex)
                            {
                                // Appending below leaves m_playerIndex unchanged; renumbering
                                // gives the new rows ranks continuing from the last one.
                                m_players.AddRange(task.Result.Cast<User>());

                                RankFrom(playerRanking - m_playerIndex);
                            }

                            Debug.Log("WDLController::LoadWorldNext() end");
                        }
                    })
                );
        }

        /// <summary>
        /// Same two-sided first page as LoadWorld, limited to players whose fbId is one of the
        /// gathered friend IDs.
        /// </summary>
        private Task LoadFriends(CancellationToken cancellationToken)
        {
            return Task
                .WhenAll(
                    ParseUser.Query
                    .WhereContainedIn("fbId", m_fbFriendIds)
                    .WhereExists("score")
                    .WhereNotEqualTo("objectId", User.CurrentUser.ObjectId)
                    .WhereGreaterThanOrEqualTo("score", m_playerScore)
                    .OrderBy("score")
                    .Limit(5)
                    .FindAsync(cancellationToken)
                    .ContinueWith(task =>
                        {
                            lock (m_mutex)
                                m_players.InsertRange(0, task.Result.Cast<User>().Reverse());
                        }),
                    ParseUser.Query
                    .WhereContainedIn("fbId", m_fbFriendIds)
                    .WhereExists("score")
                    .WhereLessThan("score", m_playerScore)
                    .OrderByDescending("score")
                    .Limit(5)
                    .FindAsync(cancellationToken)
                    .ContinueWith(task =>
                        {
                            lock (m_mutex)
                                m_players.AddRange(task.Result.Cast<User>());
                        })
                )
                .ContinueWith(task =>
                    {
                        RunInMainThread(() =>
                            {
                                m_scroll.gameObject.SetActive(true);
                                m_spinner.SetActive(false);
                            });

                        // Unlike LoadWorld, a fault here keeps whatever partial results were
                        // inserted. Friends are ranked by their place among the friends shown.
                        cancellationToken.ThrowIfCancellationRequested();

                        lock (m_mutex)
                        {
                            // m_playerIndex is still needed as the skip count for later friend
                            // pages, even though ranks here start at 0.
                            m_playerIndex = m_players.FindIndex(u => u.HasSameId(User.CurrentUser));

                            RankFrom(0);
                        }

                        if (task.IsFaulted)
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                    });
        }

        /// <summary>
        /// Pages friends above the user like LoadWorldPrevious, but renumbers from 0 because friend
        /// ranks are list positions.
        /// </summary>
        private Task LoadFriendsPrevious(CancellationToken cancellationToken)
        {
            return ParseUser.Query
                .WhereContainedIn("fbId", m_fbFriendIds)
                .WhereExists("score")
                .WhereNotEqualTo("objectId", User.CurrentUser.ObjectId)
                .WhereGreaterThanOrEqualTo("score", m_playerScore)
                .OrderBy("score")
                .Skip(m_playerIndex)
                .Limit(10)
                .FindAsync(cancellationToken)
                .ContinueWith(task => RunInMainThread(() =>
                    {
                        m_spinner.SetActive(false);

                        if (task.IsFaulted)
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                        else
                            lock (m_mutex)
                            {
                                m_players.InsertRange(0, task.Result.Cast<User>().Reverse());
                                m_playerIndex += IECount(task.Result);

                                RankFrom(0);
                            }
                    })
                );
        }

        /// <summary>
        /// Pages friends below the user with the same skip rule as LoadWorldNext.
        /// </summary>
        private Task LoadFriendsNext(CancellationToken cancellationToken)
        {
            return ParseUser.Query
                .WhereContainedIn("fbId", m_fbFriendIds)
                .WhereExists("score")
                .WhereLessThan("score", m_playerScore)
                .OrderByDescending("score")
                .Skip(m_players.Count - m_playerIndex - 1)
                .Limit(10)
                .FindAsync(cancellationToken)
                .ContinueWith(task => RunInMainThread(() =>
                    {
                        m_spinner.SetActive(false);

                        if (task.IsFaulted)
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                        else
                            lock (m_mutex)
                            {
                                m_players.AddRange(task.Result.Cast<User>());

                                RankFrom(0);
                            }
                    })
                );
        }

        /// <summary>
        /// Invites at once when signed in; otherwise sets m_invite and signs in, and
        /// FBLoginFinished sends the invite.
        /// </summary>
        public void InviteFriends()
        {
            if (SoomlaProfile.IsLoggedIn(Provider.FACEBOOK))
                DoInviteFriends();
            else
            {
                m_invite = true;
                SoomlaProfile.Login(Provider.FACEBOOK);
            }
        }

        /// <summary>
        /// Clears m_invite first so a later sign-in event does not send the invite again.
        /// </summary>
        private void DoInviteFriends()
        {
            m_invite = false;

            SoomlaProfile.Invite(Provider.FACEBOOK,
                                 "Come wreck some cars on Extreme Gear, it's frigging awesome.",
                                 null,
                                 string.Empty);
        }

        /// <summary>
        /// Handles every finished Facebook sign-in by restarting the contacts fetch from its first
        /// page and sending a pending invite. The spinner covers the wait for contacts that a
        /// pending friends switch needs.
        /// </summary>
        private void FBLoginFinished(UserProfile user, bool autologin, string payload)
        {
            if (m_loadFriends)
                m_spinner.SetActive(true);

            SoomlaProfile.GetContacts(Provider.FACEBOOK, reset: true, payload: string.Empty);

            if (m_invite)
                DoInviteFriends();
        }

        /// <summary>
        /// Receives one page of contacts at a time and adds its IDs; while HasMore is set it asks
        /// for the next page with reset: false. Only after the last page does a pending friends
        /// switch load, so its query sees every gathered ID.
        /// </summary>
        private void FBGotFriends(Provider provider, SocialPageData<UserProfile> profiles, string payload)
        {
            m_fbFriendIds.AddRange(profiles.PageData.ConvertAll(p => p.ProfileId));
                                
            if (profiles.HasMore)
                SoomlaProfile.GetContacts(Provider.FACEBOOK, reset: false, payload: string.Empty);
            else if (m_loadFriends)
                SwitchTo(m_friends);
        }
    }
}
