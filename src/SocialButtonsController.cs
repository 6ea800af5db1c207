/*
 * Handles social buttons that open a Facebook page, a Twitter page or the app rating page. The
 * Facebook like and an opened rating each grant credits once. Presses within half a second of
 * Start are ignored.
 */
using UnityEngine;
using Soomla.Store;
using Soomla.Profile;

namespace MELDENEX
{
    public class SocialButtonsController : MonoBehaviour
    {
        const string keySocial = "social";
        const string keyRate = "social.rated";
        const string keyFacebook = "social.liked";

        float m_enterTime;

        void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so a destroyed controller is not
            // called back by the static event.
            ProfileEvents.OnUserRatingEvent += RatingOpened;
        }

        void Start()
        {
            m_enterTime = Time.time;
        }

        void OnDestroy()
        {
            ProfileEvents.OnUserRatingEvent -= RatingOpened;
        }

        public void FacebookLike()
        {
            if ((Time.time - m_enterTime) < 0.5f)
            {
                return;
            }

            Application.OpenURL("https://www.facebook.com/000000000000000");
            Reward(keyFacebook, 1000);
        }

        public void OpenRating()
        {
            if ((Time.time - m_enterTime) < 0.5f)
            {
                return;
            }

            SoomlaProfile.OpenAppRatingPage();
        }

        void RatingOpened()
        {
            Reward(keyRate, 2000);
        }

        /// <summary>
        /// The stored flag makes each reward one-time: the first call sets it and gives the
        /// credits, and later calls do nothing. RatePopup reads the same rated flag to stop asking.
        /// </summary>
        static void Reward(string key, int amount)
        {
            if (!KeyValueStorageCache.GetBool(key))
            {
                KeyValueStorageCache.Set(key, true);
                StoreInventory.GiveItem("credits", amount);
            }
        }

        public void OpenTwitter()
        {
            if ((Time.time - m_enterTime) < 0.5f)
            {
                return;
            }

            Application.OpenURL("https://twitter.com/examplestudio");
        }
    }
}
