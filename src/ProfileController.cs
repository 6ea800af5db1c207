/*
 * Fills a profile screen with the player's name, lifetime statistics, most-played car and arena,
 * and account email, then writes edits back to the current Parse user. Name edits are saved after
 * a two-second delay through a single pending coroutine, and AccountSave cancels that coroutine
 * before running its own save. AccountSave checks the email and password, locks the form and shows
 * a spinner while SaveAsync runs, then restores the controls and reports the result. The save
 * continuation runs off the main thread, so its UI changes go through RunInMainThread.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Parse;

namespace MELDENEX
{
    public class ProfileController : MultithreadedBehaviour
    {
        public InputField m_playerName;

        public Text m_games;
        public Text m_victories;
        public Text m_rank;
        public Text m_kills;
        public Text m_deaths;
        public Text m_forfeits;
        public Text m_car;

        public Text m_arena;

        public Text m_money;
        public Text m_backflips;

        public LevelDatabase m_levels;
        public CarDefinitionsDatabase m_cars;

        public InputField m_email;
        public InputField m_password;
        public GameObject m_spinner;
        public GameObject m_saveButton;
        public GameObject m_restoreButton;
        public Text m_info;

        /// <summary>
        /// Pending delayed save started by PlayerNameChanged; it is kept so a newer name edit or an
        /// explicit account save can stop it before it fires.
        /// </summary>
        IEnumerator m_saveRoutine;
        /// <summary>
        /// True once the user has an email. While it is true the email field stays read-only and
        /// AccountSave no longer copies the field into the user.
        /// </summary>
        bool m_emailSet;

        void Start()
        {
            m_playerName.text = User.CurrentUser.playerName;

            // Pairs each level's display name with its play count, and each car's display name
            // with its use count, so both lists can be ranked below.
            var arenas = Array.ConvertAll(m_levels.m_items, l => new KeyValuePair<string, int>(l.displayName, PlayerStatistics.GetGamesPlayed(l.m_sceneName)));
            var cars = Array.ConvertAll(m_cars.m_models, c => new KeyValuePair<string, int>(c.displayName, PlayerStatistics.GetTimesCarUsed(c.m_id)));

            // Sorts by count, highest first, so element 0 is the most used; counts 3, 7, 0 become
            // 7, 3, 0.
            Array.Sort(arenas, (a, b) => b.Value - a.Value);
            Array.Sort(cars, (a, b) => b.Value - a.Value);

            m_games.text = PlayerStatistics.gamesPlayed.ToString();
            m_victories.text = PlayerStatistics.victories.ToString();
            m_rank.text = PlayerStatistics.averagePosition.ToString("0.#");
            m_kills.text = PlayerStatistics.kills.ToString();
            m_deaths.text = PlayerStatistics.deaths.ToString();
            m_forfeits.text = PlayerStatistics.forfeits.ToString();
            // If even the top entry has a count of zero, nothing has been used yet, so a dash is
            // shown instead of an arbitrary first name.
            m_car.text = cars[0].Value == 0 ? "--" : cars[0].Key;
            m_arena.text = arenas[0].Value == 0 ? "--" : arenas[0].Key;

            m_money.text = PlayerStatistics.moneyEarned.ToString();
            m_backflips.text = PlayerStatistics.backflips.ToString();

            m_email.text = User.CurrentUser.Email ?? string.Empty;
            // An existing email makes the field read-only, because AccountSave also uses the email
            // as the username.
            m_emailSet = !string.IsNullOrEmpty(m_email.text);
            m_email.interactable = !m_emailSet;

            m_restoreButton.SetActive(false);
        }

        void OnDisable()
        {
            m_info.enabled = false;
        }

        public void PlayerNameChanged(string newName)
        {
            // An empty name is ignored, so clearing the field leaves the stored name unchanged.
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            User.CurrentUser.playerName = newName;

            // Each change restarts the two-second delay, so several changes within two seconds
            // produce a single save after the last one.
            if (m_saveRoutine != null)
            {
                StopCoroutine(m_saveRoutine);
            }

            m_saveRoutine = Cx.CallLater(this, 2f, () => User.CurrentUser.SaveAsync());
            StartCoroutine(m_saveRoutine);
        }

        public void AccountSave()
        {
            // Only a user without an email can set one. The address is lowercased before it is
            // validated, then stored as both username and email.
            if (!m_emailSet && !string.IsNullOrEmpty(m_email.text))
            {
                m_email.text = m_email.text.ToLower();

                if (!Email.IsValid(m_email.text))
                {
                    m_info.text = "Invalid email address";
                    m_info.color = Color.red;
                    m_info.enabled = true;
                    return;
                }

                User.CurrentUser.Username = m_email.text;
                User.CurrentUser.Email = m_email.text;
            }

            // A password is applied only when an email exists, either one already set or one
            // entered above.
            if (!string.IsNullOrEmpty(m_password.text))
            {
                if (string.IsNullOrEmpty(m_email.text))
                {
                    m_info.text = "A password without an email address won't be of any use. Please provide one.";
                    m_info.color = Color.red;
                    m_info.enabled = true;
                    return;
                }

                User.CurrentUser.Password = m_password.text;
            }

            // If nothing on the user has changed, the save is reported as done without a network
            // call.
            if (!User.CurrentUser.IsDirty)
            {
                m_info.text = "Saved";
                m_info.color = Color.green;
                m_info.enabled = true;
                return;
            }

            // Cancels the pending delayed name save. The name is already on the user object, so
            // the save below includes it.
            if (m_saveRoutine != null)
            {
                StopCoroutine(m_saveRoutine);
                m_saveRoutine = null;
            }

            // Locks all input and swaps the save button for the spinner, so a second save cannot
            // start while this one runs.
            m_playerName.interactable = false;
            m_email.interactable = false;
            m_password.interactable = false;
            m_info.enabled = false;
            m_saveButton.SetActive(false);
            m_spinner.SetActive(true);

            // The continuation runs on a background thread; only the UI work is sent back to the
            // main thread.
            User.CurrentUser.SaveAsync().ContinueWith(task => 
            {
                RunInMainThread(() =>
                {
                    m_playerName.interactable = true;
                    m_email.interactable = !m_emailSet;
                    m_password.interactable = true;
                    m_saveButton.SetActive(true);
                    m_spinner.SetActive(false);
                });

                if (task.IsCanceled || task.IsFaulted)
                {
                    // Only the first inner exception is used to choose the message.
                    var e = task.Exception.InnerExceptions[0];

                    var message = "Error. Please check your internet connection.";
                    // Errors that are not Parse errors keep OtherCause, which falls through the
                    // switch and leaves the generic connection message.
                    var parseExceptionCode = Parse.ParseException.ErrorCode.OtherCause;

                    if (e is ParseException)
                    {
                        parseExceptionCode = ((ParseException)e).Code;
                    }
                    else if (e is Parse.ParseException)
                    {
                        parseExceptionCode = ((Parse.ParseException)e).Code;
                    }

                    switch (parseExceptionCode)
                    {
                        case Parse.ParseException.ErrorCode.UsernameTaken:
                        case Parse.ParseException.ErrorCode.EmailTaken:
                            message = "This email address is already registered.";
                            break;

                        case Parse.ParseException.ErrorCode.InvalidEmailAddress:
                            message = "Invalid email address.";
                            break;
                    }

                    RunInMainThread(() =>
                    {
                        m_info.text = message;
                        m_info.color = Color.red;
                        m_info.enabled = true;
                    });

                    UnityEngine.Debug.LogError(string.Format("{0} ({1})\n{2}", e.Message, parseExceptionCode, e.StackTrace));
                }
                else 
                {
                    // After a successful save that set a new email, the field becomes read-only,
                    // as Start would make it.
                    if (!m_emailSet && !string.IsNullOrEmpty(m_email.text))
                    {
                        m_emailSet = true;
                        RunInMainThread(() => m_email.interactable = false);
                    }

                    RunInMainThread(() =>
                    {
                        // Clears the password field after a successful save, so it does not stay
                        // filled.
                        m_password.text = string.Empty;

                        m_info.text = "Saved";
                        m_info.color = Color.green;
                        m_info.enabled = true;
                    });
                }

            });
        }

        public void RestorePurchases()
        {
        }
    }
}
