// Stand-in for the outside library CommonControlsPlane (UnitService): the system length unit is
// the millimetre here.
using System;

namespace Bravevia.Laser.CommonControlsPlane
{
    /// <summary>
    /// 系统长度单位（毫米）与公制单位之间的换算
    /// </summary>
    public static class UnitService
    {
        /// <summary>
        /// Converts a value in the system length unit to the named metric unit ("mm", "cm", "m").
        /// </summary>
        public static double MetricFromSLU(double value, string unit)
        {
            return value / MillimetresPer(unit);
        }

        /// <summary>
        /// Converts a value in the named metric unit to the system length unit.
        /// </summary>
        public static double MetricToSLU(double value, string unit)
        {
            return value * MillimetresPer(unit);
        }

        private static double MillimetresPer(string unit)
        {
            switch (unit)
            {
                case "mm":
                    return 1;
                case "cm":
                    return 10;
                case "m":
                    return 1000;
                default:
                    throw new ArgumentException("Unknown metric unit: " + unit, nameof(unit));
            }
        }
    }
}
