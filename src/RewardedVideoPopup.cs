/*
 * Popup opened only through ShowRewardedVideoPopup, because WantsToBeShown always declines. It
 * reports video progress and lets NextVideo replay the button that opened it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
    public class RewardedVideoPopup : Popup
    {
        public Text m_text;
        public string m_format;

        VideoButton m_openedBy;

        public override bool WantsToBeShown()
        {
            return false;
        }

        public override int priority { get { return -1; } }

        public static void ShowRewardedVideoPopup(VideoButton sender, int views, string earnings)
        {
            var instance = PopupController.instance.ShowPopup<RewardedVideoPopup>();
            
            // m_format receives views watched as {0}, views still needed as {1} and earnings as
            // {2}.
            instance.m_text.text = string.Format(instance.m_format, views, sender.m_viewsNeeded - views, earnings);
            instance.m_openedBy = sender;
        }

        public void NextVideo()
        {
            m_openedBy.Click();
        }
    }
}
