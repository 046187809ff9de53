/*
 * Simulates infrared-beam positioning on the shared OfflineSimulation raw position, with stage
 * coordinates measured as offsets from OfflineSimulation.InfraredBeamHome. Reads subtract that
 * home from raw values, and writes either add it back, copy raw targets or add relative deltas.
 * MoveAsync runs Move synchronously, while DoMoveToPosition returns status flags without moving.
 * Working-distance linking, beam shift and compucentric rotation do nothing, and scan rotation is
 * fixed at 0.
 */
using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    /// <summary>
    /// All instances share the static position on OfflineSimulation, so a move made through any
    /// positioning object that writes RawCoordinatePosition is seen here.
    /// </summary>
    internal class InfraredBeamPositioning : BeamPositioning
    {
        private const string ScanRotationObjectModelName = "Instrument.Beams.InfraredBeam.ScanRotation";

        /// <summary>
        /// Passes only positioningSettings to the base class and keeps no per-instance position.
        /// </summary>
        public InfraredBeamPositioning(ISessionInformation sessionInfo, PositioningSettings positioningSettings, string objectModelObjectName)
            : base(positioningSettings)
        {
        }

        /// <summary>
        /// Raw systems return the shared raw position directly. Other systems subtract
        /// InfraredBeamHome per axis, or return the home value where the raw axis is null.
        /// </summary>
        public override Position GetPosition(PositioningCoordinateSystem cs)
        {
            if (cs.Equals(PositioningCoordinateSystem.RawCoordinates) || cs.Equals(PositioningCoordinateSystem.RawEucentric))
            {
                return OfflineSimulation.RawCoordinatePosition;
            }
            // Example: raw Y 10 and home Y 4 give Y 6; a null raw Y gives Y 4.
            return new Position
                {
                    X = OfflineSimulation.RawCoordinatePosition.X == null ? OfflineSimulation.InfraredBeamHome.X : OfflineSimulation.RawCoordinatePosition.X - OfflineSimulation.InfraredBeamHome.X,
                    Y = OfflineSimulation.RawCoordinatePosition.Y == null ? OfflineSimulation.InfraredBeamHome.Y : OfflineSimulation.RawCoordinatePosition.Y - OfflineSimulation.InfraredBeamHome.Y,
                    Z = OfflineSimulation.RawCoordinatePosition.Z == null ? OfflineSimulation.InfraredBeamHome.Z : OfflineSimulation.RawCoordinatePosition.Z - OfflineSimulation.InfraredBeamHome.Z,
                    R = OfflineSimulation.RawCoordinatePosition.R == null ? OfflineSimulation.InfraredBeamHome.R : OfflineSimulation.RawCoordinatePosition.R - OfflineSimulation.InfraredBeamHome.R,
                    AT = OfflineSimulation.RawCoordinatePosition.AT == null ? OfflineSimulation.InfraredBeamHome.AT : OfflineSimulation.RawCoordinatePosition.AT - OfflineSimulation.InfraredBeamHome.AT
                };
        }

        /// <summary>
        /// Exact stage moves add to InfraredBeamHome; exact raw moves copy the target; relative
        /// moves add to the raw position in any system.
        /// </summary>
        public override void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            // The return after each exact branch ends the call, so only one branch applies per
            // call.
            if (positioningMoveMode.Equals(PositioningMoveMode.Exact))
            {
                if (cs.Equals(PositioningCoordinateSystem.StageCoordinates) || cs.Equals(PositioningCoordinateSystem.StageEucentric))
                {
                    // Exact stage target: home Z 1 plus requested Z 2 stores raw Z 3, which
                    // GetPosition in stage coordinates reads back as 2. A null requested axis
                    // stores the home value.
                    OfflineSimulation.RawCoordinatePosition = new Position
                        {
                            X = position.X == null ? OfflineSimulation.InfraredBeamHome.X : OfflineSimulation.InfraredBeamHome.X + position.X,
                            Y = position.Y == null ? OfflineSimulation.InfraredBeamHome.Y : OfflineSimulation.InfraredBeamHome.Y + position.Y,
                            Z = position.Z == null ? OfflineSimulation.InfraredBeamHome.Z : OfflineSimulation.InfraredBeamHome.Z + position.Z,
                            R = position.R == null ? OfflineSimulation.InfraredBeamHome.R : OfflineSimulation.InfraredBeamHome.R + position.R,
                            AT = position.AT == null ? OfflineSimulation.InfraredBeamHome.AT : OfflineSimulation.InfraredBeamHome.AT + position.AT
                        };
                    return;
                }
            }
            if (positioningMoveMode.Equals(PositioningMoveMode.Exact))
            {
                if (cs.Equals(PositioningCoordinateSystem.RawCoordinates) || cs.Equals(PositioningCoordinateSystem.RawEucentric))
                {
                    // Null axes keep the current raw value, so a Position with only X set moves X
                    // alone.
                    OfflineSimulation.RawCoordinatePosition = new Position
                        {
                            X = position.X == null ? OfflineSimulation.RawCoordinatePosition.X : position.X,
                            Y = position.Y == null ? OfflineSimulation.RawCoordinatePosition.Y : position.Y,
                            Z = position.Z == null ? OfflineSimulation.RawCoordinatePosition.Z : position.Z,
                            R = position.R == null ? OfflineSimulation.RawCoordinatePosition.R : position.R,
                            AT = position.AT == null ? OfflineSimulation.RawCoordinatePosition.AT : position.AT
                        };
                    return;
                }
            }
            // Applies in any coordinate system, since deltas go straight onto the raw position.
            // Example: raw R 30 plus delta 15 gives 45, and a null axis stays as it is.
            if (positioningMoveMode.Equals(PositioningMoveMode.Relative))
            {
                OfflineSimulation.RawCoordinatePosition = new Position
                {
                    X = position.X == null ? OfflineSimulation.RawCoordinatePosition.X : OfflineSimulation.RawCoordinatePosition.X + position.X,
                    Y = position.Y == null ? OfflineSimulation.RawCoordinatePosition.Y : OfflineSimulation.RawCoordinatePosition.Y + position.Y,
                    Z = position.Z == null ? OfflineSimulation.RawCoordinatePosition.Z : OfflineSimulation.RawCoordinatePosition.Z + position.Z,
                    R = position.R == null ? OfflineSimulation.RawCoordinatePosition.R : OfflineSimulation.RawCoordinatePosition.R + position.R,
                    AT = position.AT == null ? OfflineSimulation.RawCoordinatePosition.AT : OfflineSimulation.RawCoordinatePosition.AT + position.AT
                };
            }
        }

        /// <summary>
        /// Finishes the move before returning; nothing runs in the background.
        /// </summary>
        public override void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            Move(position, positioningMoveMode, cs);
        }

        /// <summary>
        /// Both link calls leave the position untouched.
        /// </summary>
        public override void LinkZPosToFreeWorkingDistance()
        {
        }

        public override void UnlinkZPosToFreeWorkingDistance()
        {
        }

        /// <summary>
        /// Returns 0 on every call; no rotation value is read.
        /// </summary>
        public override double GetScanRotation()
        {
            return 0;
        }

        public override void ResetBeamShift(bool compensate)
        {
        }

        /// <summary>
        /// Raw and raw-polar inputs have InfraredBeamHome subtracted per axis, with no null
        /// fallback. User and user-polar inputs pass through unchanged, and other values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override Position ConvertCoordinate(CoordinateSystemType systemCoordinate, Position positionToConvert)
        {
            switch (systemCoordinate)
            {
                case CoordinateSystemType.RawCoordinates:
                case CoordinateSystemType.RawPolar:
                    return new Position
                    {
                        X = positionToConvert.X - OfflineSimulation.InfraredBeamHome.X,
                        Y = positionToConvert.Y - OfflineSimulation.InfraredBeamHome.Y,
                        Z = positionToConvert.Z - OfflineSimulation.InfraredBeamHome.Z,
                        R = positionToConvert.R - OfflineSimulation.InfraredBeamHome.R,
                        AT = positionToConvert.AT - OfflineSimulation.InfraredBeamHome.AT
                    };
                case CoordinateSystemType.UserCoordinates:
                case CoordinateSystemType.UserPolar:
                    return positionToConvert;
                default:
                    throw new System.ArgumentOutOfRangeException("systemCoordinate");
            }
        }

        public override void RotateCompucentric(Rendario.Common.Quantities.Angle rotationAngle, PositioningMoveMode positioningMoveMode)
        {
        }

        /// <summary>
        /// Does not call Move, so RawCoordinatePosition is unchanged on this path. It returns a
        /// fixed combination of state and condition flags regardless of the arguments.
        /// </summary>
        protected override StageAxisMask DoMoveToPosition(Position position, PositioningCoordinateSystem coordinateSystem, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode)
        {
            return StageAxisMask.IsStateIdle | StageAxisMask.IsStateNotOutOfRange | StageAxisMask.IsConditionExcessiveTraverseParameter | StageAxisMask.IsConditionOut | StageAxisMask.IsConditionRequestedVelocity | StageAxisMask.IsConditionVelocity;
        }
    }
}
