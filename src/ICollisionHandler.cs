/*
 * Receives collision callbacks, split into generic hits and car-to-car hits, each passed with its
 * contact points.
 */
using UnityEngine;

namespace MELDENEX
{
    public interface ICollisionHandler
    {
        void OnGenericCollision(CarCollisionController.GenericCollisionEvent ev, ContactPoint[] contacts);
        void OnCarCollision(CarCollisionController.CarCollisionEvent ev, ContactPoint[] contacts);
    }
}
