using System;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common;
using Rendario.Common.Quantities;
using Xunit;

// The raw position is one process-wide value, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendario.Applications.SAL.Positioning.Tests
{
    /// <summary>
    /// Does the host's part as the example does, and sets and reads the process-wide raw position.
    /// </summary>
    internal static class Host
    {
        public static SALConfiguration Configuration(double motionStabilizeDelayTime = 0)
        {
            return new SALConfiguration { PositioningSettings = new PositioningSettings { MotionStabilizeDelayTime = motionStabilizeDelayTime } };
        }

        public static PositioningFunctionGroupCapProbe Start()
        {
            return new PositioningFunctionGroupCapProbe(Configuration(), null);
        }

        public static Length Mm(double millimetres)
        {
            return new Length(millimetres, SIPrefix.Milli);
        }

        public static Angle Deg(double degrees)
        {
            return new Angle(degrees, AngleUnit.Degree);
        }

        public static void SetRaw(double x, double y, double z, double r = 0, double at = 0)
        {
            OfflineSimulation.RawCoordinatePosition = new Position(Mm(x), Mm(y), Mm(z), Deg(r), Deg(at));
        }

        /// <summary>
        /// Asserts a position in millimetres and degrees, to a millionth.
        /// </summary>
        public static void AssertAt(Position position, double x, double y, double z, double r = 0, double at = 0)
        {
            var actual = new[]
                {
                    (double)position.X * 1000, (double)position.Y * 1000, (double)position.Z * 1000,
                    position.R.GetValue(AngleUnit.Degree), position.AT.GetValue(AngleUnit.Degree)
                };
            Assert.Equal(new[] { x, y, z, r, at }, Array.ConvertAll(actual, value => Math.Round(value, 6)));
        }
    }
}
