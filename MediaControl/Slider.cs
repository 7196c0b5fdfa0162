using System;

namespace MediaControl
{
    /// <summary>
    /// Class handling a timeLine slider thate compute positions in timeline
    /// </summary>
    public class Slider
    {
        /// <summary>
        /// Is override allowed ?
        /// </summary>
        private bool DoOverride;
        /// <summary>
        /// Defaults give a range of -10000..10000 with the value at 2000 on a 400-wide slider.
        /// </summary>
        private float min = -10000;
        private float max = 10000;
        private float current = 2000;
        private int sliderWidth = 400;

        /// <summary>
        /// Get offset in time line
        /// </summary>
        public int Offset
        {
            get
            {
                // Pixel offset of current within the range. With the defaults: 400 * 12000 / 20000
                // = 240. Clamped to 0..sliderWidth because Override lets current leave the range.
                int result = (int)(sliderWidth * (current - min) / (max - min));
                if (result > sliderWidth)
                {
                    result = sliderWidth;
                }
                if (result < 0)
                {
                    result = 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Get position in slider
        /// </summary>
        public float Position
        {
            get
            {
                // Measured from zero, not from min, and never clamped. With the defaults: 2000 /
                // 20000 = 0.1. A negative current gives a negative result.
                return current / (max - min);
            }
        }

        /// <summary>
        /// Get the zero position in the slider
        /// </summary>
        public int ZeroPosition
        {
            get
            {
                // Pixel where the value 0 falls. With the defaults: 400 * 10000 / 20000 = 200. If
                // min >= 0 it clamps to 0.
                int result = (int)(sliderWidth * -min / (max - min));
                if (result > sliderWidth)
                {
                    result = sliderWidth;
                }
                if (result < 0)
                {
                    result = 0;
                }
                return result;
            }
        }
        /// <summary>
        /// Get Minimum 
        /// </summary>
        public float Min
        {
            // Setting Min or Max does not re-clamp current; that happens on the next set or step.
            set
            {
                min = value;
            }
        }

        /// <summary>
        /// Get maximum
        /// </summary>
        public float Max
        {
            set
            {
                max = value;
            }
        }

        /// <summary>
        /// Allow override (position outside of min/max)
        /// </summary>
        public bool Override
        {
            set
            {
                DoOverride = value;
            }
        }

        /// <summary>
        /// Get value
        /// </summary>
        public float Value
        {
            get
            {
                return current;
            }
            set
            {
                // Clamped to min..max unless Override is set.
                current = value;
                if ((!DoOverride) && (current < min))
                {
                    current = min;
                }
                if ((!DoOverride) && (current > max))
                {
                    current = max;
                }
            }
        }

        /// <summary>
        /// Get value as a string
        /// </summary>
        public string ValueStr
        {
            get
            {
                // Formatted with the current culture.
                return "" + Value;
            }
            set
            {
                try
                {
                    // Parsed with the current culture. Null or unparsable input throws before
                    // current changes, and the catch leaves the value as it was.
                    float val = Single.Parse(value);
                    // A string of digits starting with '0' is negated: "05" gives -5, "0" stays 0,
                    // "0.5" is a fraction and stays 0.5.
                    if ((value.Length > 1) && (value[0] == '0') && Char.IsDigit(value[1]))
                    {
                        val = val * -1;
                    }
                    current = val;
                    if ((!DoOverride) && (current < min))
                    {
                        current = min;
                    }
                    if ((!DoOverride) && (current > max))
                    {
                        current = max;
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Slider width
        /// </summary>
        public int SliderWidth
        {
            set
            {
                sliderWidth = value;
            }
        }

        /// <summary>
        /// New slider
        /// </summary>
        public Slider()
        {

        }

        /// <summary>
        /// Add a step
        /// </summary>
        /// <param name="step">step position</param>
        public void addStep(float step)
        {
            // A negative step moves backwards. The same clamping as Value applies.
            current += step;
            if ((!DoOverride) && (current < min))
            {
                current = min;
            }
            if ((!DoOverride) && (current > max))
            {
                current = max;
            }
        }

        /// <summary>
        /// Remove a step
        /// </summary>
        /// <param name="step">the step position</param>
        public void removeStep(float step)
        {
            current -= step;
            if ((!DoOverride) && (current < min))
            {
                current = min;
            }
            if ((!DoOverride) && (current > max))
            {
                current = max;
            }
        }
    }

}
