using System;

using UnityEngine;


namespace MELDENEX
{
    /// <summary>
    ///     Place where general feedback instantiation methods lie, as well as shared maians
    ///     to dispatch feedback (think the complexity of broadcasting message across slot borders,
    ///     or things like a dispatcher can instantiate messages on requests.)
    /// </summary>
    /// <remarks>
    /// I'm intentionally leaving the door open for specialized feedback dispatchers that are not
    /// based on car events (think online multiplayer, where we might want to display notifications
    /// containing player names for certain events!)
    /// 
    /// But that requires now the complexity to allow a wider context instantiation of feedbacks
    /// that only the level would hold (names and ids of online players, for example.)
    /// 
    /// Besides, this sort of refactoring can start as soon as TimeTrial instead of CareerMode is
    /// the only client of this system.
    /// </remarks>
    public class VisualFeedbackInstantiator : MonoBehaviour
    {
        public HUDMessages m_sprites;


        void Awake()
        {
            // Takes the first dispatcher found in the scene; feedback dispatch throws later if
            // there is none.
            m_dispatcher = FindObjectOfType<VisualFeedbackDispatcher>();

            // Sprites are registered in Awake so they exist before any feedback can be constructed
            // by the event handlers subscribed in OnEnable.
            GeneralRandomSpriteVisualFeedback<OpponentWreckedFeedback>.RegisterSprites(m_sprites.m_opponentWrecked);
            GeneralRandomSpriteVisualFeedback<BigCollisionFeedback>.RegisterSprites(m_sprites.m_bigCollision);
            GeneralRandomSpriteVisualFeedback<HeadToHeadFeedback>.RegisterSprites(m_sprites.m_headToHead);
            GeneralRandomSpriteVisualFeedback<LowLifeFeedback>.RegisterSprites(m_sprites.m_lowLife);
            GeneralRandomSpriteVisualFeedback<LostWheelFeedback>.RegisterSprites(m_sprites.m_wheelLost);
            CarWreckedFeedback.RegisterSprites(m_sprites.m_carWrecked);
            CarBurningFeedback.RegisterSprites(m_sprites.m_carBurning);

            GeneralSpriteVisualFeedback<CarFlyingFeedback>.RegisterSprite(m_sprites.m_flying);
            GeneralSpriteVisualFeedback<AirThreeSixtyFeedback>.RegisterSprite(m_sprites.m_air360);
            GeneralSpriteVisualFeedback<AirOneEightyFeedback>.RegisterSprite(m_sprites.m_air180);
            GeneralSpriteVisualFeedback<OneEightyFeedback>.RegisterSprite(m_sprites.m_180);
            GeneralSpriteVisualFeedback<ThreeSixtyFeedback>.RegisterSprite(m_sprites.m_360);
            GeneralSpriteVisualFeedback<BackflipFeedback>.RegisterSprite(m_sprites.m_flip);
            GeneralSpriteVisualFeedback<FrontflipFeedback>.RegisterSprite(m_sprites.m_frontFlip);
            GeneralSpriteVisualFeedback<HalfRollFeedback>.RegisterSprite(m_sprites.m_halfRoll);
            GeneralSpriteVisualFeedback<BarrelRollFeedback>.RegisterSprite(m_sprites.m_barrelRoll);
            GeneralSpriteVisualFeedback<RodeoFeedback>.RegisterSprite(m_sprites.m_rodeo);
            GeneralSpriteVisualFeedback<LongFlightFeedback>.RegisterSprite(m_sprites.m_longFlight);
            GeneralSpriteVisualFeedback<AirCrashFeedback>.RegisterSprite(m_sprites.m_airCrash);

            GeneralSpriteVisualFeedback<FirePusherFeedback>.RegisterSprite(m_sprites.m_pushedInFire);
            GeneralSpriteVisualFeedback<FishesFeedback>.RegisterSprite(m_sprites.m_fishes);
            GeneralSpriteVisualFeedback<WonARideFeedback>.RegisterSprite(m_sprites.m_wonARide);
        }


        /// <summary>
        /// Each subscription is kept so OnDisable can dispose it; otherwise callbacks would keep
        /// firing into a disabled or destroyed object.
        /// </summary>
        void OnEnable()
        {
            // I need to perform cleanup on this, so I'm storing the returning subscriptions for disposal!
            m_events = new System.IDisposable[]
            {
                Event.Get<PlayerCarController.Message>(PlayerCarController.MessageType.Instantiate)
                    .Subscribe(CarInstantiated),
                
                Event.Get<CarDamage.WreckedMessage>(CarDamage.MessageType.Wrecked)
                    .Subscribe(CarWreckedMessage),


                Event.Get<CarCollisionController.CollisionScopeEvent>(CarCollisionController.MessageType.CollisionBegin)
                    .Subscribe(CollisionBegin),

                Event.Get<CarCollisionController.CarCollisionEvent>(CarCollisionController.MessageType.CarCollision).
                    Subscribe(CollisionMessage),

                Event.Get<CarCollisionController.CollisionScopeEvent>(CarCollisionController.MessageType.CollisionEnd).
                    Subscribe(CollisionEnd),
                

                Event.Get<CarDamage.Message>(CarDamage.MessageType.LifeLow).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(LowLifeFeedback))),
                Event.Get<CarDamage.Message>(CarDamage.MessageType.ThreeWheels).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(LostWheelFeedback))),


                Event.Get<FireDamage.BurningEvent>(FireDamage.EventType.Start).Subscribe(e => GeneralFeedbackMethod(e.m_playerId, typeof(CarBurningFeedback))),
                Event.Get<FireDamage.BurningEvent>(FireDamage.EventType.Start).Subscribe(e => GeneralFeedbackMethod(e.m_pusherId, typeof(FirePusherFeedback))),


                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.Flying).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(CarFlyingFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.BackFlip).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(BackflipFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.FrontFlip).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(FrontflipFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.OneEighty).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(AirOneEightyFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.ThreeSixty).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(AirThreeSixtyFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.HalfRoll).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(HalfRollFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.FullRoll).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(BarrelRollFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.Rodeo).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(RodeoFeedback))),
                Event.Get<FlyCheck.Message>(FlyCheck.MessageType.LongFlight).Subscribe(m => GeneralFeedbackMethod(m.m_playerId, typeof(LongFlightFeedback))),
                
                
                Event.Get<CollisionSpin.Message>(CollisionSpin.MessageType.OneEighty).Subscribe(m => GeneralFeedbackMethod(m.m_otherId, typeof(OneEightyFeedback))),
                Event.Get<CollisionSpin.Message>(CollisionSpin.MessageType.ThreeSixty).Subscribe(m => GeneralFeedbackMethod(m.m_otherId, typeof(ThreeSixtyFeedback))),
                
                
                Event.Get<GameType.CrashEvent>(GameType.MessageType.AirCrash).Subscribe(AirCrash),
                
            };
        }


        /// <summary>
        /// Polls for up to 5 seconds for the local player id, a frame at a time; 0 means not yet
        /// known.
        /// </summary>
        System.Collections.IEnumerator Start()
        {
            float start = Time.time;
            while (m_playerId == 0 && Time.time - start < 5)
            {
                if (GameType.current == null)
                    yield return null;
                else
                {
                    m_playerId = GameType.current.GetLocalPlayerInfo().m_Id;
                    if (m_playerId == 0)
                        yield return null;
                }
            }

            // Without a player id every car's events would match nothing useful, so the whole
            // object is switched off instead.
            if (m_playerId == 0)
                // The damage check hasn't been successful (for some weird reason!), so I'll deactivate this,
                // not to instantiate feedback for every single car!
                gameObject.SetActive(false);
        }


        /// <summary>
        /// Disabling the object also runs this, disposing all subscriptions so no handler outlives
        /// the component.
        /// </summary>
        void OnDisable()
        {
            Array.ForEach(m_events, d => d.Dispose());
            m_events = null;
        }


        /// <summary>
        /// Clears the static registrations, which would otherwise keep sprites alive across scenes
        /// since the statics outlive this object.
        /// </summary>
        void OnDestroy()
        {
            GeneralRandomSpriteVisualFeedback<OpponentWreckedFeedback>.UnregisterSprites();
            GeneralRandomSpriteVisualFeedback<BigCollisionFeedback>.UnregisterSprites();
            GeneralRandomSpriteVisualFeedback<HeadToHeadFeedback>.UnregisterSprites();
            GeneralRandomSpriteVisualFeedback<LowLifeFeedback>.UnregisterSprites();
            GeneralRandomSpriteVisualFeedback<LostWheelFeedback>.UnregisterSprites();
            CarWreckedFeedback.UnregisterSprites();
            CarBurningFeedback.UnregisterSprites();

            GeneralSpriteVisualFeedback<CarFlyingFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<AirThreeSixtyFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<AirOneEightyFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<OneEightyFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<ThreeSixtyFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<BackflipFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<FrontflipFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<HalfRollFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<BarrelRollFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<RodeoFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<LongFlightFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<AirCrashFeedback>.UnregisterSprite();

            GeneralSpriteVisualFeedback<FirePusherFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<FishesFeedback>.UnregisterSprite();
            GeneralSpriteVisualFeedback<WonARideFeedback>.UnregisterSprite();
        }


        #region Event Callbacks

        /// <summary>
        /// Only the local player's car is tracked; m_damage being set is what enables most other
        /// feedback.
        /// </summary>
        private void CarInstantiated(PlayerCarController.Message ev)
        {
            if (ev.m_senderID == m_playerId)
                m_damage = ev.m_car.GetComponent<CarDamage>();
        }


        private void CarWreckedMessage(CarDamage.WreckedMessage ev)
        {
            if (ev.m_playerId == m_playerId)
            {
                // A feedback supplied with the event takes precedence over the default wrecked
                // notice.
                m_dispatcher.DispatchFeedback(ev.m_wreckedFeedbackOverride ?? new CarWreckedFeedback());
                // Clearing m_damage silences all later notices until the local car is instantiated
                // again.
                m_damage = null;
            }
            else if (ev.m_wreckerId == m_playerId)
            {
                // A player whose own car is already dead gets no credit notice for wrecking an
                // opponent.
                if (m_damage != null && !m_damage.dead)
                    m_dispatcher.DispatchFeedback(ev.m_wreckerFeedbackOverride ?? new OpponentWreckedFeedback());
            }
        }


        /// <summary>
        /// Damage to the player's car is summed across one of its collision scopes, from begin to
        /// end, to decide on a big-collision notice.
        /// </summary>
        private void CollisionBegin(CarCollisionController.CollisionScopeEvent ev)
        {
            if (ev.m_car.GetComponent<PlayerCarController>().playerId == m_playerId)
                m_damageAccumulator = 0f;
        }


        private void CollisionMessage(CarCollisionController.CarCollisionEvent ev)
        {
            // Checkup code.
            if (m_damage == null || m_damage.dead) return;

            // Assumes every colliding car carries a PlayerCarController; a car without one throws
            // here.
            var playerId = ev.m_car.GetComponent<PlayerCarController>().playerId;

            // Head to head: Both cars running at full speed, collide in their front left and front right collider parts.
            // Setting the speed threshold at about 100km/h.

            if (playerId == m_playerId && ev.m_velocity.sqrMagnitude > 771.6f)
            {
                if (ev.m_part == CarCollisionController.ColliderType.FrontBumperLeft || ev.m_part == CarCollisionController.ColliderType.FrontBumperRight)
                {
                    if (ev.m_otherPart == CarCollisionController.ColliderType.FrontBumperLeft || ev.m_otherPart == CarCollisionController.ColliderType.FrontBumperRight)
                    {
                        m_dispatcher.DispatchFeedback(new HeadToHeadFeedback());
                    }
                }
            }

            // Big collision: Player receive huge damage.
            if (playerId == m_playerId)
                m_damageAccumulator += ev.m_damage;
        }


        void CollisionEnd(CarCollisionController.CollisionScopeEvent ev)
        {
            // Checkup code.
            if (m_damage == null || m_damage.dead) return;

            var playerId = ev.m_car.GetComponent<PlayerCarController>().playerId;

            // Setting the pain threshold to ~10 times the damage of a low-speed rear shunt (taped bumper or stop too close!)
            if (playerId == m_playerId && m_damageAccumulator > 60)
            {
                m_dispatcher.DispatchFeedback(new BigCollisionFeedback());
            }
        }


        /// <summary>
        /// Builds the feedback through its parameterless constructor by reflection; a type without
        /// one throws.
        /// </summary>
        void GeneralFeedbackMethod(int playerId, Type feedbackType)
        {
            // Nothing is shown while the local car is unknown or dead.
            if (m_damage == null || m_damage.dead) return;

            if (playerId == m_playerId)
            {
                var feedback = (VisualFeedback) feedbackType.GetConstructor(new Type[]{}).Invoke(new object[]{});
                m_dispatcher.DispatchFeedback(feedback);
            }
        }


        void AirCrash(GameType.CrashEvent ev)
        {
            if (m_damage == null || m_damage.dead) return;

            // Either side of an air crash involving the local player triggers the notice.
            if (ev.m_idA == m_playerId || ev.m_idB == m_playerId)
            {
                m_dispatcher.DispatchFeedback(new AirCrashFeedback());
            }
        }
        #endregion


        private VisualFeedbackDispatcher m_dispatcher;

        private int m_playerId;

        private CarDamage m_damage;
        private float m_damageAccumulator;
        private System.IDisposable[] m_events;
    }
}
