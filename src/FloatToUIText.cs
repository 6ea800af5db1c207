using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
    /// <summary>
    /// Display the specified <see cref="float"/> as a time (minutes and seconds).
    /// </summary>
    public class FloatToTime : MonoBehaviour
    {
        public void ChangeValue(float value)
        {
            // Minutes are not capped, so 3725 s shows as 62:05; the seconds cast drops fractions.
            int minutes = Mathf.FloorToInt(value / 60);
            int secs    = (int)value % 60;
            GetComponent<Text>().text = string.Format("{0:00}:{1:00}", minutes, secs);
        }
    }

    /// <summary>
    /// Display the specified <see cref="float"/> (with the specified precision) as <see cref="Text"/>.
    /// </summary>
    public class FloatToUIText : MonoBehaviour
    {
        public int m_precision;

        public void ChangeValue(float value)
        {
            // m_precision sets the decimal places, e.g. 2 turns 3.14159 into 3.14.
            GetComponent<Text>().text = value.ToString("F" + m_precision);
        }
    }
}
