/*
 * Marks a spawn point in the editor with a unit-radius sphere and a two-unit line along its
 * forward direction.
 */
using UnityEngine;

namespace MELDENEX
{

public class SpawnPointWrapper : MonoBehaviour
{
    public int m_index;

    void OnDrawGizmos ()
    {
        Gizmos.DrawLine( transform.position, transform.position + transform.forward * 2.0f );
        Gizmos.DrawSphere( transform.position, 1.0f );
    }
}
}
