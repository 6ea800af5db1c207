/*
 * Registers the Parse subclasses and keeps the current user's Parse inventory in step with the
 * local store. Balance changes are written into the inventory and saved later by a coroutine;
 * RestoreInventory copies server balances into the store.
 */
using Parse;
using Soomla.Store;
using System.Collections;
using UnityEngine;

namespace MELDENEX {
	public class ParseStuff : MonoBehaviour {

		IEnumerator m_saveRoutine;
		static bool s_ignoreEvents;

		void Awake() {
			ParseObject.RegisterSubclass<User>();
			ParseObject.RegisterSubclass<Statistics>();
			ParseObject.RegisterSubclass<Inventory>();

			StoreEvents.OnCurrencyBalanceChanged += OnBalanceChanged<VirtualCurrency>;
			StoreEvents.OnGoodBalanceChanged += OnBalanceChanged<VirtualGood>;
		}

		void OnDestroy() {
			StoreEvents.OnCurrencyBalanceChanged -= OnBalanceChanged<VirtualCurrency>;
			StoreEvents.OnGoodBalanceChanged -= OnBalanceChanged<VirtualGood>;
		}

		void OnBalanceChanged<T>(T item, int balance, int amount) where T:VirtualItem  {
			if (s_ignoreEvents) {
				return;
			}
			User.CurrentUser.inventory.SetBalance(item.ItemId, balance);
			// A pending save is stopped and rescheduled, so a burst of changes ends in one save.
			if (m_saveRoutine != null) {
				StopCoroutine(m_saveRoutine);
			}
			m_saveRoutine = this.CallLater(1f, () => {
				User.CurrentUser.inventory.SaveAsync();
				m_saveRoutine = null;
			});
			StartCoroutine(m_saveRoutine);
		}

		public static void RestoreInventory(Inventory inv) {
			Debug.Log("Restoring inventory");
			// Stops OnBalanceChanged from writing back the balances given here; the flag is static
			// and shared by every instance.
			s_ignoreEvents = true;
			foreach (var kv in inv.itemsBalance) {
				VirtualItem item = null;
				try {
					item = StoreInfo.GetItemByItemId(kv.Key);
				} catch (VirtualItemNotFoundException) {
					Debug.Log("Unknown item " + kv.Key);
				}
				if (item != null) {
					// Gives the difference from the local balance: 5 on the server and 3 locally
					// gives 2.
					item.Give(kv.Value - item.GetBalance());
				}
			}
			s_ignoreEvents = false;
		}
	}
}
