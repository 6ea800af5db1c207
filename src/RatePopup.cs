/*
 * Popup that asks the player to rate the game and never appears once the rated flag is set. Each
 * WantsToBeShown call counts one more chance to show it.
 */
using UnityEngine;
using System;

namespace MELDENEX
{
    public class RatePopup : Popup
    {
        public override int priority { get { return 4; } }

        public override bool WantsToBeShown()
        {
            if (KeyValueStorageCache.GetBool("social.rated"))
            {
                return false;
            }

            var asked = KeyValueStorageCache.GetInt("popup.rate.asked") + 1;

            KeyValueStorageCache.Set("popup.rate.asked", asked);

            var lastShow = KeyValueStorageCache.GetDate("popup.rate.shown");

            // The popup qualifies from the fourth call onward, if it has never been shown or was
            // last shown more than fifteen minutes ago; Start resets the count and records the
            // show time.
            return asked > 3 && (lastShow == default(DateTime) || (DateTime.UtcNow - lastShow).TotalMinutes > 15.0);
        }

        void Start()
        {
            KeyValueStorageCache.Set("popup.rate.asked", 0);
            KeyValueStorageCache.Set("popup.rate.shown", DateTime.UtcNow);
        }
    }
}
