// Stand-in for the maker's instrument-layer library (Rendario.Applications.SAL), which no registry
// serves: the position, its enums and settings, and the interfaces that the positioning code
// implements, each declaring the members that its class in src/ defines for it.
using System;
using System.Collections.Generic;
using Rendario.AppliedMath.Shape;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Common.Types;

namespace Rendario.Applications.SAL
{
    [Flags]
    public enum StageAxisMask
    {
        None = 0,
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
        R = 1 << 3,
        AT = 1 << 4,
        BT = 1 << 5,
        AllAxes = X | Y | Z | R | AT | BT,
        IsStateIdle = 1 << 6,
        IsStateNotOutOfRange = 1 << 7,
        IsConditionExcessiveTraverseParameter = 1 << 8,
        IsConditionOut = 1 << 9,
        IsConditionRequestedVelocity = 1 << 10,
        IsConditionVelocity = 1 << 11
    }

    /// <summary>
    /// A stage position; an axis that is not set is null.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// The position with no axes.
        /// </summary>
        public static readonly Position Empty = new Position();

        public Position()
        {
        }

        public Position(Length x, Length y, Length z, Angle r, Angle at)
        {
            X = x;
            Y = y;
            Z = z;
            R = r;
            AT = at;
        }

        public Length X { get; set; }
        public Length Y { get; set; }
        public Length Z { get; set; }
        public Angle R { get; set; }
        public Angle AT { get; set; }
        public Angle BT { get; set; }

        public bool HasX { get { return X != null; } }
        public bool HasY { get { return Y != null; } }
        public bool HasZ { get { return Z != null; } }
        public bool HasR { get { return R != null; } }
        public bool HasAT { get { return AT != null; } }
        public bool HasBT { get { return BT != null; } }

        /// <summary>
        /// The axes that are set.
        /// </summary>
        public StageAxisMask AvailableAxes
        {
            get
            {
                return (HasX ? StageAxisMask.X : StageAxisMask.None)
                       | (HasY ? StageAxisMask.Y : StageAxisMask.None)
                       | (HasZ ? StageAxisMask.Z : StageAxisMask.None)
                       | (HasR ? StageAxisMask.R : StageAxisMask.None)
                       | (HasAT ? StageAxisMask.AT : StageAxisMask.None)
                       | (HasBT ? StageAxisMask.BT : StageAxisMask.None);
            }
        }
    }

    public class Limits<T>
    {
        public Limits(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }

        public T Max { get; private set; }
    }

    public enum PositioningMoveMode
    {
        Absolute = 1,
        Relative = 2,
        Exact = Absolute
    }

    public enum PositioningCoordinateSystem
    {
        Raw,
        RawCoordinates = Raw,
        Stage,
        StageCoordinates = Stage,
        RawEucentric,
        StageEucentric,
        Specimen,
        Normal,
        UTech,
        StageAtHolderReference
    }

    public enum CoordinateSystemType
    {
        RawCoordinates,
        RawPolar,
        UserCoordinates,
        UserPolar,
        Stage,
        UTech,
        Normal,
        Raw
    }

    public enum PositioningRangeAdjustmentMode
    {
    }

    public enum PositioningSettlingTimeUsageMode
    {
    }

    public enum StageType
    {
        Stem,
        Eds
    }

    /// <summary>
    /// Where the stage stands for a sight; a new stage starts at the first value.
    /// </summary>
    public enum SightPosition
    {
        Home,
        Exchange
    }

    public class MoveSettings
    {
        public Position Position { get; set; }

        public PositioningMoveMode PositioningMoveMode { get; set; }

        public PositioningCoordinateSystem PositioningCoordinateSystem { get; set; }
    }

    public class PositioningSettings : ICloneable
    {
        /// <summary>
        /// Seconds to wait after a move for the motion to settle.
        /// </summary>
        public double MotionStabilizeDelayTime { get; set; }

        public StageAxesSettlingTimes StageAxesSettlingTimes { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// The settling times of each axis.
    /// </summary>
    public class StageAxesSettlingTimes : Dictionary<StageAxisMask, StageAxisSettlingTimes>
    {
        public StageAxisSettlingTimes GetStageAxisSettlingTimes(StageAxisMask axis)
        {
            StageAxisSettlingTimes settlingTimes;
            return TryGetValue(axis, out settlingTimes) ? settlingTimes : null;
        }
    }

    /// <summary>
    /// Seconds of settling time by the movement that precedes them; none for a movement not listed.
    /// </summary>
    public class StageAxisSettlingTimes : Dictionary<double, double>
    {
        public double GetSettlingTime(double movement)
        {
            double settlingTime;
            return TryGetValue(movement, out settlingTime) ? settlingTime : 0.0;
        }
    }

    public class SalSightBeamChangedEventArgs : EventArgs
    {
        public BeamType BeamType { get; set; }
    }

    public class SightPositionChangedEventArgs : EventArgs
    {
        public SightPosition CurrentSightPosition { get; set; }
    }

    public interface IPositioning
    {
    }

    /// <summary>
    /// A value that the instrument reports, and announces when it changes.
    /// </summary>
    public interface IActualValue<T>
    {
        T ActualValue { get; }

        event EventHandler<EventArgs<T>> ActualValueChanged;
    }

    public interface ILockedAxes : IActualValue<StageAxisMask> { }
    public interface IUnavailableAxes : IActualValue<StageAxisMask> { }
    public interface INotHomedAxes : IActualValue<StageAxisMask> { }
    public interface IReadableAxes : IActualValue<StageAxisMask> { }
    public interface IWritableAxes : IActualValue<StageAxisMask> { }
    public interface IFlipStageLockedAxes : IActualValue<StageAxisMask> { }
    public interface IFlipStageUnavailableAxes : IActualValue<StageAxisMask> { }
    public interface IFlipStageNotHomedAxes : IActualValue<StageAxisMask> { }
    public interface IFlipStageReadableAxes : IActualValue<StageAxisMask> { }
    public interface IFlipStageWriteableAxes : IActualValue<StageAxisMask> { }

    public interface ICapProbeMovesEnabled { }
    public interface ISafeStageMoves { }
    public interface IStageIsInTouchAlarm { }
    public interface IMoveWithBeamShift { }
    public interface IAutoZeroBeamShift { }

    public interface INotchOrientationReference : IActualValue<Angle>, IIsAvailable
    {
        void OverrideNotchOrientationReference(Angle value);

        void ClearOverriddenNotchOrientationReference();

        bool IsNotchOrientationReferenceOverridden { get; }
    }

    public interface IBeamTravel : IIsAvailable
    {
        BeamType StageIsUnderWhichBeam();

        void MoveStageToUnderBeam(BeamType beam);

        bool CanMoveStageToUnderBeam(BeamType beam);

        event EventHandler<SalSightBeamChangedEventArgs> SightBeamChanged;
    }

    public interface ISightPositioning : IIsAvailable
    {
        SightPosition GetCurrentSightPosition();

        void MoveStageToSightPosition(SightPosition sightPosition);

        event EventHandler<SalSightBeamChangedEventArgs> SightBeamChanged;

        event EventHandler<SightPositionChangedEventArgs> CurrentSightPositionChanged;
    }

    public interface ICapProbePositioning : IIsAvailable
    {
        bool IsControllable { get; }

        event EventHandler<EventArgs<bool>> ControllableChanged;

        void MoveToTrain();

        Angle CapProbeRequiredStageTiltMinRange { get; }

        Angle CapProbeRequiredStageTiltMaxRange { get; }

        ICapProbeMovesEnabled MovesEnabled { get; }
    }

    public interface IHeightProbe
    {
        ICapProbePositioning CapProbe { get; }
    }

    public interface IPositioningOptions
    {
        IStageIsInTouchAlarm StageIsInTouchAlarm { get; }
        IAutoZeroBeamShift AutoZeroBeamShift { get; }
        IMoveWithBeamShift MoveWithBeamShift { get; }
        ISafeStageMoves SafeStageMoves { get; }
        bool IsRelinkZPosToFreeWorkingDistanceRecommended { get; }
        bool IsZPosLinkedToFreeWorkingDistance { get; }
        void LinkZPosToFreeWorkingDistance();
        void UnlinkZPosToFreeWorkingDistance();
        ILockedAxes LockedAxes { get; }
        INotHomedAxes NotHomedAxes { get; }
        IReadableAxes ReadableAxes { get; }
        IUnavailableAxes UnavailableAxes { get; }
        IWritableAxes WritableAxes { get; }
    }

    public interface IFlipStagePositioning
    {
        IActiveStage Stage { get; }
        IFlipStageLockedAxes FlipStageLockedAxes { get; }
        IFlipStageNotHomedAxes FlipStageNotHomedAxes { get; }
        IFlipStageReadableAxes FlipStageReadableAxes { get; }
        IFlipStageUnavailableAxes FlipStageUnavailableAxes { get; }
        IFlipStageWriteableAxes FlipStageWriteableAxes { get; }
        IQuickFlip QuickFlip { get; }
    }

    public interface IActiveStage
    {
        void SetActiveStage(StageType stageType, bool moveToCenter);

        StageType ActiveStage { get; set; }
    }

    public interface IQuickFlip
    {
        IQuickFlipHolder LeftHolder { get; }

        IQuickFlipHolder RightHolder { get; }
    }

    public interface IQuickFlipHolder
    {
        IQuickFlipMovement FlipHorizontal { get; }

        IQuickFlipMovement FlipVertical { get; }
    }

    public interface IQuickFlipMovement
    {
        bool IsStartable { get; }

        void Start();
    }

    public interface IPartialWafer2
    {
        event EventHandler<EventArgs<SiliconWaferType>> WaferTypeChanged;
        SiliconWaferType WaferType { get; set; }
        PartialCircleGeometry PartialWaferGeometry { get; set; }
        Length PartialWaferSpecimenOffsetX { get; set; }
        Length PartialWaferSpecimenOffsetY { get; set; }
        Length PartialWaferSpecimenOffsetZ { get; set; }
    }

    public interface IQuarterWafer
    {
        event EventHandler<EventArgs<WaferType>> WaferTypeChanged;
        Length QuarterWaferSpecimenOffsetX { get; set; }
        Length QuarterWaferSpecimenOffsetY { get; set; }
        Length QuarterWaferSpecimenOffsetZ { get; set; }
        WaferType WaferType { get; }
        QuarterCircleGeometry QuarterWaferGeometry { get; }
    }
}

// Imported by src/, which takes no type from it. A namespace reaches another assembly only
// through a type in it, so it holds an empty internal one.
namespace Rendario.Applications.SAL.Objects
{
    internal static class NamespaceMarker
    {
    }
}
