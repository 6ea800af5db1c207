/*
 * Declares a unit of work that runs as an enumerator-driven coroutine.
 */
using System.Collections;

namespace MELDENEX
{
    public interface ICoroutineJob
    {
        IEnumerator ExecuteCoroutineWork();
    }
}
