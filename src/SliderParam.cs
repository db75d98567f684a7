/*
 * Holds a slider's range and current value plus optional label text for its ends. SliderMinLabel
 * and SliderMaxLabel are computed on each read by passing the minimum or maximum, its use-string
 * flag and its limit string to Utilities.ZoomLowerLimit or ZoomUpperLimit. The four-argument
 * constructor fills the limit strings with degree labels for angle-of-view sliders. No member
 * checks that current lies between min and max.
 */
namespace EMapCamCoverage
{
      internal class SliderParam
      {
            private double sliderMinValue;
            private double sliderMaxValue;
            private double sliderCurrentValue;
            /// <summary>
            /// These flags and limit strings are write-only from outside and are read only by the
            /// label getters.
            /// </summary>
            private bool useLowerString;
            private bool useUpperString;
            private string sliderLowerLimit;
            private string sliderUpperLimit;

            public double SliderMin
            {
                  get
                  {
                        return sliderMinValue;
                  }
                  set
                  {
                        sliderMinValue = value;
                  }
            }

            public double SliderMax
            {
                  get
                  {
                        return sliderMaxValue;
                  }
                  set
                  {
                        sliderMaxValue = value;
                  }
            }

            public double SliderCurrent
            {
                  get
                  {
                        return sliderCurrentValue;
                  }
                  set
                  {
                        sliderCurrentValue = value;
                  }
            }

            /// <summary>
            /// Write-only; the value comes back only through SliderMinLabel.
            /// </summary>
            public string SliderLowerLimit
            {
                  set
                  {
                        sliderLowerLimit = value;
                  }
            }

            public string SliderUpperLimit
            {
                  set
                  {
                        sliderUpperLimit = value;
                  }
            }

            public bool UseUpperString
            {
                  set
                  {
                        useUpperString = value;
                  }
            }

            public bool UseLowerString
            {
                  set
                  {
                        useLowerString = value;
                  }
            }

            public string SliderMinLabel
            {
                  get
                  {
                        return getSliderMinLabel();
                  }
            }

            public string SliderMaxLabel
            {
                  get
                  {
                        return getSliderMaxLabel();
                  }
            }

            /// <summary>
            /// Leaves both flags false and both limit strings null, whereas the other constructors
            /// set empty strings when the strings are unused.
            /// </summary>
            public SliderParam()
            {
            }

            /// <summary>
            /// Plain numeric slider with both flags off and empty limit strings.
            /// </summary>
            public SliderParam(double min, double max, double current)
            {
                  sliderMinValue = min;
                  sliderMaxValue = max;
                  sliderCurrentValue = current;
                  useUpperString = false;
                  useLowerString = false;
                  sliderLowerLimit = "";
                  sliderUpperLimit = "";
            }

            /// <summary>
            /// The caller supplies each flag and string directly, so the labels need not match min
            /// and max.
            /// </summary>
            public SliderParam(double min, double max, double current, bool useLowerString, bool useUpperString, string lowerLimit, string upperLimit)
            {
                  sliderMinValue = min;
                  sliderMaxValue = max;
                  sliderCurrentValue = current;
                  this.useLowerString = useLowerString;
                  this.useUpperString = useUpperString;
                  sliderLowerLimit = lowerLimit;
                  sliderUpperLimit = upperLimit;
            }

            /// <summary>
            /// For an angle-of-view slider both ends get degree labels built from the numbers, e.g.
            /// min 30 and max 90 give "30°" and "90°"; otherwise it matches the three-argument
            /// constructor.
            /// </summary>
            public SliderParam(double min, double max, double current, bool isAOV)
            {
                  sliderMinValue = min;
                  sliderMaxValue = max;
                  sliderCurrentValue = current;

                  if (isAOV)
                  {
                        useUpperString = true;
                        useLowerString = true;
                        sliderLowerLimit = min.ToString() + "°";
                        sliderUpperLimit = max.ToString() + "°";
                  }
                  else
                  {
                        useUpperString = false;
                        useLowerString = false;
                        sliderLowerLimit = "";
                        sliderUpperLimit = "";
                  }
            }

            /// <summary>
            /// The text depends on Utilities.ZoomLowerLimit; this class only supplies the minimum,
            /// the flag and the string.
            /// </summary>
            private string getSliderMinLabel()
            {
                  return Utilities.ZoomLowerLimit(sliderMinValue, useLowerString, sliderLowerLimit);
            }

            private string getSliderMaxLabel()
            {
                  return Utilities.ZoomUpperLimit(sliderMaxValue, useUpperString, sliderUpperLimit);
            }
      }
}
