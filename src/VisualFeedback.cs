using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;


namespace MELDENEX
{
    /// <summary>
    ///     Anything that implements this interface should be able to tell how it would get
    ///     displayed and when it should be removed.
    ///     It should have support for different displaying options.
    /// </summary>
    /// <remarks>
    ///     It doesn't need to care about which slot it's in.
    ///     The display strategy can be set on the class itself, and the data will be returned
    ///     on request.
    /// </remarks>
    public abstract class VisualFeedback : System.IDisposable
    {
        public enum DisplayType
        {
            Text,
            Image
        }


        /// <summary>
        /// Text constructor; the display type is fixed here and never changes afterwards.
        /// </summary>
        protected VisualFeedback(string text)
        {
            displayType = DisplayType.Text;
            this.text = text;
        }


        protected VisualFeedback(Sprite sprite)
        {
            displayType = DisplayType.Image;
            this.sprite = sprite;
        }


        public string text { get; private set; }


        public Sprite sprite { get; private set; }


        public DisplayType displayType { get; private set; }


        #region IDisposable Implementation

        public abstract void Dispose();

        #endregion


        public enum Priority
        {
            Low,
            Normal,
            High
        }


        public abstract VisualFeedbackDispatcher.SlotId slot { get; }


        public abstract Priority priority { get; }


        /// <summary>
        /// Polled each frame by the slot; once true, the slot disposes the feedback and fades its
        /// graphic out.
        /// </summary>
        public abstract bool expired { get; }


        /// <summary>
        /// Receives the graphic showing this feedback, so a feedback can animate colour or alpha;
        /// it may be null.
        /// </summary>
        public abstract void Update(Graphic graphic);


        /// <summary>
        /// Returns null for an empty name, an unknown type, a type not derived from VisualFeedback,
        /// or one without a public parameterless constructor.
        /// </summary>
        public static ConstructorInfo LookupFeedbackConstructor(string className)
        {
            if (string.IsNullOrEmpty(className)) return null;

            // Type.GetType needs a namespace-qualified name and only searches the calling assembly
            // and mscorlib unless the name is assembly-qualified.
            var type = Type.GetType(className);

            ConstructorInfo ctor = null;
            if (typeof(VisualFeedback).IsAssignableFrom(type))
            {
                ctor = type.GetConstructor(new Type[]{});
            }

            return ctor;
        }
    }
}
