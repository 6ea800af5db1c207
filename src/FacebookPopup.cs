/*
 * Offers the Facebook popup unless "social.liked" is set. Each call to WantsToBeShown increments a
 * stored counter, so it returns true only from the fifth call after a reset onward, and only when
 * the popup was never shown or was last shown more than 20 minutes ago. Start resets the counter
 * and records the time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using N2;

namespace MELDENEX {

public class FacebookPopup : Popup {

	public override int priority {
		get { return 5; }
	}

	public override bool WantsToBeShown() {
		if (KeyValueStorageCache.GetBool("social.liked")) {
			return false;
		}

		var asked = KeyValueStorageCache.GetInt("popup.facebook.asked") + 1;
		KeyValueStorageCache.Set("popup.facebook.asked", asked);

		var last = KeyValueStorageCache.GetDate("popup.facebook.shown");

		return asked > 4 && (last == default(System.DateTime) || (System.DateTime.UtcNow - last).TotalMinutes > 20);
	}

	void Start() {
		KeyValueStorageCache.Set("popup.facebook.asked", 0);
		KeyValueStorageCache.Set("popup.facebook.shown", System.DateTime.UtcNow);
	}

}

}
