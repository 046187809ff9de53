/*
 * Holds shared simulated stage values: a settable raw position, set to all zeros by the static
 * constructor before first use, and three fixed home positions, one per beam.
 */
using System.Diagnostics.CodeAnalysis;
using Rendario.Common;
using Rendario.Common.Quantities;
using Rendario.Common.Types;

using Rendario.Applications.SAL;

namespace Rendario.Applications.SAL.Positioning
{
    public static class OfflineSimulation
    {
        /// <summary>
        /// Public setter, so any code can replace this shared position and every later reader sees
        /// the change.
        /// </summary>
        public static  Position RawCoordinatePosition { get; set; }

        public static readonly Position ElectronBeamHome =
            new Position(
                new Length(0.0), 
                new Length(0.0),
                new Length(0.0), 
                new Angle(0.0),
                new Angle(0.0));

        /// <summary>
        /// Differs from the electron home only in its third component, 15 millimetres.
        /// </summary>
        public static readonly Position IonBeamHome =
            new Position(
                new Length(0.0), 
                new Length(0.0),
                new Length(15, SIPrefix.milli),
                new Angle(0.0),
                new Angle(0.0));

        /// <summary>
        /// The three lengths are 15, 15 and 20 millimetres; both angles stay zero.
        /// </summary>
        public static readonly Position InfraredBeamHome =
            new Position(
                new Length(15, SIPrefix.milli), 
                new Length(15, SIPrefix.milli),
                new Length(20, SIPrefix.milli), 
                new Angle(0.0),
                new Angle(0.0));

        static OfflineSimulation()
        {
            RawCoordinatePosition = 
                new Position(
                    new Length(0.0), 
                    new Length(0.0),
                    new Length(0.0), 
                    new Angle(0.0),
                    new Angle(0.0));
        }
    }
}
