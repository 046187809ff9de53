// The host's part: it builds the configuration, creates the positioning function group with its
// cap probe, makes one absolute move in Stage coordinates and prints where the stage stands.
using System;
using System.Globalization;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common;
using Rendario.Common.Quantities;

namespace Rendario.Applications.SAL.Positioning.Example
{
    internal static class Program
    {
        private static void Main()
        {
            var configuration = new SALConfiguration { PositioningSettings = new PositioningSettings() };
            // The host hands in its session on the object-model server; nothing here reads it.
            var positioning = new PositioningFunctionGroupCapProbe(configuration, null);

            var target = new Position(new Length(2, SIPrefix.Milli), new Length(-3, SIPrefix.Milli), new Length(5, SIPrefix.Milli),
                                      new Angle(30, AngleUnit.Degree), new Angle(0));
            positioning.Move(target, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Stage);

            Console.WriteLine("Stage position: " + Describe(positioning.GetPosition(PositioningCoordinateSystem.Stage)));
            Console.WriteLine("Raw position:   " + Describe(positioning.RawPosition));
        }

        private static string Describe(Position position)
        {
            return string.Format(CultureInfo.InvariantCulture, "X {0:0.###} mm, Y {1:0.###} mm, Z {2:0.###} mm, R {3:0.###} deg, AT {4:0.###} deg",
                                 (double)position.X * 1000, (double)position.Y * 1000, (double)position.Z * 1000,
                                 position.R.GetValue(AngleUnit.Degree), position.AT.GetValue(AngleUnit.Degree));
        }
    }
}
