using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// 切换场景时不会被销毁.
	/// </summary>
	public class DontDestroyOnLoad : MonoBehaviour
	{
		// Use this for initialization
		private void Start()
		{
			// Only takes effect on a root object; called in Start, so it runs after Awake of this
			// object.
			DontDestroyOnLoad(gameObject);
		}
	}
}
