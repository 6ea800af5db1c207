/*
 * Generic base for customization packs of item type T. Each pack is turned into a
 * GenericPurchasable on first request and cached, and these generated items are what enumeration
 * returns. While enabled, it listens for store purchases and logs an analytics event when one of
 * its packs is bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

namespace MELDENEX
{
    public class CustomizationPack<T>
    {
        public string m_name;
        public bool m_free;
        public T[] m_items;
    }

    public class CustomizationPacks<TPack, T> : PurchasableList<GenericPurchasable>
        where TPack : CustomizationPack<T>
    {
        public TPack[] m_packs;
        public Price m_price;

        /// <summary>
        /// Built lazily by GetPacksAsPurchasables and never rebuilt, so later edits to m_packs or
        /// m_price are not reflected.
        /// </summary>
        IPurchasable[] m_purchasables; 

        void OnEnable()
        {
            StoreEvents.OnItemPurchased += ItemPurchased;
        }

        void OnDisable()
        {
            StoreEvents.OnItemPurchased -= ItemPurchased;
        }

        public IPurchasable[] GetPacksAsPurchasables()
        {
            if (m_purchasables == null)
            {
                m_purchasables = new IPurchasable[m_packs.Length];

                for (int i = 0; i < m_packs.Length; i++)
                {
                    GenericPurchasable purchasable = ScriptableObject.CreateInstance<GenericPurchasable>();
                    purchasable.m_name = m_packs[i].m_name;
                    // The resulting id is category, a dot, then the pack index, as in
                    // customization.skinfont.pack0 for SkinFont, because GenericPurchasable.id
                    // joins them.
                    purchasable.m_category = "customization." + typeof(T).Name.ToLower();
                    purchasable.m_id = "pack" + i;
                    // Free packs get an empty price array and are marked lifetime; paid packs all
                    // share the same m_price instance.
                    purchasable.m_prices = m_packs[i].m_free ? new Price[0] : new[] {m_price};
                    purchasable.m_lifetime = m_packs[i].m_free;
                    m_purchasables[i] = purchasable;
                }
            }

            return m_purchasables;
        }

        public override IEnumerator GetEnumerator()
        {
            return GetPacksAsPurchasables().GetEnumerator();
        }

        void ItemPurchased(PurchasableVirtualItem pvi, string payload)
        {
            IPurchasable purchasable = Array.Find(GetPacksAsPurchasables(), p => p.id == pvi.ItemId);
            // Purchases of items that are not one of this list's packs are ignored.
            if (purchasable == null)
                return;
            AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(
                new EventHitBuilder()
                    .SetEventCategory(typeof (T).Name)
                    .SetEventAction("Unlock pack")
                    .SetEventLabel(purchasable.displayName)
            );
        }
    }
}
