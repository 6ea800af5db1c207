/*
 * Shows the current user's 1-based worldwide rank as separate digit texts, with the change since
 * the stored midnight rank, and passes the 0-based rank to the WDLController so its rows can be
 * numbered. Start refreshes the user's score and ranking fields, then counts the players scoring
 * at least as much. Each step rethrows the previous step's first error so the final step logs it.
 * Once the rank is shown, Update slides the panel's pivot right until it reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;
using Parse;
using MELDENEX.UI;

namespace MELDENEX
{
    public class WDLSummary : MultithreadedBehaviour
    {
        public GameObject m_ranking;
        /// <summary>
        /// Width added to this panel for each extra digit object created.
        /// </summary>
        public int m_widthIncrease;
        public Text m_progression;
        public Image m_progressionArrow;
        public WDLController m_WDL;

        private Text[] m_rankingTexts;
        /// <summary>
        /// Set by ShowRanking; Update moves the pivot only while it is true.
        /// </summary>
        private bool m_animating = false;

        private void Awake()
        {
            m_rankingTexts = m_ranking.GetComponentsInChildren<Text>();
        }

        private void Start()
        {
            User.CurrentUser
                .FetchFieldsAsync(new string[] { "score", "ranking" })
                .ContinueWith((Task<User> task) =>
                    {
                        if (task.IsFaulted || task.IsCanceled)
                            throw task.Exception.InnerExceptions[0];

                        // A null score is passed on as null, and the next step turns it into -1 so
                        // no ranking is shown, after ranking the board from the players with a score.
                        return Task.FromResult(task.Result.WDLScore);
                    })
                .Unwrap()
                .ContinueWith((Task<int?> task) =>
                    {
                        if (task.IsFaulted || task.IsCanceled)
                            throw task.Exception.InnerExceptions[0];

                        // Counting players scoring at least the user's score includes the user, so
                        // the count is a 1-based rank with equal scores placed ahead. Example:
                        // seven such players give rank 7.
                        if (task.Result.HasValue)
                            return ParseUser.Query
                                .WhereExists("score")
                                .WhereGreaterThanOrEqualTo("score", task.Result.Value)
                                .CountAsync();
                        else
                            // Such a player comes after every player with a score.
                            return ParseUser.Query
                                .WhereExists("score")
                                .CountAsync()
                                .ContinueWith(countTask =>
                                    {
                                        if (countTask.IsFaulted || countTask.IsCanceled)
                                            throw countTask.Exception.InnerExceptions[0];

                                        RunInMainThread(() => { m_WDL.playerRanking = countTask.Result; });
                                        return -1;
                                    });
                    })
                .Unwrap()
                .ContinueWith(task =>
                    {
                        // -1 marks a user with no score, for whom no rank is shown.
                        if (!task.IsCanceled && !task.IsFaulted)
                        {
                            if (task.Result >= 0)
                                RunInMainThread(() => { ShowRanking(task.Result); });
                        }
                        else
                            Debug.LogException(task.Exception.InnerExceptions[0]);
                    });
        }

        /// <summary>
        /// Takes the 1-based rank; the controller is given it 0-based.
        /// </summary>
        private void ShowRanking(int newRanking)
        {
            m_WDL.playerRanking = newRanking-1;

            // Padded to at least four digits: rank 12 gives 0012, while rank 12345 gives five
            // characters and needs one more digit object.
            char[] rankingChars = newRanking.ToString("0000").ToCharArray();

            // Extending the ranking text objects if it has too many digits.
            if (rankingChars.Length > m_rankingTexts.Length)
            {
                Transform firstDigit = m_ranking.transform.GetChild(0);

                for (int i = 0; i < rankingChars.Length - m_rankingTexts.Length; i++)
                {
                    Transform newDigit = (Transform) Instantiate(firstDigit);
                    newDigit.SetParent(m_ranking.transform, false);

                    ((RectTransform) transform).sizeDelta += new Vector2(m_widthIncrease, 0);
                }

                m_rankingTexts = m_ranking.GetComponentsInChildren<Text>(); // We keep our links up to date.
            }

            // Text objects beyond the digit count keep their old text.
            for (int i = 0; i < Mathf.Min(rankingChars.Length, m_rankingTexts.Length); i++)
            {
                m_rankingTexts[i].text = rankingChars[i].ToString();
            }

            // rankingAtMidnight is compared with the 0-based rank, so a smaller number now gives a
            // positive change. Example: midnight 10 and rank 8 give 10 - 7 = +3, shown green.
            // Without a midnight rank the change is 0.
            int change = User.CurrentUser.rankingAtMidnight == null ? 0 : User.CurrentUser.rankingAtMidnight.Value - (newRanking - 1);

            // The format has a positive and a negative section; zero uses the first, so it shows
            // as +0.
            m_progression.text = change.ToString("+0;-0");
            m_progression.color = change > 0 ? Color.green : change < 0 ? Color.red : Color.grey;

            m_progressionArrow.gameObject.SetActive(change != 0);
            // The arrow is flipped vertically when the change is positive; at zero it is hidden.
            m_progressionArrow.transform.localScale = new Vector3(1f, -Mathf.Sign(change), 1f);
            m_progressionArrow.color = m_progression.color;

            m_animating = true;
        }

        /// <summary>
        /// Moves pivot x by the frame time each frame, one pivot unit per second, then clamps it to
        /// 1 and stops.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!m_animating)
                return;

            RectTransform rt = (RectTransform) transform;
            rt.pivot += new Vector2(Time.deltaTime, 0f);

            if (rt.pivot.x > 1f) // Once we reach 1, we're done.
            {
                Vector2 p = rt.pivot;
                p.x = 1f;
                rt.pivot = p;

                m_animating = false;
            }
        }
    }
}
