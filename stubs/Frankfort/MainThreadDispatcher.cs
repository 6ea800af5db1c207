// Stand-in for Frankfort's Loom threading (MainThreadDispatcher, UnityActivityWatchdog): the main-thread side that MainThreadDispatchHelper drives.
namespace Frankfort.Threading
{
	public static class MainThreadDispatcher
	{
		// The main thread's frame count, kept for work running on other threads.
		public static int currentFrame { get; set; }

		// Runs what worker threads hand to the main thread; nothing in src hands anything over, so
		// there is never anything to run.
		public static void Update()
		{
		}
	}
}

namespace Frankfort.Threading.Internal
{
	public static class UnityActivityWatchdog
	{
		// Starts watching whether the engine is still running; nothing in src asks, so there is
		// nothing to set up.
		public static void Init()
		{
		}
	}
}
