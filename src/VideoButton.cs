/*
 * Shows a rewarded-video button only when a video is loaded and the player holds fewer than a set
 * count of an item, and grants a reward after enough full views. Click stores the clicked button
 * in the shared s_opener, pauses music and shows the ad. The closed event resumes music, and the
 * fully-watched event credits only that opener. Views are counted per placement in
 * KeyValueStorageCache.
 */
using Soomla.Store;
using UnityEngine;

namespace MELDENEX
{
    public class VideoButton : MonoBehaviour
    {
        public string m_placementName;
		public int m_viewsNeeded;
		public string m_earningsText;
		
		public string m_conditionItemId;
		public int m_conditionItemHigherBound;
		
		public string m_earningItemId;
		public int m_earningAmount;
		
		private void Awake()
		{
			Ads.instance.OnVideoLoaded += VideoLoaded;
			Ads.instance.OnVideoClosed += VideoAdClosed;
            Ads.instance.OnVideoFullyWatched += VideoAdRewarded;
		}

		private void Start()
		{
			if (!Ads.instance.IsVideoLoaded() && MeetsCondition())
				Ads.instance.LoadVideo();

			gameObject.SetActive(Ads.instance.IsVideoLoaded() && MeetsCondition());
		}

		/// <summary>
		/// With no item id or a bound below 1 there is no condition; with bound 3, the button shows
		/// while the balance is 0 to 2.
		/// </summary>
		private bool MeetsCondition()
		{
			if (string.IsNullOrEmpty(m_conditionItemId)) return true;
			if (m_conditionItemHigherBound < 1) return true;

			return StoreInventory.GetItemBalance(m_conditionItemId) < m_conditionItemHigherBound;
		}

        /// <summary>
        /// Shared by all instances, so only the button that started the ad is credited when several
        /// listen to the same Ads events.
        /// </summary>
        private static VideoButton s_opener;

        private void OnDestroy()
		{
			Ads.instance.OnVideoLoaded -= VideoLoaded;
			Ads.instance.OnVideoClosed -= VideoAdClosed;
            Ads.instance.OnVideoFullyWatched -= VideoAdRewarded;
		}

		public void Click()
		{
		    s_opener = this;
            MusicController.Instance.Pause();
			Ads.instance.ShowVideo();
		}
		
		private void VideoLoaded()
		{
			gameObject.SetActive(MeetsCondition());
		}

        private void VideoAdClosed()
        {
            if (s_opener == this)
                s_opener = null;

            MusicController.Instance.Unpause();
        }

	    private void VideoAdRewarded()
	    {
			// Only my opener is notified for the ads view
            if (s_opener != this) return;
			
	        // The count is per placement: with m_viewsNeeded 3, views go 1, 2, and the third
	        // grants the item and resets the count to 0.
	        string key = string.Format("videoads.{0}.views", m_placementName);
	        int views = KeyValueStorageCache.GetInt(key);

	        views++;
			
			if (views >= m_viewsNeeded)
			{
				StoreInventory.GiveItem(m_earningItemId, m_earningAmount);
				views = 0;
			}
			else
			{
				RewardedVideoPopup.ShowRewardedVideoPopup(this, views, m_earningsText);
			}
						
			KeyValueStorageCache.Set(key, views);
		}
    }
}
