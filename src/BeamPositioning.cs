using System;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common;
using Rendario.Common.Quantities;
using Rendario.Applications.SAL;

namespace Rendario.Applications.SAL.Positioning
{
    internal abstract class BeamPositioning
    {
        /// <summary>
        /// Holds a local copy of the controllers positioning settings.
        /// Changes to the settings done outside the positioning 
        /// routines will not be taken into account.
        /// </summary>
        private readonly PositioningSettings positioningSettings;

        /// <summary>Creates the positioning with a copy of the given settings.</summary>
        /// <param name = "positioningSettings">Positioning settings.</param>
        protected BeamPositioning(PositioningSettings positioningSettings)
        {
            // Settings are cloned so later changes to the caller's object do not affect this
            // positioning's settling times.
            this.positioningSettings = (PositioningSettings)positioningSettings.Clone();
        }

        /// <summary>Gets the current position.</summary>
        /// <returns>Current position.</returns>
        public abstract Position GetPosition(PositioningCoordinateSystem cs);

        /// <summary>Moves to a specified position.</summary>
        /// <param name = "position">The position to move to. Only the axes to be moved
        /// must be defined. The available axes in the <paramref name="position"/> must match the axes available
        /// in the requested <paramref name="cs"/> coordinate system.</param>
        /// <param name = "positioningMoveMode">The move mode to be used for the move.
        /// The movement should be performed in an absolute or relative manner.</param>
        /// <param name = "cs">The coordinate system to use for the move.</param>
        public abstract void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs);

        /// <summary>Moves to a specified position.</summary>
        /// <param name = "position">The position to move to. Only the axes to be moved
        /// must be defined. The available axes in the <paramref name="position"/> must match the axes available
        /// in the requested <paramref name="cs"/> coordinate system.</param>
        /// <param name = "positioningMoveMode">The move mode to be used for the move.
        /// The movement should be performed in an absolute or relative manner.</param>
        /// <param name = "cs">The coordinate system to use for the move.</param>
        public abstract void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs);

        public abstract void LinkZPosToFreeWorkingDistance();

        public abstract void UnlinkZPosToFreeWorkingDistance();

        /// <summary>
        /// Actual stage rotation position
        /// </summary>
        /// <returns>returns the scan rotation position in degree in interval [0.0, 360.0] -1.0 if rotation is not available</returns>
        public abstract double GetScanRotation();
        
        public abstract void ResetBeamShift(bool compensate);

        public abstract Position ConvertCoordinate(CoordinateSystemType systemCoordinate, Position positionToConvert);

        public abstract void RotateCompucentric(Angle rotationAngle, PositioningMoveMode positioningMoveMode);

        /// <summary>Moves to a specified position.</summary>
        /// <param name = "position">The position to move to. Only the axes to be moved
        /// must be defined. The available axes in the <paramref name="position"/> must match the axes available
        /// in the requested <paramref name="coordinateSystem"/> coordinate system.</param>
        /// <param name = "coordinateSystem">The coordinate system to use for the move.</param>
        /// <param name = "positioningMoveMode">The move mode to be used for the move.
        /// The movement should be performed in an absolute or relative manner.</param>
        /// <returns>Axis mask of axes to move. This is used to wait for actual axis to be moved to the defined position</returns>
        /// <remarks>Derived classes implement the details of the movement here.</remarks>
        protected abstract StageAxisMask DoMoveToPosition(Position position, PositioningCoordinateSystem coordinateSystem, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode);

        /// <summary>Moves to a specified position.</summary>
        /// <param name = "position">The position to move to. Only the axes to be moved
        /// must be defined. The available axes in the <paramref name="position"/> must match the axes available
        /// in the requested <paramref name="coordinateSystem"/> coordinate system.</param>
        /// <param name = "coordinateSystem">The coordinate system to use for the move.</param>
        /// <param name = "positioningMoveMode">The move mode to be used for the move.
        /// The movement should be performed in an absolute or relative manner.</param>
        /// <returns>Axis mask of axes to move. This is used to wait for actual axis to be moved to the defined position</returns>
        public StageAxisMask MoveToPosition(Position position, PositioningCoordinateSystem coordinateSystem,
                                                   PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode, Position precisionThreshold, PositioningSettlingTimeUsageMode settlingTimeUsageMode)
        {
            // Precision checks apply only when a threshold is given; with Position.Empty, any
            // coordinate system and move mode are accepted.
            if (precisionThreshold != Position.Empty) 
            {
                // Precision is compared in raw coordinates, so other systems are rejected before
                // any movement starts.
                if (coordinateSystem != PositioningCoordinateSystem.Raw)
                {
                    throw new SALPositioningException("Unsupported coordinate system for movement precision detection");
                }
                // A relative target cannot be compared with the reached position, so only absolute
                // moves may carry a threshold.
                if (positioningMoveMode != PositioningMoveMode.Absolute)
                {
                    throw new SALPositioningException("Only absolute move mode is supported for movement precision detection");
                }
                // The OR adds no new bits only if every threshold axis is also in the target.
                // Example: target X,Y with threshold X passes; threshold X,Z fails.
                if ((position.AvailableAxes | precisionThreshold.AvailableAxes) != position.AvailableAxes)
                {
                    throw new SALPositioningException("Precision has been defined for unused axes");
                }                
            }
            // Settling is waited for only after the move command returns; the axis mask is handed
            // back unchanged.
            StageAxisMask result = DoMoveToPosition(position, coordinateSystem, positioningMoveMode, rangeAdjustmentMode);
            // Waits the fixed stabilize delay from the cloned settings; a value of zero or less
            // means no wait.
            WaitSettlingTime(this.positioningSettings.MotionStabilizeDelayTime);
            // The settled position is compared with the target on the threshold's axes.
            Position reachedPosition;
            if (precisionThreshold != Position.Empty && !IsCurrentPositionInPrecisionRange(position, coordinateSystem, precisionThreshold, out reachedPosition))
            {
                throw new SALPositioningException("Position has not been reached within the requested precision");
            }
            return result;
        }

        public bool IsCurrentPositionInPrecisionRange(Position requestedPosition, PositioningCoordinateSystem coordinateSystem, Position precisionThreshold, out Position currentPosition)
        {            
            // The error of each axis is the current value less the requested one.
            currentPosition = GetPosition(coordinateSystem);
            Position positionError = new Position
                {
                    X = currentPosition.X - requestedPosition.X,
                    Y = currentPosition.Y - requestedPosition.Y,
                    Z = currentPosition.Z - requestedPosition.Z,
                    R = currentPosition.R - requestedPosition.R,
                    AT = currentPosition.AT - requestedPosition.AT,
                    BT = currentPosition.BT - requestedPosition.BT
                };
            return IsErrorAcceptable(positionError, precisionThreshold);
        }

        /// <summary>
        /// Only axes present in the threshold are checked, and checking stops at the first axis
        /// that fails.
        /// </summary>
        private static bool IsErrorAcceptable(Position positionError, Position precisionThreshold)
        {
            bool isAcceptable = true;
            if (precisionThreshold.HasX)
            { 
                isAcceptable = IsDistanceErrorAcceptable(positionError.X, precisionThreshold.X);
            }
            if (isAcceptable && precisionThreshold.HasY)
            {
                isAcceptable = IsDistanceErrorAcceptable(positionError.Y, precisionThreshold.Y);            
            }
            if (isAcceptable && precisionThreshold.HasZ)
            {
                isAcceptable = IsDistanceErrorAcceptable(positionError.Z, precisionThreshold.Z);
            }
            if (isAcceptable && precisionThreshold.HasR)
            {
                isAcceptable = IsAngleErrorAcceptable(positionError.R, precisionThreshold.R);
            }
            if (isAcceptable && precisionThreshold.HasAT)
            {
                isAcceptable = IsAngleErrorAcceptable(positionError.AT, precisionThreshold.AT);
            }
            if (isAcceptable && precisionThreshold.HasBT) 
            {
                isAcceptable = IsAngleErrorAcceptable(positionError.BT, precisionThreshold.BT);
            }
            return isAcceptable;
        }

        /// <summary>
        /// A missing angle error counts as a failure, as a missing distance error does.
        /// </summary>
        private static bool IsAngleErrorAcceptable(Angle angleError, Angle anglePrecisionThreshold)
        {
            if (angleError == null)
            {
                return false;
            }
            double shortAngleError;
            // The casts to double give values in radians. The sign is ignored, and errors above pi
            // are measured the short way round the circle. Example: an error of 1.9*pi or -1.9*pi
            // counts as 0.1*pi.
            double angleErrorInRadians = Math.Abs((double)angleError);
            if (angleErrorInRadians > Math.PI)
            {
                shortAngleError = 2 * Math.PI - angleErrorInRadians;
            }
            else
            {
                shortAngleError = angleErrorInRadians;
            }
            return shortAngleError <= (double)anglePrecisionThreshold;
        }

        /// <summary>
        /// A missing distance error counts as a failure; the sign is ignored, so -2 and +2 against
        /// a threshold of 2 both pass.
        /// </summary>
        private static bool IsDistanceErrorAcceptable(Length distanceError, Length distancePrecisionThreshold)
        {
            if (distanceError == null)
            {
                return false;
            }
            // The casts to double give values in meters.
            double distanceErrorInMeters = Math.Abs((double)distanceError);
            return distanceErrorInMeters <= (double)distancePrecisionThreshold;
        }

        private StageAxisMask MoveToPositionStabilized(Position position, PositioningCoordinateSystem coordinateSystem, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode)
        {
            StageAxisMask result = DoMoveToPosition(position, coordinateSystem, positioningMoveMode, rangeAdjustmentMode);
            WaitSettlingTime(this.positioningSettings.MotionStabilizeDelayTime);
            return result;
        }

        /// <summary>
        /// Only tilt (AT) movement adds settling time; other axes wait nothing, and the longest
        /// axis time is used.
        /// </summary>
        private void WaitMotionSettlingPeriod(Position relativeAxesMovement)
        {
            StageAxesSettlingTimes stageAxesSettlingTimes =
                this.positioningSettings.StageAxesSettlingTimes;
            if (stageAxesSettlingTimes != null) 
            {
                // Starts at zero, so when there is no AT movement or no AT table the wait below is
                // skipped.
                double maxSettlingTime = 0.0d;
                if (relativeAxesMovement.HasAT) 
                {
                    StageAxisSettlingTimes tiltAxisSettlingTimes =
                        stageAxesSettlingTimes.GetStageAxisSettlingTimes(StageAxisMask.AT);
                    if (tiltAxisSettlingTimes != null)
                    {
                        double settlingTime =
                            tiltAxisSettlingTimes.GetSettlingTime((double)relativeAxesMovement.AT);
                        maxSettlingTime = Math.Max(maxSettlingTime, settlingTime);
                    }
                }
                WaitSettlingTime(maxSettlingTime);
            }
        }

        private static void WaitSettlingTime(double seconds) 
        {
            // Fractions below a millisecond are dropped by the cast; 0.0004 s gives 0 and no
            // sleep, and 1.5 s gives 1500 ms.
            int milliseconds = (int)(seconds * 1000);
            if (milliseconds > 0)
            {
                System.Threading.Thread.Sleep(milliseconds);
            }
        }

    }
}
