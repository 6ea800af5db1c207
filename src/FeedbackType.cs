/*
 * Declares the concrete visual feedback types, each deriving from a generic feedback base
 * parameterised by itself. Most are empty and take all behaviour from their base, and some change
 * only the dispatcher slot or priority. CarWreckedFeedback, CarWreckedFeedbackOverride and
 * CarBurningFeedback subscribe to game events in their constructors. Each sets an expired flag
 * when an event concerns the local player and releases its subscriptions in Dispose.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;

namespace MELDENEX
{
	/// <summary>
	/// These five use the random-sprite base and add nothing of their own.
	/// </summary>
	public class OpponentWreckedFeedback : GeneralRandomSpriteVisualFeedback<OpponentWreckedFeedback>{
		
	}
	public class BigCollisionFeedback : GeneralRandomSpriteVisualFeedback<BigCollisionFeedback>{
		
	}
	public class HeadToHeadFeedback : GeneralRandomSpriteVisualFeedback<HeadToHeadFeedback>{
		
	}
	public class LowLifeFeedback : GeneralRandomSpriteVisualFeedback<LowLifeFeedback>{
		
	}
	public class LostWheelFeedback : GeneralRandomSpriteVisualFeedback<LostWheelFeedback>{
		
	}

	/// <summary>
	/// From here on, the empty classes use the single-sprite base with its default slot and
	/// priority.
	/// </summary>
	public class CarFlyingFeedback : GeneralSpriteVisualFeedback<CarFlyingFeedback>{
		
	}
	public class AirOneEightyFeedback : GeneralSpriteVisualFeedback<AirOneEightyFeedback>{
		
	}
	public class AirThreeSixtyFeedback : GeneralSpriteVisualFeedback<AirThreeSixtyFeedback>{
		
	}
	public class OneEightyFeedback : GeneralSpriteVisualFeedback<OneEightyFeedback>{
		
	}
	public class ThreeSixtyFeedback : GeneralSpriteVisualFeedback<ThreeSixtyFeedback>{
		
	}
	public class BackflipFeedback : GeneralSpriteVisualFeedback<BackflipFeedback>{
		
	}
	public class FrontflipFeedback : GeneralSpriteVisualFeedback<FrontflipFeedback>{
		
	}
	public class HalfRollFeedback : GeneralSpriteVisualFeedback<HalfRollFeedback>{
		
	}
	public class BarrelRollFeedback : GeneralSpriteVisualFeedback<BarrelRollFeedback>{
		
	}
	public class RodeoFeedback : GeneralSpriteVisualFeedback<RodeoFeedback>{
		
	}
	public class AirCrashFeedback : GeneralSpriteVisualFeedback<AirCrashFeedback>{
		
	}
	public class FirePusherFeedback : GeneralSpriteVisualFeedback<FirePusherFeedback>{
		
	}
	public class WonARideFeedback : GeneralSpriteVisualFeedback<WonARideFeedback>{
		
	}
	public class FishesFeedback : GeneralSpriteVisualFeedback<FishesFeedback>{
		/// <summary>
		/// Shares the Death slot with the car-wrecked feedback and is raised to High priority.
		/// </summary>
		public override VisualFeedbackDispatcher.SlotId slot 
		{
			get 
			{
				return VisualFeedbackDispatcher.SlotId.Death;
			}
		}
		public override VisualFeedback.Priority priority 
		{
			get 
			{
				return VisualFeedback.Priority.High;
			}
		}
	}
	public class LongFlightFeedback : GeneralSpriteVisualFeedback<LongFlightFeedback>{
		public override VisualFeedback.Priority priority 
		{
			get 
			{
				return VisualFeedback.Priority.Low;
			}
		}
	}
	/// <summary>
	/// Stays active from creation until the local player's car is instantiated again, then reports
	/// expired. It draws nothing per frame.
	/// </summary>
	public class CarWreckedFeedback : RandomSpriteVisualFeedback<CarWreckedFeedback>
	{
		private bool m_expired;
		private IDisposable m_event;
		
		public CarWreckedFeedback ()
		{
			// Subscribing in the constructor means each instance listens from construction, and
			// the handle is kept so Dispose can release it.
			m_event = Event.Get<PlayerCarController.Message>(PlayerCarController.MessageType.Instantiate).Subscribe(CarInstantiated);
		}
		
		#region implemented abstract members of VisualFeedback

		public override VisualFeedbackDispatcher.SlotId slot 
		{
			get 
			{
				return VisualFeedbackDispatcher.SlotId.Death;
			}
		}

		public override VisualFeedback.Priority priority 
		{
			get 
			{
				return VisualFeedback.Priority.High;
			}
		}
		
		public override bool expired 
		{
			get 
			{
				return m_expired;
			}
		}
		public override void Dispose()
		{
			m_event.Dispose();
			// Dispose is single-use: a second call finds m_event null and throws
			// NullReferenceException.
			m_event = null;
		}

		public override void Update (Graphic graphic)
		{
		}
		
		#endregion
		
		private void CarInstantiated (PlayerCarController.Message ev)
		{
			// Instantiate messages from other players' cars are ignored; only the local player's
			// id ends this feedback.
			if (ev.m_senderID == GameType.current.GetLocalPlayerInfo().m_Id)
			{
				m_expired = true;
			}
		}
	}
	/// <summary>
	/// Same expiry rule as CarWreckedFeedback, but built on the single-sprite base instead of the
	/// random one.
	/// </summary>
	public class CarWreckedFeedbackOverride : SpriteVisualFeedback<CarWreckedFeedbackOverride>
	{
		private bool m_expired;
		private IDisposable m_event;
		
		public CarWreckedFeedbackOverride ()
		{
			m_event = Event.Get<PlayerCarController.Message>(PlayerCarController.MessageType.Instantiate).Subscribe(CarInstantiated);
		}
		
		#region implemented abstract members of VisualFeedback

		public override VisualFeedbackDispatcher.SlotId slot 
		{
			get 
			{
				return VisualFeedbackDispatcher.SlotId.Death;
			}
		}

		public override VisualFeedback.Priority priority 
		{
			get 
			{
				return VisualFeedback.Priority.High;
			}
		}
		
		public override bool expired 
		{
			get 
			{
				return m_expired;
			}
		}
		public override void Dispose()
		{
			m_event.Dispose();
			m_event = null;
		}

		public override void Update (Graphic graphic)
		{
		}
		
		#endregion
		
		private void CarInstantiated (PlayerCarController.Message ev)
		{
			if (ev.m_senderID == GameType.current.GetLocalPlayerInfo().m_Id)
			{
				m_expired = true;
			}
		}
	}
		
	public class OpponentWreckedFeedbackOverride : GeneralSpriteVisualFeedback<OpponentWreckedFeedbackOverride>{
		
	}
	
	/// <summary>
	/// Lasts until the local player stops burning or is wrecked, whichever comes first. It is shown
	/// in the Generic slot at Low priority.
	/// </summary>
	public class CarBurningFeedback : RandomSpriteVisualFeedback<CarBurningFeedback>
	{
		private bool m_expired;
		private IDisposable[] m_events;
		
		public CarBurningFeedback ()
		{
			// Both subscriptions are held in one array so Dispose can release them together.
			m_events = new IDisposable[]{
				Event.Get<FireDamage.BurningEvent>(FireDamage.EventType.End).Subscribe(BurningEnd),
				Event.Get<CarDamage.WreckedMessage>(CarDamage.MessageType.Wrecked).Subscribe(Wrecked),
			};
		}
		
		#region implemented abstract members of VisualFeedback

		public override VisualFeedbackDispatcher.SlotId slot 
		{
			get 
			{
				return VisualFeedbackDispatcher.SlotId.Generic;
			}
		}

		public override VisualFeedback.Priority priority 
		{
			get 
			{
				return VisualFeedback.Priority.Low;
			}
		}
		
		
		public override bool expired 
		{
			get 
			{
				return m_expired;
			}
		}
		public override void Dispose()
		{
			Array.ForEach(m_events, d => d.Dispose());
			m_events = null;
		}

		public override void Update (Graphic graphic)
		{
		}
		
		#endregion
		
		private void BurningEnd (FireDamage.BurningEvent ev)
		{
			if (ev.m_playerId == GameType.current.GetLocalPlayerInfo().m_Id)
			{
				m_expired = true;
			}
		}
		/// <summary>
		/// A wreck of the local car ends this feedback even if no burning-end event arrives.
		/// </summary>
		private void Wrecked (CarDamage.WreckedMessage ev)
		{
			if (ev.m_playerId == GameType.current.GetLocalPlayerInfo().m_Id)
			{
				m_expired = true;
			}
		}
	}
}
