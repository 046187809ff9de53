/*
 * Routes stage position queries and moves to one of three beam-specific BeamPositioning objects,
 * chosen by the Beamtype property. Raw-coordinate reads and moves always go through the
 * electron-beam object. Move and MoveAsync first delegate the move, then raise StageMoved with the
 * raw position read back at that moment. Many stage operations here do nothing or return fixed
 * values. Beam travel and sight positioning are served by nested offline classes, which simulate a
 * move with a five-second sleep followed by a change event. The cap-probe flag is static, so every
 * instance reads and writes the same value.
 */
using System;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Objects;
using Rendario.Common;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Common.Types;

namespace Rendario.Applications.SAL.Positioning
{
	/// <summary>
	/// The five classes below give a distinct type to each boolean object-model parameter; each
	/// constructor only forwards the session and object name to ObjectModelParameterBoolean and
	/// adds no state or behaviour of its own.
	/// </summary>
	internal class CapProbeMovesEnabled
		: ObjectModelParameterBoolean, ICapProbeMovesEnabled
	{
        public CapProbeMovesEnabled(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
	}

    internal class SafeStageMoves : ObjectModelParameterBoolean, ISafeStageMoves
    {
        public SafeStageMoves(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
    }

    internal class StageIsInTouchAlarm : ObjectModelParameterBoolean, IStageIsInTouchAlarm
    {
        public StageIsInTouchAlarm(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
    }

    internal class MoveWithBeamShift : ObjectModelParameterBoolean, IMoveWithBeamShift
    {
        public MoveWithBeamShift(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
    }

    internal class AutoZeroBeamShift : ObjectModelParameterBoolean, IAutoZeroBeamShift
    {
        public AutoZeroBeamShift(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
    }

    /// <summary>
    /// Stage positioning and movement control of the system.
    /// 
    /// Defines functions for moving and retrieving the current position for each
    /// available coordinate system.
    /// </summary>
    internal class BeamIndependentPositioning
    {
        /// <summary>
        /// Static, so SetCapProbeMoves on any instance changes what GetCapProbeMoves returns on all
        /// of them; it starts false until first set.
        /// </summary>
        private static bool capProbeMoves;
        private readonly BeamPositioning ebeamPositioning;
        private readonly BeamPositioning ibeamPositioning;
        private readonly BeamPositioning infraredbeamPositioning;
        
        /// <summary>
        /// Selects which positioning object GetPosition, Move and MoveAsync use; Electron until the
        /// setter changes it. The setter accepts any enum value, and one outside the three handled
        /// cases makes those methods throw SALException.
        /// </summary>
        private BeamType beamtype = BeamType.Electron;

        /// <summary>
        /// Gets the current beam (type).
        /// </summary>
        /// <seealso cref="T:SalBeamSelection"/>
        public BeamType Beamtype
        {
            get { return beamtype; }
            set { beamtype = value; }
        }

        /// <summary>
        /// Stage movements have started.
        /// </summary>
        public event EventHandler<EventArgs<Position>> StageMoved;

        /// <summary>
        /// Does nothing when no handler is attached; otherwise each handler gets the raw position
        /// from GetRawPosition, which reads the electron-beam positioning whatever Beamtype holds.
        /// </summary>
        private void OnStageMoved()
        {
            if (StageMoved != null)
            {
                StageMoved(this, new EventArgs<Position>(GetRawPosition()));
            }
        }

        #region CreateObjects

        /// <summary>
        /// Creates the stage and manipulator positioning style objects.
        /// </summary>
        public BeamIndependentPositioning(ISessionInformation sessionInfo, string positioningObjectModelObjectName, BeamPositioning ebeamPositioning, BeamPositioning ibeamPositioning, BeamPositioning infraredbeamPositioning)
        {
            this.ebeamPositioning = ebeamPositioning;
            this.ibeamPositioning = ibeamPositioning;
            this.infraredbeamPositioning = infraredbeamPositioning;
            // The travel and sight objects are always the nested offline simulations, and their
            // setters are private, so callers cannot replace them after construction.
            this.BeamTravel = new OfflineBeamTravel();
            this.SightPositioning = new OfflineSightPositioning();
        }
        #endregion CreateObjects

        #region CoordinatesAndMovement
        
        public IBeamTravel BeamTravel { get; private set; }

        public ISightPositioning SightPositioning { get; private set; }
        
        public void StopMoving(bool isEmergencyStop)
        {
        }

        /// <summary>
        /// Reports homed unconditionally, and HomeAllAxes below does nothing, so homing before a
        /// move changes nothing here.
        /// </summary>
        public bool IsHomed()
        {
            return true;
        }

        public void HomeAllAxes()
        {
        }
		
        /// <summary>
        /// Gets the position in the raw coordinate system.
        /// </summary>
        /// <returns>The position in SALPositioningCoordinateSystem.SALPositioningRawCoordinateSystem.</returns>
        /// <seealso cref = "Rendario.SharedObjects.Positioning.PositioningCoordinateSystem.SALPositioningRawCoordinateSystem"/>
        public Position GetRawPosition()
        {
            // Ignores Beamtype: the raw coordinate system is read through the electron-beam
            // positioning in every case.
            return ebeamPositioning.GetPosition(PositioningCoordinateSystem.Raw);
        }

        /// <summary>
        /// Gets the position in the requested coordinate system for the current beam.
        /// </summary>
        /// <returns>The position in the requested coordinate system.</returns>
        public Position GetPosition(PositioningCoordinateSystem cs)
        {
            // Example: with Beamtype set to Ion, a request in any coordinate system goes to
            // ibeamPositioning; a value other than Electron, Ion or Infrared falls past the switch
            // to the exception.
            switch (beamtype)
            {
                case BeamType.Electron:
                    return ebeamPositioning.GetPosition(cs);
                    
                case BeamType.Ion:
                    return ibeamPositioning.GetPosition(cs);

                case BeamType.Infrared:
                    return infraredbeamPositioning.GetPosition(cs);
            }

            throw new SALException("Not supported");
        }

        /// <summary>
        /// Moves the stage or manipulator axes to a specified position in the raw coordinate system.
        /// </summary>
        /// <param name="position">The position to which the axes are moved.</param>
        /// <param name="positioningMoveMode">Move mode: 1 - Absolute, 2 - Relative</param>
        /// <param name="precisionThreshold">Threshold to raise exception if move fails if position is not reached within desired precision.</param>
        /// <returns>Axis mask of the moved axes.</returns>
        /// <seealso cref = "Rendario.SharedObjects.Positioning.PositioningCoordinateSystem.SALPositioningRawCoordinateSystem"/> 
        public StageAxisMask MoveToRawPosition(Position position, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode, Position precisionThreshold, PositioningSettlingTimeUsageMode settlingTimeUsageMode)
        {
            // Also electron-only, and unlike Move it raises no StageMoved event. The threshold
            // checks, settling wait and precision test happen in BeamPositioning.MoveToPosition,
            // and its exceptions reach the caller unchanged.
            return ebeamPositioning.MoveToPosition(position, PositioningCoordinateSystem.Raw, positioningMoveMode, rangeAdjustmentMode, precisionThreshold, settlingTimeUsageMode);
        }
        /// <summary>
        /// Moves the stage or manipulator axes to a evaluated position in the requested coordinate system.
        /// </summary>
        /// <param name="position">The position parameter.</param>
        /// <param name="positioningMoveMode">Move mode: 1 - Absolute, 2 - Relative</param>
        /// <param name="cs">Cs.</param>
        public void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
			// The unsupported-beam exception is thrown before OnStageMoved, so StageMoved is
			// raised only after one of the three delegated moves returns without throwing.
			switch (beamtype)
            {
                case BeamType.Electron:
					ebeamPositioning.Move(position, positioningMoveMode, cs);
					break;
                    
                case BeamType.Ion:
					ibeamPositioning.Move(position, positioningMoveMode, cs);
					break;

                case BeamType.Infrared:
					infraredbeamPositioning.Move(position, positioningMoveMode, cs);
					break;
			
                default:
                    throw new SALException("Not supported");
            }
            
            OnStageMoved();
        }

        /// <summary>
        /// Dispatches like Move, but StageMoved fires as soon as the delegated MoveAsync call
        /// returns, so the position it carries is whatever the electron-beam positioning reports at
        /// that moment.
        /// </summary>
        public void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            switch (beamtype)
            {
                case BeamType.Electron:
                    ebeamPositioning.MoveAsync(position, positioningMoveMode, cs);
                    break;

                case BeamType.Ion:
                    ibeamPositioning.MoveAsync(position, positioningMoveMode, cs);
                    break;

                case BeamType.Infrared:
                    infraredbeamPositioning.MoveAsync(position, positioningMoveMode, cs);
                    break;

                default:
                    throw new SALException("Not supported");
            }

            OnStageMoved();
        }

        internal void TiltEucentric(Angle tiltAngle, PositioningMoveMode positioningMoveMode)
        {
        }

        /// <summary>
        /// Determines whether [is z pos linked to free working distance].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is z pos linked to free working distance]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsZPosLinkedToFreeWorkingDistance()
        {
			// Fixed answers: Z is always reported as linked to the free working distance, and the
			// next method never recommends relinking.
			return true;
        }

        public bool IsRelinkZPosToFreeWorkingDistanceRecommended()
        {
            return false;
        }

        public void SetAutoZeroBeamShift(bool enableAutoZeroBeamShift)
        {
        }

        /// <summary>
        /// Applies nothing and echoes the requested flag back as the result.
        /// </summary>
        public bool SetMoveWithBeamShift(bool enableMoveWithBeamShift)
        {
            return enableMoveWithBeamShift;
        }

        public BeamType StageIsUnderWhichBeam()
        {
            // Answers from the offline BeamTravel, not from Beamtype; moving the stage under
            // another beam does not change which positioning object GetPosition or Move uses.
            return this.BeamTravel.StageIsUnderWhichBeam();
        }

        public void MoveStageToUnderBeam(BeamType beam)
        {
            // Blocks the caller for about five seconds, because the offline travel sleeps before
            // it updates its beam.
            this.BeamTravel.MoveStageToUnderBeam(beam);
        }

        public void WaitForIdle(int timeOut)
        {
        }

        public void SetCapProbeMoves(bool enable)
        {
            capProbeMoves = enable;
        }

        public bool GetCapProbeMoves()
        {
            return capProbeMoves;
        }

        public void SetStageSafeMoves(bool enable)
        {
        }

        public bool GetStageSafeMoves()
        {
            return true;
        }

        public double GetStageCurrent()
        {
            // Fixed value; no stage or controller is queried.
            return 1000d;
        }

        public void ResetBeamShift(bool compensate)
        {
        }

        #endregion

        /// <summary>
        /// Simulates beam travel: the stage starts under the electron beam, and every beam is
        /// reported as reachable.
        /// </summary>
        private class OfflineBeamTravel : IBeamTravel
        {
            private BeamType currentBeam = BeamType.Electron;

            public bool IsAvailable { get { return true; } }

            public BeamType StageIsUnderWhichBeam()
            {
                return this.currentBeam;
            }

            public void MoveStageToUnderBeam(BeamType beam)
            {
                // The calling thread blocks for five seconds; only then is the beam updated and
                // the event raised, so handlers that call StageIsUnderWhichBeam already see the
                // new beam.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                this.currentBeam = beam;

                var eventArgs =
                    new SalSightBeamChangedEventArgs()
                    {
                        BeamType = beam
                    };

                this.OnStageMovedToUnderBeam(eventArgs);
            }

            public event EventHandler<SalSightBeamChangedEventArgs> SightBeamChanged;
            private void OnStageMovedToUnderBeam(SalSightBeamChangedEventArgs e)
            {
                // Copying the delegate first means a handler removed on another thread between the
                // check and the call cannot cause a null invocation.
                EventHandler<SalSightBeamChangedEventArgs> temp = SightBeamChanged;
                if (temp != null)
                {
                    temp(this, e);
                }

            }

            public bool CanMoveStageToUnderBeam(BeamType beam)
            {
                return true;
            }
        }

        /// <summary>
        /// Simulated sight positioning; the current position starts at the default value of
        /// SightPosition.
        /// </summary>
        private class OfflineSightPositioning : ISightPositioning
        {
            private SightPosition currentSightPosition;

            public bool IsAvailable { get { return true; } }

            public event EventHandler<SalSightBeamChangedEventArgs> SightBeamChanged;
            private void OnCurrentSightPositionChanged(SightPositionChangedEventArgs e)
            {
                var temp = CurrentSightPositionChanged;
                if (temp != null)
                {
                    temp(this, e);
                }
            }

            public SightPosition GetCurrentSightPosition()
            {
                return this.currentSightPosition;
            }

            public void MoveStageToSightPosition(SightPosition sightPosition)
            {
                // Moving to the position already held returns at once, with no delay and no
                // CurrentSightPositionChanged event.
                if (this.currentSightPosition != sightPosition)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                    this.currentSightPosition = sightPosition;

                    var eventArgs =
                        new SightPositionChangedEventArgs()
                            {
                                CurrentSightPosition = this.currentSightPosition
                            };

                    this.OnCurrentSightPositionChanged(eventArgs);
                }
            }


            public event EventHandler<SightPositionChangedEventArgs> CurrentSightPositionChanged;
        }
    }
}
