using UnityEngine;
using System.Threading;

namespace Frankfort.Threading.Internal{
	public class MainThreadWatchdog {

        private static Thread mainThread;

        static MainThreadWatchdog()
        {

        }

        public static void Init()
        {
            //Using the first time using caller as main thread
            if (mainThread == null)
            {
                var curThread = Thread.CurrentThread;

                // Refuses threads that look like workers (MTA, managed id above 1, or pool
                // thread). mainThread stays null, so a later call can still claim it.
                if (curThread.GetApartmentState() == ApartmentState.MTA || curThread.ManagedThreadId > 1 || curThread.IsThreadPoolThread)
                {
                    Debug.Log("Trying to Init a WorkerThread as the MainThread! ");
                    return;
                }
                
                mainThread = curThread;
            }
        }


        /// <summary>
        /// This method guarantees nothing, because calling this method
        /// can always mean that the main thread is not initialized
        /// </summary>
        /// <returns></returns>
		public static bool CheckIfMainThread () {
            Init();

            // Until Init succeeds, mainThread is null and this returns false on every thread.
            return Thread.CurrentThread == mainThread;
		}

   }
}
