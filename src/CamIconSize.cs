/*
 * Holds the four dimensions of a camera icon, a body width and height and a lens width and height,
 * as plain settable values. The parameterless constructor starts each dimension at its matching
 * minimum field, while the four-argument constructor takes them as given.
 */
using System;

namespace EMapCamCoverage
{
    public class CamIconSize
    {
        double camBodyWidth, camBodyHeight, camLensWidth, camLensHeight;

        public double CamBodyWidth
        {
            get
            {
                return camBodyWidth;
            }
            set
            {
                camBodyWidth = value;
            }
        }

        public double CamBodyHeight
        {
            get
            {
                return camBodyHeight;
            }
            set
            {
                camBodyHeight = value;
            }
        }

        public double CamLensWidth
        {
            get
            {
                return camLensWidth;
            }
            set
            {
                camLensWidth = value;
            }
        }

        public double CamLensHeight
        {
            get
            {
                return camLensHeight;
            }
            set
            {
                camLensHeight = value;
            }
        }

        /// <summary>
        /// Defaults used by the parameterless constructor: a 9 × 15 body with a 6 × 5 lens.
        /// </summary>
        public readonly Double minBodyWidth = 9;
        public readonly Double minBodyHeight = 15;
        public readonly Double minLensWidth = 6;
        public readonly Double minLensHeight = 5;

        public CamIconSize()
        {
            camBodyWidth = minBodyWidth;
            camBodyHeight = minBodyHeight;
            camLensWidth = minLensWidth;
            camLensHeight = minLensHeight;
        }

        /// <summary>
        /// Arguments are stored unchecked. Nothing here compares them with the minimum fields, so
        /// smaller, zero or negative sizes are kept.
        /// </summary>
        public CamIconSize(double cbWidth, double cbHeight, double clWidth, double clHeight)
        {
            camBodyWidth = cbWidth;
            camBodyHeight = cbHeight;
            camLensWidth = clWidth;
            camLensHeight = clHeight;
        }
    }
}
