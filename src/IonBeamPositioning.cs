using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    ///<summary>
    /// OfflineSAL uses this implementation of IBeamPositioning to control the stage
    /// when the IPositionManagement.CoordinateSystem is Normal
    /// </summary>
    internal class IonBeamPositioning : BeamPositioning
    {
        public IonBeamPositioning(ISessionInformation sessionInfo, PositioningSettings positioningSettings, string objectModelObjectName) : base(positioningSettings)
        {}        

        /// <summary>
        /// Get the stage position based in the requested system 
        /// </summary>
        /// <param name="cs">Coordinate system</param>
        /// <returns>Stage Position</returns>
        public override Position GetPosition(PositioningCoordinateSystem cs)
        {
            // Stage and Raw both return the stored raw position itself, so a caller holding it
            // sees later moves and can alter the simulation by changing it.
            if(cs.Equals(PositioningCoordinateSystem.Stage) || cs.Equals(PositioningCoordinateSystem.Raw))     //Raw or Gonio coordinate system
                return OfflineSimulation.RawCoordinatePosition;

            Position pos = new Position();

            // Shown axes are Stage, Raw, Normal and UTech; any system other than Stage or Raw
            // takes this branch, the raw position minus the ion-beam home, e.g. raw X 12 with home
            // X 2 reports X 10.
            pos.X = OfflineSimulation.RawCoordinatePosition.X != null ? OfflineSimulation.RawCoordinatePosition.X - OfflineSimulation.IonBeamHome.X
                                                               : OfflineSimulation.IonBeamHome.X;
            pos.Y = OfflineSimulation.RawCoordinatePosition.Y != null ? OfflineSimulation.RawCoordinatePosition.Y - OfflineSimulation.IonBeamHome.Y
                                                               : OfflineSimulation.IonBeamHome.Y;
            pos.Z = OfflineSimulation.RawCoordinatePosition.Z != null ? OfflineSimulation.RawCoordinatePosition.Z - OfflineSimulation.IonBeamHome.Z
                                                               : OfflineSimulation.IonBeamHome.Z;
            pos.R = OfflineSimulation.RawCoordinatePosition.R != null ? OfflineSimulation.RawCoordinatePosition.R - OfflineSimulation.IonBeamHome.R
                                                               : OfflineSimulation.IonBeamHome.R;
            pos.AT = OfflineSimulation.RawCoordinatePosition.AT != null ? OfflineSimulation.RawCoordinatePosition.AT - OfflineSimulation.IonBeamHome.AT
                                                                 : OfflineSimulation.IonBeamHome.AT;
            return pos;
        }

        /// <summary>
        /// Make a relative or absolute movement of the stage. This implementation represents the IBeamPositioning interface
        /// implementation for the device Full Proof Eucentric STraining
        /// </summary>
        /// <param name="position">Final stage position. Only the axis defined in the positionSelectionMask are valid. 
        /// The others are ignored.</param>
        /// <param name="mode">Absolut or relative move.</param>                 
        /// <param name="cs">Positioning coordinate system</param>
        public override void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            //abs and stage system, the position must be corrected by the ionHome
            if (positioningMoveMode.Equals(PositioningMoveMode.Absolute) && (cs.Equals(PositioningCoordinateSystem.Specimen) || cs.Equals(PositioningCoordinateSystem.Normal)))
            {
                Position movePosition = new Position();

                // Inverse of GetPosition: a specimen or normal value of 10 with home 2 stores raw
                // 12; a null axis goes to the home value, not left where it was.
                movePosition.X = position.X != null ? OfflineSimulation.IonBeamHome.X + position.X : OfflineSimulation.IonBeamHome.X;
                movePosition.Y = position.Y != null ? OfflineSimulation.IonBeamHome.Y + position.Y : OfflineSimulation.IonBeamHome.Y;
                movePosition.Z = position.Z != null ? OfflineSimulation.IonBeamHome.Z + position.Z : OfflineSimulation.IonBeamHome.Z;
                movePosition.R = position.R != null ? OfflineSimulation.IonBeamHome.R + position.R : OfflineSimulation.IonBeamHome.R;
                movePosition.AT = position.AT != null ? OfflineSimulation.IonBeamHome.AT + position.AT : OfflineSimulation.IonBeamHome.AT;

                // Every axis is rewritten here, so an absolute specimen move with only X set also
                // sends Y, Z, R and AT to home.
                OfflineSimulation.RawCoordinatePosition = movePosition;
            }
            //abs and raw system, the position must be set as is
            else if (positioningMoveMode.Equals(PositioningMoveMode.Absolute) && (cs.Equals(PositioningCoordinateSystem.Raw) || cs.Equals(PositioningCoordinateSystem.Stage)))
            {
                // Unlike the specimen branch, a null axis keeps its current raw value, so a
                // partial raw move leaves the other axes still.
                OfflineSimulation.RawCoordinatePosition = new Position
                {
                    X = position.X == null ? OfflineSimulation.RawCoordinatePosition.X : position.X,
                    Y = position.Y == null ? OfflineSimulation.RawCoordinatePosition.Y : position.Y,
                    Z = position.Z == null ? OfflineSimulation.RawCoordinatePosition.Z : position.Z,
                    R = position.R == null ? OfflineSimulation.RawCoordinatePosition.R : position.R,
                    AT = position.AT == null ? OfflineSimulation.RawCoordinatePosition.AT : position.AT
                };
            }
            else if (positioningMoveMode.Equals(PositioningMoveMode.Relative))
            {//rel must be relative to the actual position, so independently of the cs, we need to consider the actual position data in raw cs
                // Absolute moves in UTech, or in any system not named above, reach no branch and
                // leave the position as it was.
                Position movePosition = new Position();

                // The delta is added in raw units whatever the coordinate system, which holds
                // because the home offset cancels out of a difference.
                movePosition.X = position.X != null ? OfflineSimulation.RawCoordinatePosition.X + position.X : OfflineSimulation.RawCoordinatePosition.X;
                movePosition.Y = position.Y != null ? OfflineSimulation.RawCoordinatePosition.Y + position.Y : OfflineSimulation.RawCoordinatePosition.Y;
                movePosition.Z = position.Z != null ? OfflineSimulation.RawCoordinatePosition.Z + position.Z : OfflineSimulation.RawCoordinatePosition.Z;
                movePosition.R = position.R != null ? OfflineSimulation.RawCoordinatePosition.R + position.R : OfflineSimulation.RawCoordinatePosition.R;
                movePosition.AT = position.AT != null ? OfflineSimulation.RawCoordinatePosition.AT + position.AT : OfflineSimulation.RawCoordinatePosition.AT;
                OfflineSimulation.RawCoordinatePosition = movePosition;
            }

        }

        /// <summary>
        /// Make a relative or absolute movement of the stage. This implementation represents the IBeamPositioning interface
        /// implementation for the device Full Proof Eucentric STraining
        /// </summary>
        /// <param name="position">Final stage position. Only the axis defined in the positionSelectionMask are valid. 
        /// The others are ignored.</param>
        /// <param name="mode">Absolut or relative move.</param>                 
        /// <param name="cs">Positioning coordinate system</param>
        public override void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {            
                // Runs synchronously; the move is done before this returns.
                Move(position, positioningMoveMode, cs);
        }

        /// <summary>
        /// LinkZPosToFreeWorkingDistance is not implemented
        /// </summary>
        public override void LinkZPosToFreeWorkingDistance()
        {
            //empty implementation
        }

        /// <summary>
        /// UnlinkZPosToFreeWorkingDistance is not implemented
        /// </summary>
        public override void UnlinkZPosToFreeWorkingDistance()
        {
            //empty implementation
        }

        /// <summary>
        /// Scan rotation is not implemented for Ion beam
        /// </summary>
        public override double GetScanRotation()
        {
            // Fixed at zero so callers that apply scan rotation see no rotation.
            return 0.0;
        }

        /// <summary>
        /// ResetBeamShift is not implemented for Ion beam
        /// </summary>
        /// <param name="compensate"></param>
        public override void ResetBeamShift(bool compensate)
        {
            //empty implementation
        }

        public override Position ConvertCoordinate(CoordinateSystemType systemCoordinate, Position positionToConvert)
        {
            switch (systemCoordinate)
            {
                case CoordinateSystemType.Stage:
                case CoordinateSystemType.UTech:
                    // Stage and UTech take off the home offset, the reverse of Move; a null axis
                    // follows the nullable arithmetic of the quantity type.
                    return new Position (positionToConvert.X - OfflineSimulation.IonBeamHome.X,
                                                                positionToConvert.Y - OfflineSimulation.IonBeamHome.Y,
                                                                positionToConvert.Z - OfflineSimulation.IonBeamHome.Z,
                                                                positionToConvert.R - OfflineSimulation.IonBeamHome.R,
                                                                positionToConvert.AT - OfflineSimulation.IonBeamHome.AT);

                case CoordinateSystemType.Normal:
                case CoordinateSystemType.Raw:
                    // Normal and Raw return the same instance unchanged, not a copy.
                    return positionToConvert;
                default:
                    // Any other enum value is rejected so a new coordinate system cannot pass
                    // through unconverted.
                    throw new System.ArgumentOutOfRangeException("systemCoordinate");
            }
        }


        /// <summary>
        /// RotateCompucentric is not implemented for Ion beam
        /// </summary>
		public override void RotateCompucentric(Common.Quantities.Angle rotationAngle, PositioningMoveMode positioningMoveMode)
        {
            //empty implementation
        }

        protected override StageAxisMask DoMoveToPosition(
            Position                position   , 
            PositioningCoordinateSystem coordinateSystem,
            PositioningMoveMode  positioningMoveMode,
            PositioningRangeAdjustmentMode rangeAdjustmentMode
            )
        {
            Move(position, positioningMoveMode, coordinateSystem);

            // All axes are reported as moved even when the position leaves some unchanged or the
            // mode matches no branch of Move.
            return StageAxisMask.AllAxes;
        }
    }
}
