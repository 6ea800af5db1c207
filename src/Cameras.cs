/*
 * Computes a chase camera's position and rotation each frame from a target's pose and a selectable
 * list of offset presets. SetConfigurations must be called before camera, fov or Update are used.
 * Update snaps straight to the preset's offset after a switch or for a fixed preset. Otherwise it
 * eases the current offset around the target, then pulls the camera in against Default-layer
 * geometry. The rear flag mirrors the offset along the target's local forward axis and turns the
 * view around.
 */
using UnityEngine;

namespace MELDENEX {
    public class Cameras {
        /// <summary>
        /// One camera preset: an offset and rotation in the target's local frame, whether it always
        /// snaps instead of easing, and a field of view exposed through fov.
        /// </summary>
        [System.Serializable]
        public class Configuration {
            public Vector3 m_position;
            public Quaternion m_rotation;
            public bool m_fixed;
            public float m_fov;
        }

        private Configuration[] m_configs;
        private int m_currentConfig;

        /// <summary>
        /// Set by the camera setter and cleared by the next Update, so exactly one frame snaps to
        /// the newly chosen preset.
        /// </summary>
        private bool m_configSwitch;

        private float m_heightDamping;
        private float m_rotationDamping;

        public int camera {
            get { return m_currentConfig; }
            set {
                // Wraps the index into range, e.g. 5 with three configurations gives 2 and -1 gives
                // 2. An empty array makes this throw. Setting it makes the next Update snap instead
                // of damping.
                m_currentConfig = (value % m_configs.Length + m_configs.Length) % m_configs.Length;
                m_configSwitch = true;
            }
        }

        public bool rear {
            get;
            set;
        }

        #region Camera Read Access
        public float fov { get { return m_configs [m_currentConfig].m_fov; } }
        #endregion

        /// <summary>
        /// Replaces the preset list and resets the index to 0 only when it falls outside the new
        /// array; no snap is requested, so the next Update eases toward the new preset.
        /// </summary>
        public void SetConfigurations (Configuration[] configs) { m_configs = configs; if (m_currentConfig >= m_configs.Length) { m_currentConfig = 0; } }
        public void SetDamping (float height, float rotation) { m_heightDamping = height; m_rotationDamping = rotation; }

        public void Update (Vector3 targetPosition, Quaternion targetRotation, ref Vector3 cameraPosition, ref Quaternion cameraRotation, float deltaTime) {
            Vector3 cameraConfigPosition = m_configs [m_currentConfig].m_position;
            Quaternion cameraConfigRotation = m_configs [m_currentConfig].m_rotation;
            // In the snap branch, rear negates the local z offset and adds a 180° yaw, so a preset
            // behind the car becomes one in front, looking back.
            if (m_configSwitch || m_configs [m_currentConfig].m_fixed) {
                if (rear) {
                    cameraConfigPosition.Scale (new Vector3 (1, 1, -1));
                    cameraConfigRotation = Quaternion.Euler (0.0f, 180.0f, 0.0f) * cameraConfigRotation;
                }
                cameraPosition = targetPosition + targetRotation * cameraConfigPosition;
                cameraRotation = targetRotation * cameraConfigRotation;
                m_configSwitch = false;
            }
            else {
                Matrix4x4 cameraTransform = Matrix4x4.TRS (targetPosition, targetRotation, Vector3.one);

                // Casting to Vector4 gives w = 0, so the matrix applies only the target's rotation
                // and not its translation; the result stays an offset relative to the target.
                Vector3 configPosition = cameraTransform * (Vector4)(!rear ? cameraConfigPosition : Vector3.Scale (cameraConfigPosition, new Vector3 (1, 1, -1)));

                Vector3 currPosition = cameraPosition - targetPosition;

                float angle = Mathf.Abs (Vector3.Angle (configPosition, currPosition)) * Mathf.Deg2Rad;
                // The step is proportional to the remaining angle, which gives an easing that
                // slows as it closes in. For example, 90° (1.571 rad) with damping 2 and deltaTime
                // 0.02 turns about 0.063 rad (3.6°) this frame.
                currPosition = Vector3.RotateTowards (currPosition, configPosition, angle * m_rotationDamping * deltaTime, currPosition.magnitude);
                // The height is forced to the preset's unrotated y, so it does not lag during the
                // easing.
                currPosition.y = cameraConfigPosition.y;

                Quaternion camRotation = Quaternion.LookRotation (-currPosition, Vector3.up);
                // Keeps the preset's pitch but takes yaw and roll from looking back at the target.
                camRotation = Quaternion.Euler (cameraConfigRotation.eulerAngles.x, camRotation.eulerAngles.y, camRotation.eulerAngles.z);

                cameraRotation = camRotation;

                // Calc camera collision
                RaycastHit camRayCastHit;
                // Casts from the target along the offset for its full length; a hit moves the
                // camera to the hit point at the preset height above the target.
                if (Physics.Raycast (targetPosition, currPosition, out camRayCastHit, currPosition.magnitude, 1 << LayerMask.NameToLayer ("Default"))) {
                    cameraPosition = camRayCastHit.point;
                    cameraPosition.y = targetPosition.y + cameraConfigPosition.y;
                }
                else {
                    cameraPosition = targetPosition + currPosition;
                }
            }
        }
    }
}
