/*
 * Exposes stage positioning for an instrument session by delegating to beam-specific positioning
 * objects and one beam-independent object, all built together during construction. Most calls go
 * to the beam-independent object. A few go to whichever beam-specific object matches the selected
 * positioning beam, which is tracked both inside that object and in a local field updated by the
 * PositioningBeam setter. Many public entry points send failures through a shared exception policy
 * and surface them as SALPositioningException. A cap-probe subclass adds a probe positioner after
 * the base setup, an options class keeps an in-memory flag and hands out fresh parameter wrappers,
 * and a partial-wafer class stores wafer type and offsets and announces type changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Common.Types;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;
using Rendario.Common.Metadata.Interfaces;
using Rendario.AppliedMath.Shape;

namespace Rendario.Applications.SAL.Positioning
{
    ///<summary>
    /// The PositioningFunctionGroup implements the IPositioning and
    /// IPostion SAL interfaces.
    ///</summary>
    public class PositioningFunctionGroup : FunctionGroup, IPositioning, IPosition
    {
        /// <summary>
        /// Object model path shared by the beam-independent positioner, the flip stage and the
        /// cap-probe subclass; it is protected so the subclass can pass the same path to its probe.
        /// </summary>
        protected const string PositioningObjectModelName = "Instrument.Positioning";
        /// <summary>
        /// Each beam-specific positioner is bound to its own path. The three paths are only used in
        /// InitializePositioningFunctionGroup.
        /// </summary>
        private const string ElectronBeamPositioningObjectModelName = "Instrument.Beams.ElectronBeam.Pos";
        private const string IonBeamPositioningObjectModelName = "Instrument.Beams.IonBeam.Pos";
        private const string InfraredBeamPositioningObjectModelName = "Instrument.Beams.InfraredBeam.Pos";
        /// <summary>
        /// Path handed to the notch orientation reference, which also receives the beam-independent
        /// positioner.
        /// </summary>
        protected const string NotchOrientationReferenceObjectModelName = "Instrument.Alignments.Exchange.NotchOrientationReference";

        /// <summary>
        /// Lower corner of the raw stage box: the first two components are -55 mm, the third is 0,
        /// the fourth is left null and the fifth is an angle of 0.
        /// </summary>
        private static readonly Position StageMin = new Position(
            new Length(-55, SIPrefix.Milli),
            new Length(-55, SIPrefix.Milli),
            new Length(0),
            null,
            new Angle(0));

        /// <summary>
        /// Upper corner: +55 mm, +55 mm, 20 mm, null, and 360 degrees. With StageMin, the first two
        /// axes each span 110 mm, the third spans 20 mm and the angle covers one full turn.
        /// </summary>
        private static readonly Position StageMax = new Position(
            new Length(55, SIPrefix.Milli),
            new Length(55, SIPrefix.Milli),
            new Length(20, SIPrefix.Milli),
            null,
            new Angle(360, AngleUnit.Degree));

        /// <summary>
        /// Built once from the two static corners and shared by every instance. In this class it is
        /// only exposed through RawStagePositionLimits and is not applied to moves.
        /// </summary>
        private static readonly Limits<Position> StageLimits = new Limits<Position>(StageMin, StageMax);

        /// <summary>
        /// Receives most calls from this class and holds the beam type that the PositioningBeam
        /// getter reports.
        /// </summary>
        private BeamIndependentPositioning beamIndependentPositioning;
        private ElectronBeamPositioning electronBeamPositioning;
        private IonBeamPositioning ionBeamPositioning;
        private InfraredBeamPositioning infraredBeamPositioning;
        /// <summary>
        /// Internal so other code in the assembly can reach the flip stage directly; it is assigned
        /// in InitializePositioningFunctionGroup and exposed read-only through
        /// FlipStagePositioning.
        /// </summary>
        internal IFlipStagePositioning flipStagePositioning;
        private INotchOrientationReference notchOrientationReference;

        public Rendario.Applications.SAL.Limits<Rendario.Applications.SAL.Position> RawStagePositionLimits
        {
            // Returns the static limits instead of values read from the session, so every group
            // reports the same box.
            get { return StageLimits; }
        }

        /// <summary>
        /// The base class runs first with the same arguments, then all positioners are built by the
        /// public initializer.
        /// </summary>
        public PositioningFunctionGroup(ISALConfiguration configuration, ISessionInformation sessionInfo)
            : base(configuration, sessionInfo)
        {
            InitializePositioningFunctionGroup(configuration, sessionInfo);

        }

        /// <summary>
        /// The order matters: the beam-independent object receives the three beam-specific ones,
        /// and the notch reference receives the beam-independent one. Calling this again replaces
        /// every positioner, so handlers added through StageMoved stay on the previous
        /// beam-independent instance.
        /// </summary>
        public void InitializePositioningFunctionGroup(ISALConfiguration configuration, ISessionInformation sessionInfo)

        {
            // Only the three beam-specific positioners receive these settings; the
            // beam-independent one is given the session, its path and the three beam objects.
            PositioningSettings positioningSettings = configuration.PositioningSettings;

            electronBeamPositioning = new ElectronBeamPositioning(sessionInfo, positioningSettings, ElectronBeamPositioningObjectModelName);
            ionBeamPositioning = new IonBeamPositioning(sessionInfo, positioningSettings, IonBeamPositioningObjectModelName);
            infraredBeamPositioning = new InfraredBeamPositioning(sessionInfo, positioningSettings, InfraredBeamPositioningObjectModelName);
            beamIndependentPositioning = new BeamIndependentPositioning(sessionInfo, PositioningObjectModelName,
                                                                        electronBeamPositioning, ionBeamPositioning, infraredBeamPositioning);

            // Enterprise Library policy injection builds a FlipStagePositioning from these
            // arguments and returns it behind the interface, so configured call handlers apply to
            // calls made through it.
            this.flipStagePositioning = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<FlipStagePositioning, IFlipStagePositioning>(sessionInfo, PositioningObjectModelName);

            this.notchOrientationReference = new NotchOrientationReference(sessionInfo, NotchOrientationReferenceObjectModelName, this.beamIndependentPositioning);

            // Fresh wafer objects are made on each initialization; their private setters mean only
            // this class can replace them.
            this.PartialWafer = new PartialWafer();
            this.QuarterWafer = new QuarterWafer();
        }

        // Beam type is not an object model property, so the state is saved and restored explicitly here
        private BeamType beamtype = BeamType.Electron;

        /// <summary>
        /// Maps the locally cached beam type to its positioner. Optical and any other value fall to
        /// the default and throw, so after PositioningBeam is set to Optical, every member that
        /// goes through this property throws SALException.
        /// </summary>
        private BeamPositioning CurrentBeamPositioning
        {
            get
            {
                switch (beamtype)
                {
                    case BeamType.Electron:
                        return electronBeamPositioning;
                    case BeamType.Ion:
                        return ionBeamPositioning;
                    case BeamType.Infrared:
                        return infraredBeamPositioning;
                    default:
                        throw new SALException("Not supported operation");
                }
            }
        }

        // Temporarily implement obsolete BeamType methods SAL-2373
        [Obsolete]
        public Position ConvertCoordinate(BeamType beam, CoordinateSystemType systemCoordinate, Position positionToConvert)
        {
            // Chooses the positioner from the argument rather than from the selected beam, so the
            // call leaves PositioningBeam unchanged.
            switch(beam)
            {
                case BeamType.Electron:
                    return electronBeamPositioning.ConvertCoordinate(systemCoordinate, positionToConvert);
                case BeamType.Ion:
                    return ionBeamPositioning.ConvertCoordinate(systemCoordinate, positionToConvert);
                case BeamType.Infrared:
                    return infraredBeamPositioning.ConvertCoordinate(systemCoordinate, positionToConvert);
                default:
                    throw new SALException("Not supported operation");
            }
        }
        public Position ConvertCoordinate(BeamType beam, PositioningCoordinateSystem fromCoordinate, PositioningCoordinateSystem toCoordinate, Position positionToConvert)
        {
            return positionToConvert;
        }
        public Position ConvertCoordinate(BeamType beam, PositioningCoordinateSystem toCoordinate, Position positionToConvert)
        {
            return positionToConvert;
        }

        /// <summary>
        /// These cap-probe and safe-move calls forward without the exception policy, so failures
        /// reach the caller exactly as the beam-independent object throws them.
        /// </summary>
        public void SetCapProbeMoves(bool enable)
        {
            beamIndependentPositioning.SetCapProbeMoves(enable);
        }

        public bool GetCapProbeMoves()
        {
            return beamIndependentPositioning.GetCapProbeMoves();
        }

        public void StageSafeMoves(bool enable)
        {
            beamIndependentPositioning.SetStageSafeMoves(enable);
        }

        /// <summary>
        /// Stops a stage move immediately.
        /// </summary>
        [Tag("SalInterfaceMethod")]
        public void StopMoving(bool isEmergencyStop)
        {
            // An error already typed as SALPositioningException goes through the shared policy and
            // is rethrown with throw; so its stack trace is kept. Any other exception is wrapped
            // with a message and the original as its inner exception, passed through the same
            // policy, then thrown. The bool returned by HandleException is not used, so the
            // exception is thrown whatever the policy returns.
            try
            {
                beamIndependentPositioning.StopMoving(isEmergencyStop);
            }
            catch(SALPositioningException ex)
            {
                ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                throw;
            }
            catch(Exception ex)
            {
                var ex2 = new SALPositioningException("Cannot stop stage move operation", ex);
                ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                throw ex2;
            }
        }

        /// <summary>
        /// Gets a value indicating if stage has been homed.
        /// </summary>
        /// <value><c>true</c> if homed; otherwise, <c>false</c>.</value>
        [Tag("SalInterfaceMethod")]
        public bool IsHomed
        {
            get
            {
                try
                {
                    // Each read of the property calls through to the beam-independent object;
                    // nothing is cached here.
                    return beamIndependentPositioning.IsHomed();
                }
                catch (SALPositioningException ex)
                {
                    ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                    throw;
                }
                catch(Exception ex)
                {
                    var ex2 = new SALPositioningException("Cannot determine if stage is homed", ex);
                    ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Gets the current stage position in raw coordinates.
        /// </summary>
        /// <value>The raw position.</value>
        public Position RawPosition
        {
            get
            {
                try
                {
                    // Same policy-and-wrap handling as StopMoving; the raw position is not checked
                    // against RawStagePositionLimits here.
                    return beamIndependentPositioning.GetRawPosition();
                }
                catch (SALPositioningException ex)
                {
                    ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                    throw;
                }
                catch (Exception ex)
                {
                    var ex2 = new SALPositioningException("Cannot get the position in raw coordinates", ex);
                    ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Moves stage to a specified position with raw coordinates.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="positioningMoveMode">Move mode.</param>
        /// <param name="rangeAdjustmentMode">Determines whether the whole range is available for motion.</param>
        /// <param name="precisionThreshold">Determines a precision threshold mask. Each axis will be compared to the corresponding
        /// requested position with respect to the precision threshold after the move: if the absolute difference is larger than the
        /// precision threshold, a <see cref="SALPositioningException"/> is thrown.</param>
        /// <param name="settlingTimeUsageMode">Setting time usage mode.</param>
        /// <returns>
        /// The mask of axes, which actually will have been moved.
        /// </returns>
        public StageAxisMask MoveToRawPosition(Position position, PositioningMoveMode positioningMoveMode, PositioningRangeAdjustmentMode rangeAdjustmentMode, Position precisionThreshold, PositioningSettlingTimeUsageMode settlingTimeUsageMode)
        {
            try
            {
                // Every axis of the position is moved; precisionThreshold is checked once the stage has settled.
                return beamIndependentPositioning.MoveToRawPosition(position, positioningMoveMode, rangeAdjustmentMode, precisionThreshold, settlingTimeUsageMode);
            }
            catch (SALPositioningException ex)
            {
                ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                throw;
            }
            catch (Exception ex)
            {
                var ex2 = new SALPositioningException("Cannot move stage", ex);
                ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                throw ex2;
            }
        }


        /// <summary>
        /// Initiates an procedure to detect the reference positions of all stage axes
        /// by moving the specimen stage around the x and y axis and the specimen height
        /// around the z axis.
        /// </summary>
        [Tag("SalInterfaceMethod")]
        public void HomeAllAxes()
        {
            // Same policy-and-wrap handling as StopMoving, with its own message for wrapped
            // failures.
            try
            {
                beamIndependentPositioning.HomeAllAxes();
            }
            catch (SALPositioningException ex)
            {
                ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                throw;
            }
            catch (Exception ex)
            {
                var ex2 = new SALPositioningException("Cannot home all stage axes", ex);
                ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                throw ex2;
            }
        }


        /// <summary>
        /// Returns the current position of the stage in the given coordinate system
        /// </summary>
        /// <param name="cs">The cs.</param>
        /// <returns></returns>
        [Tag("SalInterfaceMethod")]
        public Position GetPosition(PositioningCoordinateSystem cs)
        {
            // No exception policy here, so failures propagate unchanged.
            return beamIndependentPositioning.GetPosition(cs);
        }

        /// <summary>
        /// Executes a move of the specimen stage to a certain position. Since this method returns after all moves
        /// have concluded, this much matches the behavior of MoveAsync() followed by a call to WaitForStageMoveToComplete().
        /// </summary>
        /// <param name="position">Target position</param>
        /// <param name="positioningMoveMode">Defines how and whether the stage samples are moved - and in which order.</param>
        /// <param name="cs">Positioning coordinate system used</param>
        [Tag("SalInterfaceMethod")]
        public void Move(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            // StageMoveCompleted is raised only after the inner Move returns; if that call throws,
            // the event is skipped. Subscribers get a null sender and empty arguments.
            beamIndependentPositioning.Move(position, positioningMoveMode, cs);
            if (StageMoveCompleted != null)
                StageMoveCompleted(null, EventArgs.Empty);
        }

        [Tag("SalInterfaceMethod")]
        public void Move(MoveSettings moveSettings)
        {
            // Unpacks the settings into the same three values; a null moveSettings throws
            // NullReferenceException before any move starts.
            beamIndependentPositioning.Move(moveSettings.Position, moveSettings.PositioningMoveMode, moveSettings.PositioningCoordinateSystem);
            if (StageMoveCompleted != null)
                StageMoveCompleted(null, EventArgs.Empty);
        }

        [Tag("SalInterfaceMethod")]
        public void Move(BeamType beamType, Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            // The previous beam is restored whether the move returns normally or throws.
            BeamType bt = PositioningBeam;
            // If beamType is not supported, the setter throws before changing anything, so there
            // is nothing to restore and the try is never entered.
            PositioningBeam = beamType;

            try
            {
                // The nested Move raises StageMoveCompleted while the temporary beam is still
                // selected, before the previous beam is restored.
                Move(position, positioningMoveMode, cs);
            }
            finally
            {
                PositioningBeam = bt;
            }
        }

        [Tag("SalInterfaceMethod")]
        public void Move(BeamType beamType, MoveSettings moveSettings)
        {
            // Same save, switch and restore as the overload above, applied to values taken from
            // moveSettings.
            BeamType bt = PositioningBeam;
            PositioningBeam = beamType;

            try
            {
                // Calls the position overload rather than Move(MoveSettings); either way
                // StageMoveCompleted is raised once per move.
                Move(moveSettings.Position, moveSettings.PositioningMoveMode, moveSettings.PositioningCoordinateSystem);
            }
            finally
            {
                PositioningBeam = bt;
            }
        }

        public void MoveWithinImage(Point imageCoordinate)
        {
            return;
        }

        public void MoveWithinImage(BeamType beamType, Point imageCoordinate)
        {
            return;
        }

        /// <summary>
        /// Raised only by the synchronous Move overloads, always with a null sender; MoveAsync does
        /// not raise it.
        /// </summary>
        public event EventHandler StageMoveCompleted;

        /// <summary>
        /// Attention: StageMoved here means start of move, this seems to be a waffle/bug/feature?? from/of legacy.
        /// </summary>
        public event EventHandler<EventArgs<Position>> StageMoved
        {
            // Handlers are stored on the beam-independent object rather than in this class, so
            // they receive its events directly and with its sender.
            add { this.beamIndependentPositioning.StageMoved += value; }
            remove { this.beamIndependentPositioning.StageMoved -= value; }
        }


        [Tag("SalInterfaceMethod")]
        public void MoveAsync(Position position, PositioningMoveMode positioningMoveMode, PositioningCoordinateSystem cs)
        {
            // Starts the move and returns without raising StageMoveCompleted here and without the
            // exception policy.
            beamIndependentPositioning.MoveAsync(position, positioningMoveMode, cs);
        }

        public bool IsCurrentPositionInPrecisionRange(
            Position requestedPosition,
            PositioningCoordinateSystem coordinateSystem,
            Position precisionThreshold,
            out Position currentPosition)
        {
            // Uses the positioner for the selected beam; currentPosition is filled by that
            // positioner, and Optical selection throws before it is reached.
            return CurrentBeamPositioning.IsCurrentPositionInPrecisionRange(requestedPosition, coordinateSystem, precisionThreshold, out currentPosition);
        }


        [Tag("SalInterfaceMethod")]
        public void RotateCompucentric(Angle rotationAngle, PositioningMoveMode positioningMoveMode)
        {
            // Beam-specific like the precision check above, unlike TiltEucentric, which goes to
            // the beam-independent object.
            CurrentBeamPositioning.RotateCompucentric(rotationAngle, positioningMoveMode);
        }


        [Tag("SalInterfaceMethod")]
        public void TiltEucentric(Angle tiltAngle, PositioningMoveMode positioningMoveMode)
        {
            try
            {
                // Only SALPositioningException is routed through the policy; any other exception
                // propagates unwrapped and is not seen by the policy.
                beamIndependentPositioning.TiltEucentric(tiltAngle, positioningMoveMode);
            }
            catch (SALPositioningException ex)
            {
                ExceptionPolicy.HandleException(ex, "SalInterfaceExceptionPolicy");
                throw;
            }
        }

        public void SetAutoZeroBeamShift(bool enableAutoZeroBeamShift)
        {
            try
            {
                // Every exception, including SALPositioningException, is wrapped in a new
                // SALPositioningException, so a positioning error from below appears as the inner
                // exception.
                beamIndependentPositioning.SetAutoZeroBeamShift(enableAutoZeroBeamShift);
            }
            catch (Exception ex)
            {
                var ex2 = new SALPositioningException("Cannot determine if Z-FWD relink is recommended", ex);
                ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                throw ex2;
            }
        }

        public bool SetMoveWithBeamShift(bool enableMoveWithBeamShift)
        {
            try
            {
                // Returns the inner object's result unchanged; failures are wrapped the same way
                // as in SetAutoZeroBeamShift.
                return beamIndependentPositioning.SetMoveWithBeamShift(enableMoveWithBeamShift);
            }
            catch (Exception ex)
            {
                var ex2 = new SALPositioningException("Cannot determine if Z-FWD relink is recommended", ex);
                ExceptionPolicy.HandleException(ex2, "SalInterfaceExceptionPolicy");
                throw ex2;
            }
        }

        /// <summary>
        /// Returns the position of the stage when a specified beam is selected
        /// </summary>
        public Position GetPositionForSpecifiedBeam(BeamType bt, PositioningCoordinateSystem cs)
        {
            // Reads directly from the named beam's positioner without changing PositioningBeam.
            // Optical is not handled and throws SALException.
            switch(bt)
            {
                case BeamType.Electron :
                    return electronBeamPositioning.GetPosition(cs);
                case BeamType.Ion:
                    return ionBeamPositioning.GetPosition(cs);
                case BeamType.Infrared:
                    return infraredBeamPositioning.GetPosition(cs);
                default:
                    throw new SALException("Not supported operation");
            }
        }

        /// <summary>
        /// Gets the current of the stage.
        /// </summary>
        public Current StageCurrent
        {
            get
            {
                // Builds a new Current around the raw value from the beam-independent object on
                // every read.
                return new Current(beamIndependentPositioning.GetStageCurrent());
            }
        }

        public void ResetBeamShift(bool compensate)
        {
            // Forwards without the exception policy.
            beamIndependentPositioning.ResetBeamShift(compensate);
        }

        /// <summary>
        /// Both are read from the beam-independent object on each access, so they follow it if the
        /// initializer replaces it.
        /// </summary>
        public IBeamTravel BeamTravel { get { return beamIndependentPositioning.BeamTravel; } }
        public ISightPositioning SightPositioning { get { return beamIndependentPositioning.SightPositioning; } }
        
        public IFlipStagePositioning FlipStagePositioning { get { return this.flipStagePositioning; } }

        public BeamType PositioningBeam
        {
            // The getter reads the beam-independent object, while CurrentBeamPositioning reads the
            // local field. They agree once the setter has run, and the local field starts as
            // Electron.
            get { return beamIndependentPositioning.Beamtype; }
            set
            {
                // Each supported case writes the same value through. Optical is accepted here even
                // though CurrentBeamPositioning and the BeamType-keyed overloads reject it, and
                // any other value throws before anything changes.
                switch (value)
                {
                    case BeamType.Electron:
                        {
                            beamIndependentPositioning.Beamtype = BeamType.Electron;
                            break;
                        }
                    case BeamType.Ion:
                        {
                            beamIndependentPositioning.Beamtype = BeamType.Ion;
                            break;
                        }
                    case BeamType.Infrared:
                        {
                            beamIndependentPositioning.Beamtype = BeamType.Infrared;
                            break;
                        }
                    case BeamType.Optical:
                        {
                            beamIndependentPositioning.Beamtype = BeamType.Optical;
                            break;
                        }
                    default:
                        throw new SALException("Beam Type = " + value + "is not supported.");
                }

                // Copies back from the inner object, so the local field holds whatever that object
                // kept after the assignment.
                this.beamtype = beamIndependentPositioning.Beamtype;
            }
        }

        /// <summary>
        /// One options object per group, created by the field initializer before the constructor
        /// body runs.
        /// </summary>
        private readonly IPositioningOptions positioningOptions = new PositioningOptions();

        public IPositioningOptions PositioningOptions
        {
            get { return positioningOptions; }
        }

        [Tag("SalInterfaceMethod")]
        public INotchOrientationReference NotchOrientationReference
        {
            get { return notchOrientationReference; }
        }

        [Tag("SalInterfaceMethod")]
        public Angle SampleOrientation
        {
            get
            {
                // Stage rotation is read in the StageAtHolderReference system.
                Angle stageAngle = beamIndependentPositioning.GetPosition(PositioningCoordinateSystem.StageAtHolderReference).R;

                Angle waferNotchAngle = NotchOrientationReference.ActualValue;

                // The angles are added before normalizing, for example 350 degrees of stage
                // rotation plus a 30 degree notch angle gives 380 degrees.
                Angle sampleOrientation = stageAngle + waferNotchAngle;

                // Converted to degrees and normalized, so the 380 degree example comes back as 20
                // degrees.
                return new Angle(NormalizeAngle(sampleOrientation.GetValue(AngleUnit.Degree)), AngleUnit.Degree);
            }
        }

        /// <summary> New partial wafer, moved from stage functions </summary>
        public IPartialWafer2 PartialWafer { get; private set; }

        private double NormalizeAngle(double angle)
        {
            // The C# remainder keeps the sign of the dividend, so -370 % 360 is -10, and adding
            // 360 gives 350; exactly 360 becomes 0.
            angle %= 360;
            if (angle < 0) angle += 360;
            return angle;
        }

        /// <summary>
        /// Gets the quarter wafer object
        /// </summary>
        [Obsolete]
        public IQuarterWafer QuarterWafer { get; private set; }
    }

    /// <summary>
    /// The base constructor has finished by the time the probe is built, so all base positioners
    /// already exist. The probe receives this group.
    /// </summary>
    public class PositioningFunctionGroupCapProbe : PositioningFunctionGroup, IHeightProbe
    {
        private readonly ICapProbePositioning capProbe;

        public PositioningFunctionGroupCapProbe(ISALConfiguration configuration, ISessionInformation sessionInfo)
            : base(configuration, sessionInfo)
        {
            // Created through policy injection like the flip stage, using the shared object model
            // path.
            this.capProbe = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<CapProbePositioning, ICapProbePositioning>(sessionInfo, PositioningObjectModelName, this);
        }

        /// <summary>
        /// Gets the cap-probe-positioning
        /// </summary>
        public ICapProbePositioning CapProbe { get { return capProbe; } }
    }

    /// <summary>
    /// Holds one in-memory flag. Every other member builds a new wrapper on each read with a null
    /// first argument, so two reads never return the same instance.
    /// </summary>
    public class PositioningOptions : IPositioningOptions
    {
        private bool isZPosLinkedToFreeWorkingDistance;

        /// <summary>
        /// Internal so only this assembly can create instances; the group makes one in its field
        /// initializer.
        /// </summary>
        internal PositioningOptions()
        {
        }

        [Tag("SalInterfaceMethod")]
        public IStageIsInTouchAlarm StageIsInTouchAlarm
        {
            // A new alarm wrapper is built on every read; any state set on it is not kept here.
            get { return new StageIsInTouchAlarm(null, "StageIsInTouchAlarm"); }
        }

        [Tag("SalInterfaceMethod")]
        public IAutoZeroBeamShift AutoZeroBeamShift
        {
            get { return new AutoZeroBeamShift(null, "AutoZeroBeamShift"); }
        }

        [Tag("SalInterfaceMethod")]
        /// Deprecated, always returns false:
        public bool IsRelinkZPosToFreeWorkingDistanceRecommended
        {
            get
            {
                return false;
            }
        }

        [Tag("SalInterfaceMethod")]
        public bool IsZPosLinkedToFreeWorkingDistance
        {
            // Starts false; only LinkZPosToFreeWorkingDistance and UnlinkZPosToFreeWorkingDistance
            // change it, and nothing here sends it to the instrument.
            get { return isZPosLinkedToFreeWorkingDistance; }
        }

        [Tag("SalInterfaceMethod")]
        public void LinkZPosToFreeWorkingDistance()
        {
            // Repeated calls leave the flag true; no check or notification happens.
            isZPosLinkedToFreeWorkingDistance = true;
        }

        [Tag("SalInterfaceMethod")]
        public IMoveWithBeamShift MoveWithBeamShift
        {
            get { return new MoveWithBeamShift(null, "MoveWithBeamShift"); }
        }

        [Tag("SalInterfaceMethod")]
        public ISafeStageMoves SafeStageMoves
        {
            get { return new SafeStageMoves(null, "SafeStageMoves"); }
        }

        [Tag("SalInterfaceMethod")]
        public void UnlinkZPosToFreeWorkingDistance()
        {
            isZPosLinkedToFreeWorkingDistance = false;
        }

        /// <summary>
        /// Gets the locked stage axes.
        /// </summary>
        /// <value>The locked stage axes.</value>
        [Tag("SalInterfaceMethod")]
        public ILockedAxes LockedAxes
        {
            // LockedAxes, NotHomedAxes and UnavailableAxes pass StageAxisMask.None explicitly.
            get { return new StageAxesParameter(null, "LockedAxes", StageAxisMask.None); }
        }

        /// <summary>
        /// Gets the not homed stage axes.
        /// </summary>
        /// <value>The not homed stage axes.</value>
        [Tag("SalInterfaceMethod")]
        public INotHomedAxes NotHomedAxes
        {
            get { return new StageAxesParameter(null, "NotHomedAxes", StageAxisMask.None); }
        }

        /// <summary>
        /// Gets the readable stage axes.
        /// </summary>
        /// <value>The readable stage axes.</value>
        [Tag("SalInterfaceMethod")]
        public IReadableAxes ReadableAxes
        {
            // ReadableAxes and WritableAxes use the constructor without the mask argument that the
            // other three pass.
            get { return new StageAxesParameter(null, "ReadableAxes"); }
        }

        /// <summary>
        /// Gets the unavailable stage axes.
        /// </summary>
        /// <value>Unavailable stage axes.</value>
        [Tag("SalInterfaceMethod")]
        public IUnavailableAxes UnavailableAxes
        {
            get { return new StageAxesParameter(null, "UnavailableAxes", StageAxisMask.None); }
        }

        /// <summary>
        /// Gets the writable stage axes.
        /// </summary>
        /// <value>The writable stage axes.</value>
        [Tag("SalInterfaceMethod")]
        public IWritableAxes WritableAxes
        {
            get { return new StageAxesParameter(null, "WritableAxes"); }
        }
    }

    /// <summary>
    /// IPartialWafer2 implementation
    /// </summary>
    public class PartialWafer : IPartialWafer2, IIsAvailable
    {
        /// <summary>
        /// All three offsets start at a zero Length.
        /// </summary>
        public PartialWafer()
        {
            PartialWaferSpecimenOffsetX = new Length(0);
            PartialWaferSpecimenOffsetY = new Length(0);
            PartialWaferSpecimenOffsetZ = new Length(0);

            // initialize to some default (real wafer shape, 300 mm)
            WaferType = new SiliconWaferType(WaferShape.Real, 300);
        }

        [Tag("SalInterfaceMethod")]
        public bool IsAvailable { get { return false; } }

        public event EventHandler<EventArgs<SiliconWaferType>> WaferTypeChanged;

        protected void OnWaferTypeChanged(SiliconWaferType value)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot turn into a call on null.
            var handler = this.WaferTypeChanged;
            if (handler != null)
            {
                handler(this, new EventArgs<SiliconWaferType>(value));
            }
        }

        /// <summary>
        /// Backing field for WaferType; it is first assigned by the constructor through the
        /// property setter.
        /// </summary>
        private SiliconWaferType waferType;

        [Tag("SalInterfaceMethod")]
        public SiliconWaferType WaferType
        {
            // Setting WaferType raises WaferTypeChanged with the new type.
            get { return waferType; }
            // Raises the event even when the new value equals the old one. During construction no
            // handler can be attached yet, so that first raise notifies nobody.
            set { waferType = value; OnWaferTypeChanged(value); }
        }

        [Tag("SalInterfaceMethod")]
        public PartialCircleGeometry PartialWaferGeometry { get; set; }


        /// <summary>
        /// Gets or sets the partial wafer sample offset x.
        /// </summary>
        /// <value>The partial wafer sample offset x.</value>
        public Length PartialWaferSpecimenOffsetX { get; set; }

        /// <summary>
        /// Gets or sets the partial wafer sample offset y.
        /// </summary>
        public Length PartialWaferSpecimenOffsetY { get; set; }

        /// <summary>
        /// Gets or sets the partial wafer sample offset z.
        /// </summary>
        /// <value>The partial wafer sample offset Z.</value>
        public Length PartialWaferSpecimenOffsetZ { get; set; }
    }
}
