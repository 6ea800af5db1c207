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
			// Awake has already set m_button; every enable pushes one more entry.
			EscapeStack.instance.PushAction(m_button.onClick.Invoke);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Removes the top entry, whichever button pushed it.
			EscapeStack.instance.Pop();
		}
	}

}
