/*
 * Shows the credits popup only when the credits balance is 2000 or less and the popup was either
 * never shown or last shown more than 20 minutes ago; Start records the time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using N2;
using Soomla.Store;

namespace MELDENEX {

public class CreditsPopup : Popup {

	public override int priority {
		get { return 2; }
	}

	public override bool WantsToBeShown() {
		if (StoreInventory.GetItemBalance("credits") > 2000) {
			return false;
		}

		var last = KeyValueStorageCache.GetDate("popup.credits.shown");

		return last == default(System.DateTime) || (System.DateTime.UtcNow - last).TotalMinutes > 20;
	}

	void Start() {
		KeyValueStorageCache.Set("popup.credits.shown", System.DateTime.UtcNow);
	}

}

}
