/*
 * Unity component whose Awake sets up both watchdogs and then drives MainThreadDispatcher.Update
 * repeatedly through InvokeRepeating.
 */
using UnityEngine;
namespace Frankfort.Threading.Internal
{
	public class MainThreadDispatchHelper : MonoBehaviour
	{

		/// <summary>
		/// Seconds used both as the first delay and as the repeat interval.
		/// </summary>
		float WaitForSecondsTime = 0.005f;

		void Awake()
		{
			MainThreadWatchdog.Init();

			UnityActivityWatchdog.Init();

			InvokeRepeating("UpdateMainThreadDispatcher",WaitForSecondsTime,WaitForSecondsTime);
			
		}

		void Update(){

			// Records the main thread's current frame for the dispatcher
			MainThreadDispatcher.currentFrame = Time.frameCount;

		}

		void UpdateMainThreadDispatcher ()
		{
			MainThreadDispatcher.Update ();
		}

		

	}
}
