/*
 * A UI list component that keeps one CollectionItem child per datasource entry and records which
 * entry positions are selected. Each frame it compares the datasource count with the count it last
 * built for, then activates, deactivates or instantiates children so that the first count children
 * are active; a child's sibling index is its entry index. The selection is an int array of
 * indices, limited by the selection mode and allowNoSelection. It changes through the
 * selectedIndices and selectedIndex setters or through OnItemPressed, which items call when
 * pressed, and each change fires the events for the current mode. Entries are read by walking the
 * datasource enumerator from its start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace MELDENEX.UI
{
	public class Collection : UIBehaviour
	{
		// API
		public enum SelectionMode
		{
			None,
			Single,
			Multiple
		}
		
		[Serializable]
		public class SelectionChangeIndicesEvent : UnityEvent<int[]> {}
		[Serializable]
		public class SelectionChangeItemsEvent   : UnityEvent<object[]> {}
		[Serializable]
		public class SelectionChangeIndexEvent   : UnityEvent<int> {}
		[Serializable]
		public class SelectionChangeItemEvent    : UnityEvent<object> {}

		/// <summary>
		/// Single mode fires only the index and item events, and Multiple mode fires only the
		/// indices and items events, from OnSelectionUpdate.
		/// </summary>
		public SelectionChangeIndicesEvent onSelectionChangeIndices;
		public SelectionChangeItemsEvent onSelectionChangeItems;
		public SelectionChangeIndexEvent onSelectionChangeIndex;
		public SelectionChangeItemEvent onSelectionChangeItem;

		/// <summary>
		/// Cloned whenever an entry needs a child at a position past the existing children.
		/// </summary>
		public CollectionItem m_itemPrefab;

		/// <summary>
		/// Number of children made active by the last rebuild, so CheckAndRebuildItems only touches
		/// children between this count and the current count.
		/// </summary>
		private int m_previousItemCount;

		/// <summary>
		/// Stored as a UnityEngine.Object so Unity can serialize it; the datasource property casts
		/// it back to IDatasource.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		private UnityEngine.Object m_datasource;
		[SerializeField]
		private SelectionMode m_selectionMode = SelectionMode.Single;
		[SerializeField]
		private bool m_allowNoSelection = true;
		
		public IDatasource datasource
		{
			get { return m_datasource as IDatasource; }
			// A value that is not null and not a UnityEngine.Object is ignored without error. A
			// different datasource triggers an immediate rebuild, which compares counts only, so
			// existing children are reused.
			set { if ((object)m_datasource != (object)value) { if (value == null || value is UnityEngine.Object) { m_datasource = (UnityEngine.Object)value; CheckAndRebuildItems(); } } }
		}
		
		public int count
		{
			get { return datasource == null ? 0 : datasource.Count; }
		}
		
		// Selection is made with the indices.
		// Can only be empty if SelectionMode is None or if allowNoSelection is true
		// selectedIndices = new int[]	Unselect all items
		public virtual SelectionMode selectionMode
		{
			get { return m_selectionMode; }
			// Trims or pads the selection without firing events. Going from Multiple with {3,5} to
			// Single keeps {3}; an empty selection with allowNoSelection off becomes {0}, because
			// a new int[1] holds zero.
			set
			{
				switch(value)
				{
				case SelectionMode.None:     m_selectedIndices = new int[0]; break;
				case SelectionMode.Single:   if (m_selectedIndices.Length > 0) m_selectedIndices = new [] { m_selectedIndices[0] }; else if (!m_allowNoSelection) m_selectedIndices = new int[1];	break;
				case SelectionMode.Multiple: if (!m_allowNoSelection && m_selectedIndices.Length == 0) m_selectedIndices = new int[1]; break;
				default:					 throw new ArgumentException();
				}
				m_selectionMode = value;
			 }
		}
		
		public virtual bool allowNoSelection
		{
			get { return m_allowNoSelection; }
			set
			{
				if (value == m_allowNoSelection)
					return;
				// Turning allowNoSelection off while nothing is selected selects index 0, again
				// without events.
				if (!value && m_selectionMode != SelectionMode.None && m_selectedIndices.Length == 0) m_selectedIndices = new int[1];
				m_allowNoSelection = value;
			}
		}

		/// <summary>
		/// Checked only by OnItemPressed; the selectedIndices and selectedIndex setters ignore it.
		/// </summary>
		public bool preventSelectionChange
		{
			get;
			set;
		}

		public int[] selectedIndices
		{
			get { return m_selectedIndices; }
			set
			{
				// The caller's array is stored as is. OnItemPressed may later shift and resize the
				// stored selection in place.
				if (value == null)
					throw new ArgumentNullException();
				if (Array.Exists(value, (v) => { return v < 0; }))
					throw new ArgumentOutOfRangeException();
				switch (m_selectionMode)
				{
				case SelectionMode.None:     if (value.Length > 0) throw new InvalidOperationException(); break;
				case SelectionMode.Single:   if (value.Length > 1) throw new ArgumentException(); if (value.Length == 0 && !m_allowNoSelection) throw new ArgumentException(); if (value.Length == 1 && value[0] >= datasource.Count) throw new ArgumentOutOfRangeException(); break;
				case SelectionMode.Multiple: if (value.Length == 0 && !m_allowNoSelection) throw new ArgumentException(); if (value.Length > 0 && Array.FindIndex(value, (v) => { return v >= datasource.Count; } ) != -1) throw new ArgumentOutOfRangeException(); break;
				}
				m_selectedIndices = value;
				OnSelectionUpdate();
			}
		}
		
		public int selectedIndex
		{
			get { return m_selectedIndices.Length <= 0 ? -1 : m_selectedIndices[0]; }
			set
			{
				// -1 clears the selection directly, skipping the mode and allowNoSelection checks
				// that every other value goes through in selectedIndices.
				if (value == -1)
				{
					m_selectedIndices = new int[0];
					OnSelectionUpdate();
				}
				else
					selectedIndices = new int[] { value };
			}
		}
		
		public object[] selectedItems
		{
			// Calls GetItem once per index, so n selected indices walk the datasource n times.
			get { return IEnumerableExtensions.ConvertAll<int, object>(m_selectedIndices, (v) => { return GetItem(v); }); }
		}
		
		public object selectedItem
		{
			get { return m_selectedIndices.Length <= 0 ? null : GetItem(m_selectedIndices[0]); }
		}

		// Because a datasource is an IEnumerable, we can't access its value directly with an index. But can iterate on until we reach the index value.
		public object GetItem(int index)
		{
			// Each call creates a fresh enumerator, so reading entry 9 costs ten MoveNext calls.
			System.Collections.IEnumerator e = datasource.GetEnumerator();
			// MoveNext is called index + 1 times because the enumerator starts before the first element.
			for (int i = 0; i <= index; i++)
				e.MoveNext();					
			return e.Current;
		}

		protected override void Start()
		{
			base.Start();
			// Children present in the scene, or made by a datasource set before Start, are
			// destroyed at once and m_previousItemCount starts again at zero, so the rebuild
			// below makes one item per datasource entry.
			for (int i = transform.childCount - 1; i >= 0; i--)
				UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);
			m_previousItemCount = 0;
			CheckAndRebuildItems();
		}

		/// <summary>
		/// Polling every frame picks up changes in the datasource count without any notification
		/// from the datasource.
		/// </summary>
		protected virtual void Update()
		{
			CheckAndRebuildItems();
		}

		/// <summary>
		/// With 5 previously active and a count of 3, children 3 and 4 are deactivated. If the
		/// count later becomes 6, children 3 and 4 are reactivated and a sixth child is
		/// instantiated, landing at sibling index 5 because it is appended last.
		/// </summary>
		private void CheckAndRebuildItems()
		{
			for (int i = count; i < m_previousItemCount; i++)
			{
				Transform child = transform.GetChild(i);
				child.gameObject.SetActive(false);
			}
			for (int i = m_previousItemCount; i < count; i++)
			{
				CollectionItem item = null;
				if (i >= transform.childCount)
				{
					item = (CollectionItem)UnityEngine.Object.Instantiate(m_itemPrefab);
					item.transform.SetParent(transform, false);
				}
				else
				{
					item = transform.GetChild(i).GetComponent<CollectionItem>();
					item.gameObject.SetActive(true);
				}
			}
			m_previousItemCount = count;
		}

		int[] m_selectedIndices = new int[0];
		
		protected virtual void OnSelectionUpdate()
		{
			// SelectionMode.None fires nothing.
			if (m_selectionMode == SelectionMode.Single) { onSelectionChangeIndex.Invoke(selectedIndex); onSelectionChangeItem.Invoke(selectedItem); }
			else if (m_selectionMode == SelectionMode.Multiple) { onSelectionChangeIndices.Invoke(selectedIndices); onSelectionChangeItems.Invoke(selectedItems); }
		}

		/// <summary>
		/// Items call this with their sibling index. It throws when the index is outside the
		/// datasource before it checks the mode.
		/// </summary>
		public void OnItemPressed(int index)
		{
			if (index < 0 || index >= datasource.Count)
				throw new ArgumentOutOfRangeException();
			if (m_selectionMode == SelectionMode.None || preventSelectionChange)
				return;
			bool changed = false;
			// Pressing an already selected item toggles it off, unless it is the only selected
			// item and allowNoSelection is off.
			int selectionIndex = Array.IndexOf(m_selectedIndices, index);
			if (selectionIndex == -1)
			{
				changed = true;
				// Single replaces the selection; Multiple appends, so the array keeps the order in
				// which items were pressed.
				if (m_selectionMode == SelectionMode.Single)
					m_selectedIndices = new int[] { index };
				else
				{
					Array.Resize(ref m_selectedIndices, m_selectedIndices.Length + 1);
					m_selectedIndices[m_selectedIndices.Length - 1] = index;
				}
			}
			else if (m_selectionMode == SelectionMode.Single && m_allowNoSelection)
			{
				changed = true;
				m_selectedIndices = new int[0];
			}
			else if (m_selectionMode == SelectionMode.Multiple && (m_allowNoSelection || m_selectedIndices.Length > 1))
			{
				changed = true;
				// Removes by shifting later entries left: {2,5,7} with 5 pressed becomes {2,7}.
				// Removal needs allowNoSelection or at least two selected items; otherwise nothing
				// changes and no event fires.
				for (int i = selectionIndex + 1; i < m_selectedIndices.Length; ++i)
					m_selectedIndices[i - 1] = m_selectedIndices[i];
				Array.Resize(ref m_selectedIndices, m_selectedIndices.Length - 1);
			}
			if (changed)
				OnSelectionUpdate();
		}
	}
}
