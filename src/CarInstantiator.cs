/*
 * Checks car logic prefabs and model prefabs, and builds a drivable car from them. Instantiate
 * clones the logic prefab, trims AI cars, fills PlayerCarController and starts its
 * ContinueInstantiation coroutine. ApplyCarDefinitionTo then adds colliders, the body model and
 * the tuning setup, in that order. Customization, fixed materials and AI parameters are applied
 * separately through CustomizationHandler and ProRacingAI. The model check enforces the child
 * names and pivot layout that ApplyModelTo later depends on.
 */
namespace MELDENEX {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static class CarInstantiator {

        /// <summary>
        /// Returns true when GetLogicValidationMessages reports no errors. A null prefab yields one
        /// error, so the result is false.
        /// </summary>
        public static bool ValidLogic(GameObject logic) {
            String[] errors;
            GetLogicValidationMessages(logic, out errors);

            return errors.Length == 0;
        }

        /// <summary>
        /// Collects every failed check rather than stopping at the first one. A null prefab returns
        /// early with a single message.
        /// </summary>
        public static void GetLogicValidationMessages(GameObject logic, out String[] errors) {
            if (logic == null) {
                errors = new String[] { "The logic prefab is not set" };
                return;
            }

            var errs = new List<String>();

            var control = logic.GetComponent<CarControl>();
            if (control == null) {
                errs.Add("Missing CarControl component");
            }
            else {
                if (control.WheelFL == null) errs.Add("Missing front left wheel reference");
                if (control.WheelFR == null) errs.Add("Missing front right wheel reference");
                if (control.WheelRL == null) errs.Add("Missing rear left wheel reference");
                if (control.WheelRR == null) errs.Add("Missing rear right wheel reference");
            }

            if (logic.GetComponent<CarVisuals>() == null) errs.Add("Missing CarVisuals component");
            if (ProRacingAI.GetProRacingAI(logic.rigidbody) == null) errs.Add("No component implements the VehicleInterface (or it doesn't return a valid ProRacingAI instance)");
            if (logic.GetComponent<CarCollisionController>() == null) errs.Add("Missing CarCollisionController component");
            if (logic.GetComponent<CarDamage>() == null) errs.Add("Missing MELDENEX.CarDamage component");
            if (logic.GetComponent<CustomizationHandler>() == null) errs.Add("Missing CustomizationHandler component");

            errors = errs.ToArray();
        }

        /// <summary>
        /// Errors cover what ApplyModelTo cannot work without. Warnings flag layout problems or
        /// missing damage parts that only degrade the car. A null model gives one error and empty
        /// warnings and infos.
        /// </summary>
        public static void GetModelValidationMessages(GameObject model, out String[] errors, out String[] warnings, out String[] infos) {
            if (model == null) {
                errors = new String[] { "The model is not set" };
                warnings = new String[0];
                infos = new String[0];
                return;
            }

            var errs = new List<String>();

            var wheelPivots = new List<Transform>();
            // Enumerating a Transform visits only its direct children, so the pivots must sit
            // directly under the model root to be found here.
            foreach (Transform t in model.transform) {
                if (t.name.StartsWith("wheel") && t.name.EndsWith("Pivot")) wheelPivots.Add(t);
            }

            var pivots = wheelPivots.ToArray();

            // Each side is matched by substring, so a name only needs to start with "wheel", end
            // with "Pivot" and contain FrontLeft, FrontRight, BackLeft or BackRight. The first
            // match wins.
            var pivotFrontLeft = Array.Find(pivots, t => t.name.Contains("FrontLeft"));
            var pivotFrontRight = Array.Find(pivots, t => t.name.Contains("FrontRight"));
            var pivotBackLeft = Array.Find(pivots, t => t.name.Contains("BackLeft"));
            var pivotBackRight = Array.Find(pivots, t => t.name.Contains("BackRight"));

            // Exactly one child is required because ApplyModelTo uses GetChild(0) of each pivot as
            // that wheel's mesh.
            if (pivotFrontLeft == null) errs.Add("Missing a child named 'wheelFrontLeftPivot'");
            else if (pivotFrontLeft.childCount != 1) errs.Add("wheelFrontLeftPivot should have one child");

            if (pivotFrontRight == null) errs.Add("Missing a child named 'wheelFrontRightPivot'");
            else if (pivotFrontRight.childCount != 1) errs.Add("wheelFrontRightPivot should have one child");

            if (pivotBackLeft == null) errs.Add("Missing a child named 'wheelRearLeftPivot'");
            else if (pivotBackLeft.childCount != 1) errs.Add("wheelRearLeftPivot should have one child");

            if (pivotBackRight == null) errs.Add("Missing a child named 'wheelRearRightPivot'");
            else if (pivotBackRight.childCount != 1) errs.Add("wheelRearRightPivot should have one child");

            var warns = new List<String>();

            var modelBounds = model.GetMeshBounds(true);

            // Warns when the model is wider than it is long. For example, bounds of 1.9 in x and
            // 4.4 in z pass, while 4.4 in x and 1.9 in z warn.
            if (modelBounds.size.z < modelBounds.size.x) warns.Add("The model should be oriented along the Z axis");

            var renderers = model.GetComponentsInChildren<MeshRenderer>(true);

            // These names match the ones ApplyModelTo passes to SetLifeVisuals. A missing one only
            // warns, and that damage part's mesh filter is left null.
            var mandatoryParts = new String[] { "bumperFront", "frontgrill", "hood", "wingFrontLeft", "wingFrontRight", "wingBackLeft", "wingBackRight", "boot", "bumperBack" };
            foreach(var part in mandatoryParts) {
                // note: loop variable capture
                if (!Array.Exists(renderers, r => r.name == part)) warns.Add(String.Format("No '{0}' game object with a mesh found", part));

            }

            // The left pivot must equal the right pivot mirrored in x: a right pivot at (0.8, 0.3,
            // 1.4) needs a left pivot at (-0.8, 0.3, 1.4). Unity's Vector3 comparison tolerates
            // tiny float differences, and the check is skipped when either pivot is missing.
            if (pivotFrontLeft != null && pivotFrontRight != null && pivotFrontLeft.localPosition != Vector3.Scale(pivotFrontRight.localPosition, new Vector3(-1,1,1))) warns.Add("Front wheels are not symetrical along the YZ plane");
            if (pivotBackLeft != null && pivotBackRight != null && pivotBackLeft.localPosition != Vector3.Scale(pivotBackRight.localPosition, new Vector3(-1, 1, 1))) warns.Add("Rear wheels are not symetrical along the YZ plane");

            if (pivotFrontLeft != null && pivotFrontLeft.localPosition.z < 0.0f) warns.Add("Front wheels are at the back of the car");
            if (pivotBackLeft != null && pivotBackLeft.localPosition.z > 0.0f) warns.Add("Rear wheels are at the front of the car");

            var infoList = new List<String>();

            errors = errs.ToArray();
            warnings = warns.ToArray();
            infos = infoList.ToArray();
        }

        public static bool ValidModel(GameObject model) {
            String[] errors, warnings, infos;
            GetModelValidationMessages(model, out errors, out warnings, out infos);

            return errors.Length == 0;
        }

        public static GameObject Instantiate(GameObject logicPrefab, int playerId, CarDefinition carDef, CarCustomization custom, IDictionary<String,Int32> upgrades, AIPlayer ai) {
            return Instantiate(logicPrefab, playerId, carDef, custom, upgrades, ai, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Unity runs a coroutine up to its first yield inside StartCoroutine, so every
        /// PlayerCarController field is filled before ContinueInstantiation is started.
        /// </summary>
        public static GameObject Instantiate(GameObject logicPrefab, int playerId, CarDefinition carDef, CarCustomization custom, IDictionary<String,Int32> upgrades, AIPlayer ai, Vector3 position, Quaternion rotation) {
            var carLogic = default(GameObject);

#pragma warning disable 618

            carLogic = UnityEngine.Object.Instantiate(logicPrefab, position, rotation) as GameObject;

#pragma warning restore 618

            // A non-null ai marks an AI car. It loses its CarSound, its "Audio" child and its
            // wheel visuals, so the prefab needs a child named Audio.
            if (ai != null) {
                // destroy the sound
                UnityEngine.Object.Destroy(carLogic.GetComponent<CarSound>());
                UnityEngine.Object.Destroy(carLogic.transform.Find("Audio").gameObject);

                // disable the wheel visuals
                carLogic.GetComponent<CarVisuals>().disableWheelVisuals = true;

                // destroy unnecessary anti roll bars
                var antiRolls = carLogic.GetComponents<CarAntiRollBar>();
                // Compares character 5 of the two wheel names. WheelFL against WheelFR gives F and
                // F, so the bar is kept; WheelFL against WheelRL gives F and R, so the bar is
                // destroyed. Each name needs at least six characters.
                foreach (var antiRoll in antiRolls) if (antiRoll.WheelL.name[5] != antiRoll.WheelR.name[5]) UnityEngine.Object.Destroy(antiRoll);
            } else {
                // assign the sound for faster instantiation than through the model
                // (it would wait for the model customization to be done)
                var sound = carLogic.GetComponent<CarSound>();
                sound.EngineAudio.clip = carDef.m_engineSound;
            }

            var script = carLogic.GetComponent<PlayerCarController>();
            script.playerId = playerId;
            script.car = carDef.m_id;
            script.customization = custom;
            script.upgrades = upgrades;
            script.ai = ai == null ? Guid.Empty : ai.m_id;
            script.StartCoroutine(script.ContinueInstantiation());

            // Without includeInactive, only the active renderers present at this point get the car
            // root as their light probe anchor. Those renderers then take their probe lighting
            // from that single position.
            var renderers = carLogic.GetComponentsInChildren<MeshRenderer>();
            foreach (var r in renderers) {
                r.useLightProbes = true;
                r.lightProbeAnchor = carLogic.transform;
            }

            return carLogic;
        }

        /// <summary>
        /// The order matters. ApplyModelTo looks up the CarCollidersWrapper that ApplyCollidersTo
        /// creates, to store the body bounds. ApplySetupTo shifts the wheel colliders from the
        /// pivot positions that ApplyModelTo has just set, so running the setup first would
        /// overwrite those shifts.
        /// </summary>
        public static void ApplyCarDefinitionTo(GameObject logicInstance, CarDefinition definition, CarSetup carSetup) {
            logicInstance.name = definition.m_name;
            ApplyCollidersTo(logicInstance, definition);
            ApplyModelTo(logicInstance, definition);
            ApplySetupTo(logicInstance, carSetup);
        }

        public static void ApplyAITo(GameObject logicInstance, AIBehaviour behaviour) {
            var ai = ProRacingAI.GetProRacingAI(logicInstance.rigidbody);
            ai.aiParameters = behaviour;
        }

        /// <summary>
        /// Clones the definition's collider prefab at the target's pose and parents it under the
        /// target as "Colliders". Its wrapped colliders go to the collision controller and, as
        /// colliders to ignore, to CarVisuals.
        /// </summary>
        private static void ApplyCollidersTo(GameObject target, CarDefinition definition) {
            var colliders = UnityEngine.Object.Instantiate(definition.m_colliders, target.transform.position, target.transform.rotation) as CarCollidersWrapper;
            colliders.transform.parent = target.transform;
            colliders.name = "Colliders";

            var collisionController = target.GetComponent<CarCollisionController>();
            collisionController.SetColliders(colliders.wrapped);

            var visuals = target.GetComponent<CarVisuals>();
            visuals.ignoredColliders = colliders.wrapped.all;
        }

        /// <summary>
        /// Builds the body under the target and wires it into damage, AI, customization, collider
        /// bounds and wheel visuals. Every lookup is by exact name, so the model must follow the
        /// layout that GetModelValidationMessages checks.
        /// </summary>
        private static void ApplyModelTo(GameObject target, CarDefinition definition) {
            var model = UnityEngine.Object.Instantiate(definition.m_model, target.transform.position, target.transform.rotation) as GameObject;
            model.name = "Body";
            model.transform.parent = target.transform;

            var layer = LayerMask.NameToLayer("Car");
            model.SetHierarchyLayer(layer);

            // Moving the body by the negated bounds centre puts that centre on the logic origin.
            // For example, a centre of (0, 0.6, 0.2) places the body at (0, -0.6, -0.2). The same
            // bounds set the AI vehicle size and are stored on the collider wrapper.
            var bounds = model.GetMeshBounds(false);
            model.transform.localPosition = -bounds.center;

            var damage = target.GetComponent<CarDamage>();
            // The search starts from the target, so the logic prefab's own mesh filters are
            // included. For each name the first match wins.
            var filters = target.GetComponentsInChildren<MeshFilter>();
            SetLifeVisuals(damage.m_frontBumper, filters, "bumperFront");
            SetLifeVisuals(damage.m_frontPanel, filters, "frontgrill");
            SetLifeVisuals(damage.m_hood, filters, "hood");
            SetLifeVisuals(damage.m_frontLeftWing, filters, "wingFrontLeft");
            SetLifeVisuals(damage.m_frontRightWing, filters, "wingFrontRight");
            SetLifeVisuals(damage.m_rearLeftWing, filters, "wingBackLeft");
            SetLifeVisuals(damage.m_rearRightWing, filters, "wingBackRight");
            SetLifeVisuals(damage.m_boot, filters, "boot");
            SetLifeVisuals(damage.m_rearBumper, filters, "bumperBack");
            damage.m_bodyMeshFilter = Array.Find(filters, f => f.name == "body_ncl1"); // note: doesn't support lods

            damage.m_damagedModels = definition.m_damagedModels;
            damage.m_damagedBodyLeft = definition.m_damagedBodyLeft;
            damage.m_damagedBodyRight = definition.m_damagedBodyRight;
            damage.m_damagedBodyBoth = definition.m_damagedBodyBoth;

            var ai = ProRacingAI.GetProRacingAI(target.rigidbody);
            ai.commonParameters.vehicleSize = bounds.size;

            var handler = target.GetComponent<CustomizationHandler>();
            handler.SetTarget(model, definition);

            var wrapper = target.GetComponentInChildren<CarCollidersWrapper>();
            wrapper.wrapped.m_bounds = bounds;

            // Collider names must match exactly. Pivots are searched through the whole model
            // hierarchy, not only its direct children as in the validator.
            var colliders = target.GetComponentsInChildren<WheelCollider>();
            var frontLeftCollider = Array.Find(colliders, w => w.name == "WheelFL");
            var frontRightCollider = Array.Find(colliders, w => w.name == "WheelFR");
            var rearLeftCollider = Array.Find(colliders, w => w.name == "WheelRL");
            var rearRightCollider = Array.Find(colliders, w => w.name == "WheelRR");

            var pivots = Array.FindAll(model.GetComponentsInChildren<Transform>(), m => m.name.StartsWith("wheel") && m.name.EndsWith("Pivot"));
            var frontLeftPivot = Array.Find(pivots, t => t.name.Contains("FrontLeft"));
            var frontRightPivot = Array.Find(pivots, t => t.name.Contains("FrontRight"));
            var rearLeftPivot = Array.Find(pivots, t => t.name.Contains("BackLeft"));
            var rearRightPivot = Array.Find(pivots, t => t.name.Contains("BackRight"));

            // match to model (while we wait for prefabs)
            frontLeftCollider.transform.position = frontLeftPivot.position;
            frontRightCollider.transform.position = frontRightPivot.position;
            rearLeftCollider.transform.position = rearLeftPivot.position;
            rearRightCollider.transform.position = rearRightPivot.position;

            var visuals = target.GetComponent<CarVisuals>();
            visuals.PivotFL = frontLeftPivot;
            visuals.PivotFR = frontRightPivot;
            visuals.PivotRL = rearLeftPivot;
            visuals.PivotRR = rearRightPivot;

            visuals.MeshFL = frontLeftPivot.GetChild(0);
            visuals.MeshFR = frontRightPivot.GetChild(0);
            visuals.MeshRL = rearLeftPivot.GetChild(0);
            visuals.MeshRR = rearRightPivot.GetChild(0);

            target.AddComponent<CubemapSetter>();
        }

        public static void ApplyCustomizationTo(GameObject target, CarCustomization customization, String playerName) {
            var handler = target.GetComponent<CustomizationHandler>();
            handler.customization = customization; // note: overrides the value hydrated from the player name
            handler.ApplyAll(playerName);
        }

        public static void ApplyFixedMaterialsTo(GameObject target, Material paint, Material tires, Material rims, Color[] colorOverrides) {
            var handler = target.GetComponent<CustomizationHandler>();
            handler.SetMaterials(paint, tires, rims);
            handler.colorOverrides = colorOverrides;
        }

        /// <summary>
        /// Array.Find returns the first filter with exactly this name, or null if there is none,
        /// and that becomes the part's mesh filter.
        /// </summary>
        private static void SetLifeVisuals(CarDamage.Life life, MeshFilter[] filters, String name) {
            life.m_partMeshFilter = Array.Find(filters, f => f.name == name); // note: doesn't support lods
        }

        /// <summary>
        /// Wheel colliders are read through CarControl's wheel references, so the logic prefab must
        /// pass the wheel checks in GetLogicValidationMessages. The setup itself is stored on
        /// CarDamage at the end.
        /// </summary>
        private static void ApplySetupTo(GameObject target, CarSetup setup) {
            var targetRigidbody = target.rigidbody;
            var targetControl = target.GetComponent<CarControl>();
            var targetDamage = target.GetComponent<CarDamage>();

            ApplyBodySetupTo(targetRigidbody, targetControl, setup.m_body);
            ApplyEngineSetupTo(targetControl, targetDamage.m_engine, setup.m_engine);
            ApplyTransmissionSetupTo(targetControl, setup.m_transmission);
            ApplyBrakesSetupTo(targetControl, setup.m_brakes);

            ApplySuspensionSetupTo(
                new[] { targetControl.WheelFL.GetComponent<WheelCollider>(), targetControl.WheelFR.GetComponent<WheelCollider>() },
                targetControl.AntiRollFront,
                new[] { targetDamage.m_frontLeftSuspension, targetDamage.m_frontRightSuspension },
                setup.m_frontSuspension
                );
            ApplySuspensionSetupTo(
                new[] { targetControl.WheelRL.GetComponent<WheelCollider>(), targetControl.WheelRR.GetComponent<WheelCollider>() },
                targetControl.AntiRollRear,
                new[] { targetDamage.m_rearLeftSuspension, targetDamage.m_rearRightSuspension },
                setup.m_rearSuspension
                );
            ApplyWheelsSetupTo(targetControl,
                new[] { targetDamage.m_frontLeftWheel, targetDamage.m_frontRightWheel, targetDamage.m_rearLeftWheel, targetDamage.m_rearRightWheel },
                setup.m_wheels);

            targetControl.steerMax = setup.m_maxSteeringAngle;
            targetControl.autoSteerLevel = setup.m_steeringReductionFactor;

            target.GetComponent<CarDamage>().m_setup = setup;
        }

        /// <summary>
        /// The centre of mass goes to the rigidbody. When CarControl has a CenterOfMass transform,
        /// its local position is set to the same value.
        /// </summary>
        private static void ApplyBodySetupTo(Rigidbody targetRigidbody, CarControl targetControl, CarSetup.Body setup) {
            targetRigidbody.mass = setup.m_weight;
            targetRigidbody.centerOfMass = setup.m_centerOfMass;

            if (targetControl.CenterOfMass != null) targetControl.CenterOfMass.localPosition = setup.m_centerOfMass;
        }

        /// <summary>
        /// Peak performance and top speed are written to the m_initialValue of their fields.
        /// tractionV3 is turned on for every setup, and the engine's damage life defaults to
        /// setup.m_life.
        /// </summary>
        private static void ApplyEngineSetupTo(CarControl target, CarDamage.Life life, CarSetup.Engine setup) {
            target.motorMax = setup.m_maxSlip;
            target.motorPerformancePeak.m_initialValue = setup.m_performancePeak;
            target.tractionV3 = true;
            target.maxSpeed.m_initialValue = setup.m_maxSpeed;

            life.m_default = setup.m_life;
        }

        /// <summary>
        /// FWD and RWD use force factor 2 and AWD uses 1. Balance is 0 for FWD, 1 for RWD and 0.5
        /// for AWD. A type not listed leaves both fields unchanged.
        /// </summary>
        private static void ApplyTransmissionSetupTo(CarControl target, CarSetup.Transmission setup) {
            switch(setup.m_type) {
                case CarSetup.Transmission.Type.AWD:
                    target.motorBalance = 0.5f;
                    target.motorForceFactor = 1;
                    break;
                case CarSetup.Transmission.Type.FWD:
                    target.motorBalance = 0;
                    target.motorForceFactor = 2;
                    break;
                case CarSetup.Transmission.Type.RWD:
                    target.motorBalance = 1;
                    target.motorForceFactor = 2;
                    break;
            }

            target.reverseRequiresStop = !setup.m_autoReverse;
            target.autoMotorMax = setup.m_tractionControl;
        }

        private static void ApplyBrakesSetupTo(CarControl target, CarSetup.Brakes setup) {
            target.brakeMax = setup.m_maxSlip;
            target.brakeForceFactor = setup.m_forceFactor;
            target.brakeBalance = setup.m_balance;
            target.autoBrakeMax = setup.m_ABS;        
        }

        /// <summary>
        /// Both wheel colliders of the axle get the same travel and spring. The anti-roll bar is
        /// optional, and both damage lives share one default.
        /// </summary>
        private static void ApplySuspensionSetupTo(WheelCollider[] targets, CarAntiRollBar antiRoll, CarDamage.Life[] lives, CarSetup.Suspension setup) {
            Array.ForEach(targets, w => {
                // Raises each collider by half the travel, so a travel of 0.2 lifts it by 0.1. The
                // shift adds to the current position, so this must run once per instance, after
                // ApplyModelTo has placed the colliders.
                w.transform.localPosition += Vector3.up * setup.m_travel * 0.5f;
                w.suspensionDistance = setup.m_travel;
                w.suspensionSpring = new JointSpring { spring = setup.m_spring, damper = setup.m_damper };
            });

            if (antiRoll != null) {
                antiRoll.AntiRoll = setup.m_antiRollBarRate;
                antiRoll.AntiRollBias = setup.m_antiRollBarBias;
            }

            Array.ForEach(lives, l => l.m_default = setup.m_life);
        }

        private static void ApplyWheelsSetupTo(CarControl target, CarDamage.Life[] lives, CarSetup.Wheels setup) {
            var wheelColliders = new WheelCollider[] { target.WheelFL.GetComponent<WheelCollider>(), target.WheelFR.GetComponent<WheelCollider>(), target.WheelRL.GetComponent<WheelCollider>(), target.WheelRR.GetComponent<WheelCollider>() };
            Array.ForEach(wheelColliders, w => {
                // Pushes each collider outward by half the width on its own side. With width 0.25,
                // a wheel at x -0.8 moves to -0.925. Mathf.Sign returns 1 for 0, so a centred
                // wheel moves right. Like the suspension shift, this adds up if run again.
                w.transform.localPosition += Vector3.right * setup.m_width * 0.5f * Mathf.Sign(w.transform.localPosition.x);
                w.mass = setup.m_weight;
                w.radius = setup.m_radius;
            });

            target.ForwardWheelFriction = setup.m_forwardFriction;
            target.SidewaysWheelFriction = setup.m_sidewaysFriction;
            target.frontSidewaysGrip = setup.m_frontSidewaysFrictionFactor;
            target.rearSidewaysGrip = setup.m_rearSidewaysFrictionFactor;

            Array.ForEach(lives, l => l.m_default = setup.m_life);
        }
    }
}
