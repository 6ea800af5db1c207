using UnityEngine;

namespace Frankfort.Threading.Internal
{
    #region Delegates

    //The static worker (by executor object) supporting
    public delegate void ThreadWorkloadExecutor<T>(T unit);
    public delegate void ThreadWorkloadExecutorArg<T>(T unit, object arg);

    public delegate void ThreadWorkloadExecutorIndexed<T>(int index, T unit);
    public delegate void ThreadWorkloadExecutorArgIndexed<T>(int index, T unit,object arg);


    //When using the extra arg, if there are multiple packages is running at the same time
    //The arg will pass into the package distrubution session as convenience
    public delegate void MultithreadedWorkloadPackageComplete<T>(int packageID, T[] workload,object sharedArg);

    //A unity event call back
    public delegate void MultithreadedWorkloadComplete<T>(T[] workload, object sharedArg);
    #endregion



    /// <summary>
    /// Splits an array into contiguous slices and runs each slice as one package on a scheduler.
    /// </summary>
    public static class MultithreadedWorkloadHelper
    {


        /// <summary>
        /// Convenient method to start and init package distribution session
        /// </summary>
        /// <param name="executor">Either  ThreadWorkloadExecutorIndexed, ThreadWorkloadExecutorArg, ThreadWorkloadExecutorArgIndexed or  ThreadWorkloadExecutor</param>
        /// <param name="workLoad"></param>
        /// <param name="extraArgument"> </param>
        /// <param name="onComplete"></param>
        /// <param name="onPackageComplete"></param>
        /// <param name="maxThreads"></param>
        /// <param name="scheduler"></param>
        /// <param name="safeMode"></param>
        public static ThreadPoolScheduler StartMultithreadedWorkloadExecution<D,T>(
            D executor,
            T[] workLoad,
            object extraArgument,
        MultithreadedWorkloadComplete<T> onComplete,
        MultithreadedWorkloadPackageComplete<T> onPackageComplete,
        int maxThreads = -1,
        ThreadPoolScheduler scheduler = null,
        bool safeMode = true
    )
        {
            if (scheduler == null)
            {
                scheduler = Loom.CreateThreadPoolScheduler();
            }
            else if (scheduler.isBusy)
            {
                // A busy scheduler is only logged, and execution goes ahead anyway.
                Debug.LogError("Provided Scheduler stil busy!!!");
            }

            // A non-positive value means one fewer thread than the core count, with a minimum of
            // 1.
            if (maxThreads <= 0)
            {
                maxThreads = Mathf.Max(SystemInfo.processorCount - 1, 1);
            }


            //Optimize threshold if max threads not even
            int packagesPerThread = 1;
            // With more than one thread, twice as many packages as threads are made, so faster
            // threads can pick up extra packages.
            if (maxThreads > 1)
                packagesPerThread = 2;


            // Example: maxThreads 3 gives 6 packages, 100 items gives 17 per package, and the last
            // package gets 15. The count is capped at the workload length.
            int packageCount = Mathf.Min(maxThreads * packagesPerThread, workLoad.Length);

            int unitsPerPackage = (int)Mathf.Ceil((float)workLoad.Length / packageCount);

            var packages = new ThreadWorkDistribution<T>[packageCount];


            var executorType = typeof(D);

            int cur = 0;

            #region Setup Distribution with all arguemnts
            for (int i = 0; i < packageCount; i++)
            {
                //Calc from where to where to process
                int slicesize = Mathf.Min(workLoad.Length - cur, unitsPerPackage);


                // The executor must be exactly one of the four delegate types above, or
                // packages[i] stays null.
                if (executorType == typeof(ThreadWorkloadExecutor<T>))
                    packages[i] = new ThreadWorkDistribution<T>(executor as ThreadWorkloadExecutor<T>, workLoad, cur, cur + slicesize);

                else if (executorType == typeof(ThreadWorkloadExecutorIndexed<T>))
                    packages[i] = new ThreadWorkDistribution<T>(executor as ThreadWorkloadExecutorIndexed<T>, workLoad, cur, cur + slicesize);

                else if (executorType == typeof(ThreadWorkloadExecutorArg<T>))
                    packages[i] = new ThreadWorkDistribution<T>(executor as ThreadWorkloadExecutorArg<T>, workLoad, extraArgument, cur, cur + slicesize);

                else if (executorType == typeof(ThreadWorkloadExecutorArgIndexed<T>))
                    packages[i] = new ThreadWorkDistribution<T>(executor as ThreadWorkloadExecutorArgIndexed<T>, workLoad, extraArgument, cur, cur + slicesize);
                


                packages[i].ID = i;

                cur += unitsPerPackage;
            }
            #endregion




            //Setup session
            var session = new ThreadWorkDistributionSession<T>();

            session.workLoad = workLoad;

            session.onComplete = onComplete;

            session.onPackageComplete = onPackageComplete;

            session.packages = packages;


            // maxThreads limits concurrent threads here, while the package count may be twice
            // that.
            scheduler.StartASyncThreads(packages, session.onCompleteBubble, session.onPackageCompleteBubble, maxThreads, safeMode);

            return scheduler;
        }

    }

}
