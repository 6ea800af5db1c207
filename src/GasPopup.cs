using System;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;

namespace MELDENEX
{
    /// <summary>
    /// Shown when the tank is empty and no refill is pending, at most once every 10 minutes.
    /// </summary>
    public class GasPopup : Popup
    {
        public string m_waitFormat;
        public Text m_waitLabel;
        DateTime m_nextFill;

        public override int priority { get { return 3; } }

        public override bool WantsToBeShown()
        {
            if (GasTank.instance.quantity > 0 || GasTank.instance.willBeFilled)
                return false;

            var lastShow = KeyValueStorageCache.GetDate("popup.gas.shown");
            // A date that was never stored reads as default(DateTime), which counts as never
            // shown.
            return lastShow == default(DateTime) || (DateTime.UtcNow - lastShow).TotalMinutes > 10.0;
        }

        void OnEnable()
        {
            m_nextFill = GasTank.instance.GetNextFillDate();
        }

        void Start()
        {
            KeyValueStorageCache.Set("popup.gas.shown", DateTime.UtcNow);
        }

        void Update()
        {
            var remaining = m_nextFill - DateTime.UtcNow;
            // Only the Minutes and Seconds parts are shown, so a wait of 1h05m displays as 5
            // minutes, and past the fill time both go negative.
            m_waitLabel.text = string.Format(m_waitFormat, remaining.Minutes, remaining.Seconds);
        }
    }
}
