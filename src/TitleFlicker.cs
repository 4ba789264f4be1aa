/*
 * Pulses the alpha of a text component's color every frame and keeps its original RGB. Setup must
 * be called with the component before Update has any effect.
 */
using System.Reflection;
using UnityEngine;

namespace BrisaVio
{
    // Light alpha flicker on a title text.
    internal class TitleFlicker : MonoBehaviour
    {
        private Component _text;
        private Color _baseColor = Color.white;
        private PropertyInfo _colorProperty;

        /// <summary>
        /// The "color" property is found by reflection, so any component with a Color-typed color
        /// property works. If reading it fails, the base color stays white.
        /// </summary>
        internal void Setup(Component text)
        {
            _text = text;
            if (text == null)
            {
                return;
            }
            _colorProperty = text.GetType().GetProperty("color");
            if (_colorProperty != null)
            {
                try
                {
                    _baseColor = (Color)_colorProperty.GetValue(text, null);
                }
                catch
                {
                }
            }
        }

        private void Update()
        {
            if (_text == null || _colorProperty == null)
            {
                return;
            }
            try
            {
                // Alpha runs from 0.55 up to 1.0. |sin| repeats every π/3.2 ≈ 0.98 s of unscaled
                // time, so the pulse keeps going while the game is paused or time-scaled.
                float alpha = 0.55f + 0.45f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 3.2f));
                Color color = _baseColor;
                color.a = alpha;
                _colorProperty.SetValue(_text, color, null);
            }
            catch
            {
            }
        }
    }
}
