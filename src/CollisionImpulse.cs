namespace MELDENEX {
    using UnityEngine;

    public class CollisionImpulse : MonoBehaviour {

        private void OnCollisionEnter(Collision collision) {
            AddImpulse(collision);
        }

        /// <summary>
        /// Also runs every physics step while touching, so a lasting contact keeps pushing.
        /// </summary>
        private void OnCollisionStay(Collision collision) {
            AddImpulse(collision);
        }

        private void AddImpulse (Collision collision) {
            foreach (var contact in collision.contacts) {
                // HACK: calculating our counter speed, this should in fact be the distance travelled by the vehicle between the physics iterations in which the colliders stay in sync
                var shockImpulse = Vector3.Reflect(-collision.relativeVelocity / collision.contacts.Length, contact.normal);
                rigidbody.AddForceAtPosition(shockImpulse, contact.point, ForceMode.Impulse);
                // Debug rays are only visible in the editor, for one second.
                Debug.DrawRay(contact.point, shockImpulse, Color.green, 1.0f);
            }
        }
    }

}
