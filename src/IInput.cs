/*
 * Supplies throttle, brake and steer values for a vehicle mode through out parameters.
 */
using UnityEngine;

namespace MELDENEX
{
    public interface IInput
    {
        void GetInput(CommonParameters.VehicleMode carState, out float throttle, out float brake, out float steer);
    }
}
