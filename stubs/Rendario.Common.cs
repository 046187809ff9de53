// Stand-in for the maker's common library (Rendario.Common), which no registry serves: the event
// data, SI prefixes, quantities, wafer types and beam types that the positioning code uses, with
// only the members that it, its example and its tests call.
using System;

namespace Rendario
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}

namespace Rendario.Common
{
    /// <summary>
    /// An SI prefix; its value is the power of ten that it stands for.
    /// </summary>
    public enum SIPrefix
    {
        Milli = -3,
        milli = Milli
    }
}

namespace Rendario.Common.Quantities
{
    public enum AngleUnit
    {
        Degree,
        Degrees = Degree
    }

    /// <summary>
    /// A length in metres. A class, so that an unset axis of a position is null; the sum or
    /// difference with a null length is null.
    /// </summary>
    public class Length
    {
        private readonly double metres;

        public Length(double metres)
        {
            this.metres = metres;
        }

        public Length(double value, SIPrefix prefix)
            : this(value * Math.Pow(10, (int)prefix))
        {
        }

        public static Length operator +(Length left, Length right)
        {
            return left == null || right == null ? null : new Length(left.metres + right.metres);
        }

        public static Length operator -(Length left, Length right)
        {
            return left == null || right == null ? null : new Length(left.metres - right.metres);
        }

        public static explicit operator double(Length length)
        {
            return length.metres;
        }
    }

    /// <summary>
    /// An angle in radians. A class, so that an unset axis of a position is null; the sum or
    /// difference with a null angle is null.
    /// </summary>
    public class Angle
    {
        private readonly double radians;

        public Angle(double radians)
        {
            this.radians = radians;
        }

        public Angle(double value, AngleUnit unit)
            : this(value * RadiansPer(unit))
        {
        }

        public double GetValue(AngleUnit unit)
        {
            return radians / RadiansPer(unit);
        }

        private static double RadiansPer(AngleUnit unit)
        {
            switch (unit)
            {
                case AngleUnit.Degree:
                    return Math.PI / 180;
                default:
                    throw new ArgumentOutOfRangeException("unit");
            }
        }

        public static Angle operator +(Angle left, Angle right)
        {
            return left == null || right == null ? null : new Angle(left.radians + right.radians);
        }

        public static Angle operator -(Angle left, Angle right)
        {
            return left == null || right == null ? null : new Angle(left.radians - right.radians);
        }

        public static explicit operator double(Angle angle)
        {
            return angle.radians;
        }
    }

    /// <summary>
    /// An electric current.
    /// </summary>
    public class Current
    {
        private readonly double value;

        public Current(double value)
        {
            this.value = value;
        }

        public static explicit operator double(Current current)
        {
            return current.value;
        }
    }
}

namespace Rendario.Common.Metadata
{
    public enum BeamType
    {
        Electron,
        Ion,
        Infrared,
        Optical
    }
}

namespace Rendario.Common.Types
{
    public enum WaferType
    {
        Undefined
    }

    public enum WaferShape
    {
        Real
    }

    /// <summary>
    /// A silicon wafer: its shape and its diameter in millimetres.
    /// </summary>
    public class SiliconWaferType
    {
        public SiliconWaferType(WaferShape shape, double diameter)
        {
            Shape = shape;
            Diameter = diameter;
        }

        public WaferShape Shape { get; private set; }

        public double Diameter { get; private set; }
    }
}

// Imported by src/, which takes no type from them. A namespace reaches another assembly only
// through a type in it, so each holds an empty internal one.
namespace Rendario.Common.Metadata.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Common.Xml.Linq
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Common.InfrastructureServices
{
    internal static class NamespaceMarker
    {
    }
}
