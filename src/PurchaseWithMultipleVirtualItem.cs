/*
 * Prices a store item in several virtual items at once, held as parallel arrays of item ids and
 * amounts. It can be built from arrays or from the JSON that toJSONObject writes: an "items" array
 * of objects with "id" and "amount". Buy checks every balance before taking any, then gives one of
 * the associated item and sends the purchase events.
 */
using System;
using System.Linq;
using Soomla;
using Soomla.Store;

using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// A class defining a purchasing type that uses multiple virtual item combined.
	/// 
	/// You can use this class to create a purchasable item that requires to be 
	/// bought with more than one virtual item, pick any amount you want from Virtual
	/// Item 1, Virtual item 2, ... and combine it as you wish. 
	/// Example:
	/// We want to price a pack of flowrs with 20 Gold and 4 diamonds.
	/// 
	/// See <c>PurchasableVirtualItem</c>.
	/// See <c>VirtualItem</c>.
	/// See <c>VirtualItemStorage</c>.
	/// </summary>
	public class PurchaseWithMultipleVirtualItem : PurchaseType
	{
		private const string TAG = "SOOMLA MELDENEX PurchaseWithMultipleVirtualItem";

		private const string JSON_ITEMS = "items";
		private const string JSON_ITEM_ID = "id";
		private const string JSON_ITEM_AMOUNT = "amount";

		/// <summary>
		/// Rejects null, empty or mismatched arrays, so from here on every index is valid in both
		/// arrays.
		/// </summary>
		public PurchaseWithMultipleVirtualItem( string[] itemIds, int[] amounts )
		{
			if( itemIds == null )
			{
				throw new ArgumentNullException( "itemIds" );
			}
			if( amounts == null )
			{
				throw new ArgumentNullException( "amounts" );
			}
			if( itemIds.Length == 0 )
			{
				throw new ArgumentException( "Empty array", "itemIds" );
			}
			if( amounts.Length == 0 )
			{
				throw new ArgumentException( "Empty array", "amounts" );
			}
			if( itemIds.Length != amounts.Length )
			{
				throw new ArgumentException( "Both parameters must have the same length" );
			}

			m_itemIds = itemIds;
			m_amounts = amounts;
		}

		/// <summary>
		/// Reads the shape toJSONObject writes; unlike the array constructor it checks nothing, so
		/// both arrays have the same length but the entries are taken as given.
		/// </summary>
		public PurchaseWithMultipleVirtualItem( JSONObject jsonObject )
		{
			var itemsData = jsonObject[JSON_ITEMS];
			int numItems  = itemsData.Count;
			m_itemIds = new string[numItems];
			m_amounts = new int[numItems];
			for( int i=0; i<numItems; ++i )
			{
				var itemData = itemsData[i];
				m_itemIds[i] = itemData[JSON_ITEM_ID].str;
				// Amounts arrive as JSON numbers; Convert.ToInt32 rounds to the nearest integer
				// with ties to even, so 2.5 becomes 2.
				m_amounts[i] = Convert.ToInt32( itemData[JSON_ITEM_AMOUNT].n );
			}
		}

		public override void Buy( string payload )
		{
			string log = "Trying to buy a " + AssociatedItem.Name + " with ";
			for( int i=0; i<m_itemIds.Length; ++i )
			{
				log += m_amounts[i] + " pieces of " + m_itemIds[i];
				if( i < (m_itemIds.Length-1) )
				{
					log += " and ";
				}
			}
			SoomlaUtils.LogDebug( TAG, log );

			// An id with no store item maps to null here; Buy then returns without sending any
			// event or taking anything.
			var items = Array.ConvertAll( m_itemIds, GetVirtualItem );
			foreach( var item in items )
			{
				if( item == null )
				{
					return;
				}
			}

			JSONObject eventJSON = new JSONObject();
			eventJSON.AddField( "itemId", AssociatedItem.ItemId );
			StoreEvents.Instance.onItemPurchaseStarted( eventJSON.print( false ), true );

			// All balances are checked before any Take, so a shortfall in any one item throws with
			// nothing deducted; this check runs after the started event has been sent.
			for( int i=0; i<items.Length; ++i )
			{
				if( items[i].GetBalance() < m_amounts[i] ) 
				{
					throw new InsufficientFundsException( m_itemIds[i] ); 
				}
			}
			for( int i=0; i<items.Length; ++i )
			{
				items[i].Take( m_amounts[i] );
			}
			AssociatedItem.Give( 1 );

			// The purchased event is queued to run later and carries the payload passed to Buy.
			StoreEvents.Instance.RunLater( ()=>
			{
				eventJSON = new JSONObject();
				eventJSON.AddField( "itemId", AssociatedItem.ItemId );
				eventJSON.AddField( "payload", payload );
				StoreEvents.Instance.onItemPurchased( eventJSON.print( false ), true );
			});
		}

		public override bool CanAfford()
		{
			for( int i=0; i<m_itemIds.Length; ++i )
			{
				var virtualItem = GetVirtualItem( m_itemIds[i] );
				if( virtualItem.GetBalance() < m_amounts[i] )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Example: ids credits and gold with amounts 20 and 4 give "credits: 20, gold: 4".
		/// </summary>
		public override string GetPrice()
		{
			string price = string.Empty;
			for( int i=0; i<m_itemIds.Length; ++i )
			{
				price += m_itemIds[i] + ": " + m_amounts[i];
				if( i < (m_itemIds.Length-1) )
				{
					price += ", ";
				}
			}

			return price;
		}

		public override JSONObject toJSONObject()
		{
			var itemsData = new JSONObject( JSONObject.Type.OBJECT );

			JSONObject dataArray = new JSONObject( JSONObject.Type.ARRAY );
			for( int i=0; i<m_itemIds.Length; ++i )
			{
				var itemData = new JSONObject( JSONObject.Type.OBJECT );
				itemData.AddField( JSON_ITEM_ID, m_itemIds[i] );
				itemData.AddField( JSON_ITEM_AMOUNT, m_amounts[i] );
				dataArray.Add( itemData );
			}
			itemsData.AddField( JSON_ITEMS, dataArray );

			return itemsData;
		}

		/// <summary>
		/// Logs and returns null when the store has no item with this id.
		/// </summary>
		private static VirtualItem GetVirtualItem( string itemId )
		{
			VirtualItem result = null;
			try
			{
				result = StoreInfo.GetItemByItemId( itemId );
			}
			catch( VirtualItemNotFoundException )
			{
				SoomlaUtils.LogError( TAG, "Target virtual item doesn't exist !" );
			}

			return result;
		}

		/// <summary>
		/// Parallel arrays: amount i belongs to item id i.
		/// </summary>
		private readonly string[] m_itemIds;
		private readonly int[] m_amounts;
	}
}
