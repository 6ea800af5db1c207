/*
 * A Selectable child of a Collection that forwards left clicks and submit events to the parent's
 * OnItemPressed, naming itself by its sibling index. Subclasses can read the matching datasource
 * entry and whether that index is selected, and can react through OnClick once the collection has
 * updated its selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELDENEX.UI
{
	public class CollectionItem : Selectable, IPointerClickHandler, ISubmitHandler
	{
		protected Collection collection { get; private set; }
		
		protected object item
		{
			// Returns null before Start has found the collection, when there is no datasource, or
			// when the child sits past the last entry, as deactivated children do.
			get { return collection == null || collection.datasource == null || transform.GetSiblingIndex() >= collection.datasource.Count ? null : collection.GetItem(transform.GetSiblingIndex()); }
		}
		
		protected bool selected
		{
			get { return	collection == null || collection.datasource == null || transform.GetSiblingIndex() >= collection.datasource.Count ? false :
							Array.IndexOf(collection.selectedIndices, transform.GetSiblingIndex()) != -1; }
		}
		
		protected override void Start()
		{
			base.Start();
			// Found only in Start, so before Start item is null and selected is false.
			collection = transform.parent.GetComponent<Collection>();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			collection.OnItemPressed(transform.GetSiblingIndex());
			OnClick();
		}
		
		public void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			collection.OnItemPressed(transform.GetSiblingIndex());
			// Submit has no pointer down or up to drive the button visuals, so the Pressed
			// transition is played here.
			DoStateTransition(Selectable.SelectionState.Pressed, false);
			OnClick();
		}

		protected virtual void OnClick()
		{
		}
	}
}
