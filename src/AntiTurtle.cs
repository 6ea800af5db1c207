/*
 * Each physics step, sets the Rigidbody's center of mass from m_COG's local position, lowered by
 * sin²(roll)·m_strength and, past 90° of roll, shifted sideways.
 */
using UnityEngine;

namespace MELDENEX
{
  [RequireComponent(typeof(Rigidbody))]
  public class AntiTurtle : MonoBehaviour
  {
    public Transform m_COG;
    public float m_strength = 1f;

    void FixedUpdate()
    {
      var angle = MathfX.NormalizeAngle180(transform.localEulerAngles.z) * Mathf.Deg2Rad;

      var center = m_COG.localPosition;
      if (Mathf.Abs(angle) > Mathf.PI / 2f)
      {
        // The side comes from the sign of local spin, and is 0 only when spin is exactly zero,
        // which the check below replaces with the roll's sign.
        float side = -System.Math.Sign(transform.InverseTransformVector(rigidbody.angularVelocity).z);
        if (Mathf.Abs(side) < 0.1f)
        {
          side = Mathf.Sign(angle);
        }
        // InverseLerp gives 0 at 90° and 1 at 180°, so 135° shifts x by 0.5·m_strength.
        center.x -= Mathf.InverseLerp(Mathf.PI / 2f, Mathf.PI, Mathf.Abs(angle)) * side * m_strength;
      }

      // (1 − cos 2a)/2 equals sin²a: 90° lowers y by the full m_strength, while 0° and 180° lower
      // it by nothing.
      center.y -= (-Mathf.Cos(angle * 2f) + 1f) * 0.5f * m_strength;

      rigidbody.centerOfMass = center;
    }

    void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.yellow;
      Gizmos.DrawSphere(rigidbody.worldCenterOfMass, 0.1f);
      Gizmos.color = Color.green;
      Gizmos.DrawSphere(m_COG.position, 0.1f);
    }
  }
}
