/*
 * Routes each feedback to one of three slots by the SlotId it reports, and forwards the
 * component's enable, disable and per-frame update to every slot. The StackSlot, QueueSlot and
 * MultipleSlot variants differ in how they hold notices that wait behind the one on screen. The
 * SlotId-to-slot map is built in Awake from the three serialized ReplaceSlot fields, so it exists
 * before OnEnable, Update or DispatchFeedback use it. Each slot's OnEnable creates its storage and
 * OnDisable disposes and drops it, so AddFeedback and Update need the slot to be enabled.
 */
using System.Collections.Generic;

using MELDENEX.UI;
using UnityEngine;

using Event = MELDENEX.Event;
using System;
using MELDENEX;


namespace MELDENEX
{
    /// <summary>
    ///     Receives incoming messages (not yet actually defined) and dispatches them
    ///     to each of their associated slots.
    /// </summary>
    public class VisualFeedbackDispatcher : MonoBehaviour
    {
        public enum SlotId
        {
            Generic,
            Death,
            WrongWay
        }


        /// <summary>
        ///     The 3 message slots.
        /// </summary>
        public ReplaceSlot m_generic;
        public ReplaceSlot m_death;
        public ReplaceSlot m_wrongWay;


        void Awake()
        {
            // A new SlotId value needs a matching entry here, because DispatchFeedback indexes the
            // map directly and an unmapped key throws KeyNotFoundException.
            m_slotMapping = new Dictionary<SlotId, VisualFeedbackSlot>
            {
                { SlotId.Generic, m_generic },
                { SlotId.Death, m_death },
                { SlotId.WrongWay, m_wrongWay }
            };
        }


        void OnEnable()
        {
            // Slot storage is created here rather than in Awake and torn down in OnDisable, so a
            // disabled dispatcher holds no pending notices.
            m_slotMapping.ForEach(kvp => kvp.Value.OnEnable());
        }


        void OnDisable()
        {
            m_slotMapping.ForEach(kvp => kvp.Value.OnDisable());
        }


        void OnDestroy()
        {
            m_slotMapping.Clear();
            m_slotMapping = null;
        }


        void Update()
        {
            m_slotMapping.ForEach(kvp => kvp.Value.Update());
        }


        public void DispatchFeedback(VisualFeedback msg)
        {
            // The feedback chooses its own slot, and that slot then decides whether to show it,
            // hold it back or drop it.
            m_slotMapping[msg.slot].AddFeedback(msg);
        }


        private Dictionary<SlotId, VisualFeedbackSlot> m_slotMapping;
    }
}

namespace MELDENEX
{
	[Serializable]
	public class StackSlot : SingleSlot 
	{
		private Stack<VisualFeedback> m_stack;
		
		public override void OnEnable () 
		{
			base.OnEnable();
			
			m_stack = new Stack<VisualFeedback>();
		}
		public override void OnDisable () 
		{
			base.OnDisable();
			
			foreach (var feedback in m_stack) feedback.Dispose();
			m_stack.Clear();
			m_stack = null;
		}
		
		/// <summary>
		/// A higher-priority arrival pushes the shown notice back so that it returns later. An
		/// equal one goes on top. A lower one is slid beneath every stored entry of strictly higher
		/// priority. Example: while High is shown and the stack is Normal then Low from the top,
		/// adding Normal puts it on top, and adding Low then yields Normal, Normal, Low(new), Low.
		/// </summary>
		public override void AddFeedback (VisualFeedback msg) 
		{
			if (displayed == null)
			{
				DisplayFeedback(msg);
			}
			else if (msg.priority > displayed.priority)
			{
				m_stack.Push(displayed);
				DisplayFeedback(msg);
			}
			else if (msg.priority == displayed.priority)
			{
				m_stack.Push(msg);
			}
			else
			{
				// Find position and insert feedback
				Stack<VisualFeedback> temp = new Stack<VisualFeedback>();
				while (m_stack.Count > 0 && m_stack.Peek().priority > msg.priority)
				{
					temp.Push(m_stack.Pop());
				}
				m_stack.Push(msg);
				while (temp.Count > 0)
				{
					m_stack.Push(temp.Pop());
				}
			}
		}	
		
		public override void Update ()
		{
			base.Update();
			// This loops rather than runs once, so expired entries are disposed and skipped in the
			// same frame until one is shown or the stack empties.
			while (displayed == null && m_stack.Count > 0)
			{
				VisualFeedback feedback = m_stack.Pop();
				if (feedback.expired)
				{
					feedback.Dispose();
				}
				else
				{
					DisplayFeedback(feedback);
				}
			}
		}

	
	}
	[Serializable]
	public class QueueSlot : SingleSlot 
	{
		private Queue<VisualFeedback> m_queue;
		
		public override void OnEnable () 
		{
			base.OnEnable();
			
			m_queue = new Queue<VisualFeedback>();
		}
		public override void OnDisable () 
		{
			base.OnDisable();
			
			foreach (var feedback in m_queue) feedback.Dispose();
			m_queue.Clear();
			m_queue = null;
		}
		
		/// <summary>
		/// The interrupted notice goes back into the queue rather than being disposed, and the new
		/// one is shown at once.
		/// </summary>
		public override void AddFeedback (VisualFeedback msg) 
		{
			if (displayed == null)
			{
				DisplayFeedback(msg);
			}
			else if (msg.priority > displayed.priority)
			{
				Queue<VisualFeedback> temp = new Queue<VisualFeedback>();
				while (m_queue.Count > 0 && m_queue.Peek().priority <= displayed.priority)
				{
					temp.Enqueue(m_queue.Dequeue());
				}
				m_queue.Enqueue(displayed);
				while (temp.Count > 0)
				{
					m_queue.Enqueue(temp.Dequeue());
				}
				DisplayFeedback(msg);
			}
			else
			{
				// Find position and insert feedback
				Queue<VisualFeedback> temp = new Queue<VisualFeedback>();
				// The new entry goes in behind the leading run of entries of its priority or higher,
				// ahead of the lower-priority entries, which are re-added behind it.
				while (m_queue.Count > 0 && m_queue.Peek().priority >= msg.priority)
				{
					temp.Enqueue(m_queue.Dequeue());
				}
				temp.Enqueue(msg);
				while (m_queue.Count > 0)
				{
					temp.Enqueue(m_queue.Dequeue());
				}
				// The rebuilt queue replaces the old one, which the loops have emptied. Example:
				// queue High, Normal, Low plus a new Normal gives High, Normal, Normal(new), Low.
				m_queue = temp;
			}
		}	
		
		public override void Update ()
		{
			base.Update();
			// At most one entry is taken per frame, so an expired head costs one frame before the
			// entry behind it can show.
			if (displayed == null && m_queue.Count > 0)
			{
				VisualFeedback feedback = m_queue.Dequeue();
				if (feedback.expired)
				{
					feedback.Dispose();
				}
				else
				{
					DisplayFeedback(feedback);
				}
			}
		}
	}
	/// <summary>
	/// Shows every live notice at once through a UI Collection that reads this slot as its
	/// datasource, with no priority ordering.
	/// </summary>
	[Serializable]
	public class MultipleSlot : VisualFeedbackSlot, MELDENEX.UI.IDatasource 
	{
		public MELDENEX.UI.Collection m_displayCollection;
		private List<VisualFeedback> m_messages;
		
		public override void OnEnable () 
		{
			m_messages = new List<VisualFeedback>();
			m_displayCollection.datasource = this;
		}
		public override void OnDisable () 
		{
			m_displayCollection.datasource = null;
			m_messages.Clear();
			m_messages = null;
		}
		
		public override void AddFeedback (VisualFeedback msg) 
		{
			m_messages.Add(msg);
		}
		
		public override void Update ()
		{
			// Expired messages are gathered first and removed afterwards, because removing from
			// m_messages inside the foreach would invalidate its enumerator.
			List<VisualFeedback> toDispose = new List<VisualFeedback>();
			foreach (var msg in m_messages)
			{
				if (msg.expired)
				{
					msg.Dispose();
					toDispose.Add(msg);
				}
			}
			toDispose.ForEach(msg => m_messages.Remove(msg));
		}

		/// <summary>
		/// Count and GetEnumerator are what the Collection reads to lay out its items.
		/// </summary>
		public int Count 
		{
			get 
			{
				return m_messages.Count;
			}
		}
		
		#region IEnumerable implementation

		public System.Collections.IEnumerator GetEnumerator ()
		{
			return m_messages.GetEnumerator();
		}
		
		#endregion
	}
}
