using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELDENEX
{ 
	[RequireComponent(typeof(Button))]
	public class ClickOnEscape : MonoBehaviour, IPointerClickHandler
	{
		private Button m_button;

		private void Awake()
		{
			m_button = GetComponent<Button>();
		}

		private void OnEnable()
		{
			// Awake has already set m_button; every enable pushes one more entry. An entry left behind
			// when the panel is closed another way clicks nothing.
			EscapeStack.instance.PushAction(Escape);
		}

		private void Escape()
		{
			if (enabled && gameObject.activeInHierarchy)
				m_button.onClick.Invoke();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Removes the top entry, whichever button pushed it.
			EscapeStack.instance.Pop();
		}
	}

}
