/*
 * Simulates electron-beam positioning by reading and writing one shared raw position on
 * OfflineSimulation, with stage coordinates treated as offsets from
 * OfflineSimulation.ElectronBeamHome. GetPosition and ConvertCoordinate subtract the home from raw
 * values, and Move adds it back for exact stage moves. Exact raw moves copy the target, and
 * relative moves add a delta. MoveAsync and DoMoveToPosition both route through Move, so a move
 * updates the shared position before the call returns. The other beam operations do nothing or
 * return fixed values.
 */
using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    /// <summary>
    /// Keeps no position of its own: every read and write goes to the static OfflineSimulation
    /// state, so all instances see the same position.
    /// </summary>
    internal class ElectronBeamPositioning : BeamPositioning
    {
        /// <summary>
        /// Only positioningSettings is passed on, to the base class; the constructor stores
        /// nothing.
        /// </summary>
        public ElectronBeamPositioning(ISessionInformation sessionInfo, PositioningSettings positioningSettings, string objectModelObjectName)
            : base(positioningSettings)
        {
        }

        /// <summary>
        /// Raw systems get the shared raw position as is. Every other system gets, per axis, raw
        /// minus ElectronBeamHome.
        /// </summary>
        public override Position GetPosition(PositioningCoordinateSystem cs)
        {
            if (cs.Equals(PositioningCoordinateSystem.RawCoordinates) || cs.Equals(PositioningCoordinateSystem.RawEucentric))
            {
                return OfflineSimulation.RawCoordinatePosition;
            }
            // A null raw axis yields the home value for that axis instead of a difference.
            // Example: raw X 5 and home X 2 give X 3; a null raw X gives X 2.
            return new Position
                {
                    X = OfflineSimulation.RawCoordinatePosition.X == null ? OfflineSimulation.ElectronBeamHome.X : OfflineSimulation.RawCoordinatePosition.X - OfflineSimulation.ElectronBeamHome.X,
                    Y = OfflineSimulation.RawCoordinatePosition.Y == null ? OfflineSimulation.ElectronBeamHome.Y : OfflineSimulation.RawCoordinatePosition.Y - OfflineSimulation.ElectronBeamHome.Y,
                    Z = OfflineSimulation.RawCoordinatePosition.Z == null ? OfflineSimulation.ElectronBeamHome.Z : OfflineSimulation.RawCoordinatePosition.Z - OfflineSimulation.ElectronBeamHome.Z,
                    R = OfflineSimulation.RawCoordinatePosition.R == null ? OfflineSimulation.ElectronBeamHome.R : OfflineSimulation.RawCoordinatePosition.R - OfflineSimulation.ElectronBeamHome.R,
                    AT = OfflineSimulation.RawCoordinatePosition.AT == null ? OfflineSimulation.ElectronBeamHome.AT : OfflineSimulation.RawCoordinatePosition.AT - OfflineSimulation.ElectronBeamHome.AT
                };
        }

        /// <summary>
        /// Exact stage moves are placed relative to ElectronBeamHome, exact raw moves overwrite the
        /// raw position, and relative moves add to it. An Exact move in any other coordinate
        /// system, or any other move mode, leaves the position unchanged.
        /// </summary>
        public override void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            if (positioningMoveMode.Equals(PositioningMoveMode.Exact))
            {
                if (cs.Equals(PositioningCoordinateSystem.StageCoordinates) || cs.Equals(PositioningCoordinateSystem.StageEucentric))
                {
                    // Inverse of GetPosition's stage branch: home X 2 plus requested X 3 stores
                    // raw X 5, which GetPosition in stage coordinates reports back as 3. A null
                    // requested axis stores the home value for that axis.
                    OfflineSimulation.RawCoordinatePosition = new Position
                        {
                            X = position.X == null ? OfflineSimulation.ElectronBeamHome.X : OfflineSimulation.ElectronBeamHome.X + position.X,
                            Y = position.Y == null ? OfflineSimulation.ElectronBeamHome.Y : OfflineSimulation.ElectronBeamHome.Y + position.Y,
                            Z = position.Z == null ? OfflineSimulation.ElectronBeamHome.Z : OfflineSimulation.ElectronBeamHome.Z + position.Z,
                            R = position.R == null ? OfflineSimulation.ElectronBeamHome.R : OfflineSimulation.ElectronBeamHome.R + position.R,
                            AT = position.AT == null ? OfflineSimulation.ElectronBeamHome.AT : OfflineSimulation.ElectronBeamHome.AT + position.AT
                        };
                    return;
                }
            }
            if (positioningMoveMode.Equals(PositioningMoveMode.Exact))
            {
                if (cs.Equals(PositioningCoordinateSystem.RawCoordinates) || cs.Equals(PositioningCoordinateSystem.RawEucentric))
                {
                    // Exact raw target: given axes replace the raw values, and null axes keep the
                    // current raw value, so a partial Position moves only the axes it sets.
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
            // Relative deltas apply to the raw position in whatever coordinate system is passed,
            // with no home offset. A null axis counts as no change. Example: raw X 5 with delta 1
            // becomes 6.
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
        /// Runs the move synchronously, so the position is already updated when this returns.
        /// </summary>
        public override void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            Move(position, positioningMoveMode, cs);
        }

        /// <summary>
        /// Both working-distance link calls leave all state untouched.
        /// </summary>
        public override void LinkZPosToFreeWorkingDistance()
        {
        }

        public override void UnlinkZPosToFreeWorkingDistance()
        {
        }

        /// <summary>
        /// Scan rotation is always reported as 0.
        /// </summary>
        public override double GetScanRotation()
        {
            return 0;
        }

        /// <summary>
        /// Raw and raw-polar inputs are shifted into home-relative values by subtracting
        /// ElectronBeamHome, with no null fallback as in GetPosition. User and user-polar inputs
        /// come back unchanged, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public override Position ConvertCoordinate(CoordinateSystemType systemCoordinate, Position positionToConvert)
        {
            switch (systemCoordinate)
            {
                case CoordinateSystemType.RawCoordinates:
                case CoordinateSystemType.RawPolar:
                    return new Position
                    {
                        X = positionToConvert.X - OfflineSimulation.ElectronBeamHome.X,
                        Y = positionToConvert.Y - OfflineSimulation.ElectronBeamHome.Y,
                        Z = positionToConvert.Z - OfflineSimulation.ElectronBeamHome.Z,
                        R = positionToConvert.R - OfflineSimulation.ElectronBeamHome.R,
                        AT = positionToConvert.AT - OfflineSimulation.ElectronBeamHome.AT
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
        /// Delegates to Move, reordering the arguments to match Move's parameter order. It then
        /// returns the same fixed combination of state and condition flags whatever the request
        /// was.
        /// </summary>
        protected override StageAxisMask DoMoveToPosition(Position position, PositioningCoordinateSystem coordinateSystem, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode)
        {
            Move(position, positioningMoveMode, coordinateSystem);
            return StageAxisMask.IsStateIdle | StageAxisMask.IsStateNotOutOfRange | StageAxisMask.IsConditionExcessiveTraverseParameter | StageAxisMask.IsConditionOut | StageAxisMask.IsConditionRequestedVelocity | StageAxisMask.IsConditionVelocity;
        }

        /// <summary>
        /// Beam shift has no state here, so this does nothing.
        /// </summary>
        public override void ResetBeamShift(bool compensate)
        {
        }
    }
}
