/*
 * Shows a gas-wait popup with a live countdown to the next tank fill. It asks to be shown only
 * when the tank is empty and not already set to fill, and at most once every ten minutes, with the
 * time of each show recorded in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;

namespace MELDENEX
{
    public class GasPopup : Popup
    {
        public string m_waitFormat;
        public Text m_waitLabel;

        public override int priority { get { return 3; } }

        public override bool WantsToBeShown()
        {
            if (GasTank.instance.quantity > 0 || GasTank.instance.willBeFilled)
                return false;

            var lastShow = KeyValueStorageCache.GetDate("popup.gas.shown");
            // An unset date means the popup was never shown, so it is wanted at once.
            return lastShow == default(DateTime) || (DateTime.UtcNow - lastShow).TotalMinutes > 10.0;
        }

        void Start()
        {
            KeyValueStorageCache.Set("popup.gas.shown", DateTime.UtcNow);
        }

        void Update()
        {
            var remaining = GasTank.instance.GetNextFillDate() - DateTime.UtcNow;
            if (remaining < TimeSpan.Zero)
                remaining = TimeSpan.Zero;
            // The remaining time is clamped at zero and split into whole minutes and seconds, so 2
            // minutes 5 seconds passes 2 and 5 to m_waitFormat.
            m_waitLabel.text = string.Format(m_waitFormat, (int)remaining.TotalMinutes, remaining.Seconds);
        }
    }
}
