/*
 * Tests each job of the positioning function group through its public members, as the host creates
 * it. Tests that read positions first set the process-wide raw position, then act and assert in
 * millimetres and degrees. The expected numbers share one model: raw systems report the raw
 * position, and the other systems subtract the current beam's home from it. The numbers put the
 * electron beam's home at zero, the ion beam's at Z 15 mm and the infrared beam's at (15, 15, 20)
 * mm. Timed tests use a Stopwatch, with a lower bound just under the expected wait to allow for
 * timer jitter and a wide upper bound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Common.Types;
using Xunit;

namespace Rendario.Applications.SAL.Positioning.Tests
{
    /// <summary>
    /// One test for each job of the positioning, through the function group as the host creates it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_CreatesEveryPartOnTheElectronBeamWithTheRawPositionAtZero()
        {
            var group = Host.Start();

            // A new group selects the electron beam until a test sets PositioningBeam.
            Assert.Equal(BeamType.Electron, group.PositioningBeam);
            // Only these three beams are checked. The optical beam used in the failing moves below
            // is not among them.
            foreach (var beam in new[] { BeamType.Electron, BeamType.Ion, BeamType.Infrared })
            {
                Assert.NotNull(group.GetPositionForSpecifiedBeam(beam, PositioningCoordinateSystem.Raw));
            }
            Assert.NotNull(group.BeamTravel);
            Assert.NotNull(group.SightPositioning);
            Assert.NotNull(group.FlipStagePositioning.QuickFlip);
            Assert.NotNull(group.NotchOrientationReference);
            Assert.NotNull(group.PartialWafer);
#pragma warning disable 612
            Assert.NotNull(group.QuarterWafer);
#pragma warning restore 612
            Assert.NotNull(group.CapProbe);

            // Other tests move the shared raw position, so a new application domain starts afresh.
            var domain = AppDomain.CreateDomain("Start", null, AppDomain.CurrentDomain.SetupInformation);
            // The domain is unloaded in finally, so a failed assertion does not leave it loaded
            // for the tests that follow.
            try
            {
                // CreateInstanceAndUnwrap builds FreshStart inside the new domain and returns a
                // proxy, because FreshStart derives from MarshalByRefObject. Its methods run
                // there, on that domain's own static raw position.
                var start = (FreshStart)domain.CreateInstanceAndUnwrap(typeof(FreshStart).Assembly.FullName, typeof(FreshStart).FullName);
                // Five zeros: X, Y, Z in metres and R, AT in radians all start at zero in a domain
                // where no test has moved anything.
                Assert.Equal(new double[5], start.RawPosition());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Must be public and a MarshalByRefObject so that the other domain can create it and be
        /// called through a proxy.
        /// </summary>
        public class FreshStart : MarshalByRefObject
        {
            public double[] RawPosition()
            {
                Position raw = Host.Start().RawPosition;
                // Returns plain doubles rather than the Position, because a double array crosses
                // the domain boundary by value.
                return new[] { (double)raw.X, (double)raw.Y, (double)raw.Z, (double)raw.R, (double)raw.AT };
            }
        }

        [Fact]
        public void GetPosition_GivesRawInRawSystemsAndRawLessTheBeamHomeInOthers()
        {
            var group = Host.Start();
            // Raw position (1, 2, 30) mm with R 45 degrees. AT is left at its default of 0.
            Host.SetRaw(1, 2, 30, 45);
            group.PositioningBeam = BeamType.Ion;

            // In a raw system the selected ion beam does not matter, so the raw values come back
            // unchanged.
            Host.AssertAt(group.GetPosition(PositioningCoordinateSystem.Raw), 1, 2, 30, 45);
            // The Normal system subtracts the ion beam's home: Z is 30 − 15 = 15. X, Y and the
            // angles stay as they are.
            Host.AssertAt(group.GetPosition(PositioningCoordinateSystem.Normal), 1, 2, 15, 45);
            Host.AssertAt(group.RawPosition, 1, 2, 30, 45);
            // With the infrared beam named explicitly, the home (15, 15, 20) is subtracted: (1 −
            // 15, 2 − 15, 30 − 20) = (−14, −13, 10).
            Host.AssertAt(group.GetPositionForSpecifiedBeam(BeamType.Infrared, PositioningCoordinateSystem.Stage), -14, -13, 10, 45);
            // Asking for another beam's position leaves the selected beam as it was.
            Assert.Equal(BeamType.Ion, group.PositioningBeam);
        }

        [Fact]
        public void Move_ReachesTheTargetThenReportsTheRawPositionAndTheCompletion()
        {
            var group = Host.Start();
            Host.SetRaw(0, 0, 0);
            var events = new List<string>();
            Position moved = null;
            // StageMoved carries a position, and the assertions on `moved` show that it is the raw
            // position after the move.
            group.StageMoved += (sender, e) => { events.Add("StageMoved"); moved = e.Value; };
            group.StageMoveCompleted += (sender, e) => events.Add("StageMoveCompleted");

            // The electron beam's home is zero, so Stage X 2, Z 5 lands at raw (2, 0, 5).
            group.Move(new Position { X = Host.Mm(2), Z = Host.Mm(5) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Stage);
            Host.AssertAt(moved, 2, 0, 5);
            // A relative move of Y by 1 mm keeps the other axes, giving (2, 1, 5).
            group.Move(new MoveSettings
                {
                    Position = new Position { Y = Host.Mm(1) },
                    PositioningMoveMode = PositioningMoveMode.Relative,
                    PositioningCoordinateSystem = PositioningCoordinateSystem.Stage
                });

            Host.AssertAt(group.RawPosition, 2, 1, 5);
            Host.AssertAt(moved, 2, 1, 5);
            // Each Move raises StageMoved and then StageMoveCompleted, before the next move
            // starts. This shows that Move returns only after both events.
            Assert.Equal(new[] { "StageMoved", "StageMoveCompleted", "StageMoved", "StageMoveCompleted" }, events);
        }

        [Fact]
        public void MoveAsync_ReachesThePositionThatMoveWouldReach()
        {
            var group = Host.Start();
            Host.SetRaw(1, 1, 1);
            group.PositioningBeam = BeamType.Ion;

            // The assertion follows straight after the call with no wait, so the target must
            // already be reached when MoveAsync returns.
            group.MoveAsync(new Position { X = Host.Mm(2), Z = Host.Mm(3) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Normal);

            // X is 2. Z is 3 in Normal plus the ion beam's 15 mm, so 18. Y, which the target
            // leaves unset, is expected at 0 rather than its earlier 1.
            Host.AssertAt(group.RawPosition, 2, 0, 18);
        }

        [Fact]
        public void MoveWithABeam_MovesWithThatBeamAndRestoresTheSelectedOne()
        {
            var group = Host.Start();
            Host.SetRaw(0, 0, 0);
            group.PositioningBeam = BeamType.Infrared;

            // Moves with the ion beam although infrared is selected: Normal Z 1 + 15 = raw Z 16.
            group.Move(BeamType.Ion, new Position { Z = Host.Mm(1) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Normal);
            Host.AssertAt(group.RawPosition, 0, 0, 16);
            group.Move(BeamType.Electron, new MoveSettings
                {
                    Position = new Position { X = Host.Mm(3) },
                    PositioningMoveMode = PositioningMoveMode.Absolute,
                    PositioningCoordinateSystem = PositioningCoordinateSystem.Stage
                });

            // An absolute Stage move with the electron beam, whose home is zero, expects raw (3,
            // 0, 0). The earlier Z of 16 is not kept.
            Host.AssertAt(group.RawPosition, 3, 0, 0);
            // The selected beam is restored after each move with a named beam.
            Assert.Equal(BeamType.Infrared, group.PositioningBeam);

            // A move that fails restores the selected beam as well.
            Assert.Throws<SALException>(() => group.Move(BeamType.Optical, new Position { X = Host.Mm(1) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Raw));
            // The beam is checked after each throwing overload, for both the Position and the
            // MoveSettings forms.
            Assert.Equal(BeamType.Infrared, group.PositioningBeam);
            Assert.Throws<SALException>(() => group.Move(BeamType.Optical, new MoveSettings { Position = new Position { X = Host.Mm(1) } }));
            Assert.Equal(BeamType.Infrared, group.PositioningBeam);
        }

        [Fact]
        public void MoveToRawPosition_MovesAndWaitsTheStabilizeDelayOfTheSettingsGivenAtStart()
        {
            // Stabilize delay of 0.3 s, read when the group is constructed.
            var configuration = Host.Configuration(0.3);
            var group = new PositioningFunctionGroupCapProbe(configuration, null);
            // The beams keep a copy of the settings, so a later change does not reach them.
            configuration.PositioningSettings.MotionStabilizeDelayTime = 60;
            Host.SetRaw(1, 1, 1);

            var watch = Stopwatch.StartNew();
            // The range adjustment, the threshold and the settling-time mode are passed as
            // defaults and an empty position. The test checks only the move and the wait.
            group.MoveToRawPosition(new Position { X = Host.Mm(4) }, PositioningMoveMode.Absolute,
                                    default(PositioningRangeAdjustmentMode), Position.Empty, default(PositioningSettlingTimeUsageMode));

            // At least about 0.3 s must pass. If the later 60 s value had reached the beams, the
            // call would take a minute and exceed the 30 s bound.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0.29, 30);
            // MoveToRawPosition changes only the given axis: X goes to 4 and the earlier Y and Z
            // of 1 stay.
            Host.AssertAt(group.RawPosition, 4, 1, 1);
        }

        [Fact]
        public void PrecisionRange_HoldsWhenTheThresholdAxesOfTheCurrentBeamAreWithinIt()
        {
            var group = Host.Start();
            Host.SetRaw(10, 5, 16);
            group.PositioningBeam = BeamType.Ion;
            // The threshold sets only X, so only X is compared. The target's Y of 99 is ignored.
            var threshold = new Position { X = Host.Mm(0.005) };
            Position current;

            // Current Normal X is 10 and the target is 10.004. The difference of 0.004 mm is
            // within 0.005, so the result is true.
            Assert.True(group.IsCurrentPositionInPrecisionRange(new Position { X = Host.Mm(10.004), Y = Host.Mm(99) },
                                                                 PositioningCoordinateSystem.Normal, threshold, out current));
            // The out parameter is the current position in the asked system: raw Z 16 less the ion
            // home 15 gives 1.
            Host.AssertAt(current, 10, 5, 1);
            // Here the difference is 10 − 9.994 = 0.006 mm, beyond 0.005, so the result is false.
            Assert.False(group.IsCurrentPositionInPrecisionRange(new Position { X = Host.Mm(9.994) },
                                                                  PositioningCoordinateSystem.Normal, threshold, out current));
        }

        [Fact]
        public void NotchOrientationReference_OverrideClearAndARotationRaiseTheChange()
        {
            var group = Host.Start();
            Host.SetRaw(0, 0, 0);
            var notch = group.NotchOrientationReference;
            var changes = new List<double>();
            notch.ActualValueChanged += (sender, e) => changes.Add(Math.Round(e.Value.GetValue(AngleUnit.Degree), 6));

            Assert.Equal(0, notch.ActualValue.GetValue(AngleUnit.Degree), 6);
            notch.OverrideNotchOrientationReference(Host.Deg(90));
            // Overriding with the same value a second time raises no further change, as the single
            // 90 in the expected list shows.
            notch.OverrideNotchOrientationReference(Host.Deg(90));
            Assert.True(notch.IsNotchOrientationReferenceOverridden);
            Assert.Equal(90, notch.ActualValue.GetValue(AngleUnit.Degree), 6);
            notch.ClearOverriddenNotchOrientationReference();
            Assert.False(notch.IsNotchOrientationReferenceOverridden);
            // A stage rotation raises the change again, carrying the current reference of 0.
            group.Move(new Position { R = Host.Deg(10) }, PositioningMoveMode.Relative, PositioningCoordinateSystem.Stage);

            // One entry each: the override to 90, the clear back to 0 and the rotation, with its
            // value 0.
            Assert.Equal(new[] { 90.0, 0.0, 0.0 }, changes);
        }

        [Fact]
        public void SampleOrientation_IsTheStageRotationPlusTheNotchWithinOneTurn()
        {
            var group = Host.Start();
            Host.SetRaw(0, 0, 0, 300);

            group.NotchOrientationReference.OverrideNotchOrientationReference(Host.Deg(90));

            // Stage rotation 300 plus notch 90 is 390 degrees, reduced by one turn to 30.
            Assert.Equal(30, group.SampleOrientation.GetValue(AngleUnit.Degree), 6);
        }

        [Fact]
        public void BeamTravel_PutsTheStageUnderTheBeamAfterItsWait()
        {
            var travel = Host.Start().BeamTravel;
            BeamType? announced = null;
            travel.SightBeamChanged += (sender, e) => announced = e.BeamType;
            Assert.Equal(BeamType.Electron, travel.StageIsUnderWhichBeam());

            var watch = Stopwatch.StartNew();
            travel.MoveStageToUnderBeam(BeamType.Ion);

            // MoveStageToUnderBeam returns only after a wait of about five seconds. The bound 4.9
            // leaves room for timer jitter.
            Assert.InRange(watch.Elapsed.TotalSeconds, 4.9, 60);
            Assert.Equal(BeamType.Ion, travel.StageIsUnderWhichBeam());
            // SightBeamChanged is raised during the call, so `announced` is set by the time the
            // call returns.
            Assert.Equal(BeamType.Ion, announced);
        }

        [Fact]
        public void SightPositioning_MovesToANewPositionAndIgnoresTheCurrentOne()
        {
            var sight = Host.Start().SightPositioning;
            var announced = new List<SightPosition>();
            sight.CurrentSightPositionChanged += (sender, e) => announced.Add(e.CurrentSightPosition);
            Assert.Equal(SightPosition.Home, sight.GetCurrentSightPosition());

            var watch = Stopwatch.StartNew();
            sight.MoveStageToSightPosition(SightPosition.Exchange);
            // A move to a new sight position takes about five seconds, like the beam travel.
            Assert.InRange(watch.Elapsed.TotalSeconds, 4.9, 60);
            watch.Restart();
            sight.MoveStageToSightPosition(SightPosition.Exchange);

            // Asking for the position the stage already holds returns at once and announces
            // nothing.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 1);
            Assert.Equal(SightPosition.Exchange, sight.GetCurrentSightPosition());
            // Exactly one announcement, from the first move only.
            Assert.Equal(SightPosition.Exchange, Assert.Single(announced));
        }

        [Fact]
        public void FlipStage_StartsOnStemTakesEdsAndReportsAllAxes()
        {
            var flipStage = Host.Start().FlipStagePositioning;
            var stage = flipStage.Stage;
            Assert.Equal(StageType.Stem, stage.ActiveStage);

            // The second argument, moveToCenter, is false. The test checks only the switch of
            // stage type.
            stage.SetActiveStage(StageType.Eds, false);
            Assert.Equal(StageType.Eds, stage.ActiveStage);
            stage.ActiveStage = StageType.Stem;
            Assert.Equal(StageType.Stem, stage.ActiveStage);

            // IFlipStagePositioning does not declare IsAvailable, so the object is cast to
            // IIsAvailable. The cast throws if the object does not implement it.
            Assert.True(((IIsAvailable)flipStage).IsAvailable);
            var axes = new IActualValue<StageAxisMask>[]
                {
                    flipStage.FlipStageLockedAxes, flipStage.FlipStageNotHomedAxes, flipStage.FlipStageReadableAxes,
                    flipStage.FlipStageUnavailableAxes, flipStage.FlipStageWriteableAxes
                };
            // AllAxes holds the six axis flags X, Y, Z, R, AT and BT. It does not include the
            // state and condition flags above them.
            Assert.All(axes, parameter => Assert.Equal(StageAxisMask.AllAxes, parameter.ActualValue));
        }

        [Fact]
        public void QuickFlip_FlipsEachHolderOnItsOwn()
        {
            var quickFlip = Host.Start().FlipStagePositioning.QuickFlip;
            var left = quickFlip.LeftHolder;
            // Each holder starts able to flip vertically but not horizontally.
            Assert.True(left.FlipVertical.IsStartable);
            Assert.False(left.FlipHorizontal.IsStartable);

            // After a vertical flip, only the horizontal flip can start. Starting one movement
            // toggles which of the two is startable.
            left.FlipVertical.Start();

            Assert.True(left.FlipHorizontal.IsStartable);
            Assert.False(left.FlipVertical.IsStartable);
            // The right holder keeps its own state and is unaffected by the left holder's flip.
            Assert.True(quickFlip.RightHolder.FlipVertical.IsStartable);
        }

        [Fact]
        public void CapProbe_IsAvailableAndControllableAndTheGroupKeepsItsMovesFlag()
        {
            var group = Host.Start();
            // The group is assigned to IHeightProbe without a cast, so the group itself implements
            // that interface.
            IHeightProbe heightProbe = group;
            var capProbe = heightProbe.CapProbe;

            Assert.True(capProbe.IsAvailable);
            Assert.True(capProbe.IsControllable);
            // The required stage tilt range runs from −359 to 359 degrees.
            Assert.Equal(-359, capProbe.CapProbeRequiredStageTiltMinRange.GetValue(AngleUnit.Degree), 6);
            Assert.Equal(359, capProbe.CapProbeRequiredStageTiltMaxRange.GetValue(AngleUnit.Degree), 6);
            // MovesEnabled is an object-model object, and the test pins the name that it is
            // created with.
            Assert.Equal("Instrument.Positioning.Options.PosCapProbeMovesEnabled", ((ObjectModelObject)capProbe.MovesEnabled).ObjectName);
            // Each value set is read back by GetCapProbeMoves, in both directions.
            group.SetCapProbeMoves(true);
            Assert.True(group.GetCapProbeMoves());
            group.SetCapProbeMoves(false);
            Assert.False(group.GetCapProbeMoves());
        }

        [Fact]
        public void PositioningOptions_LinkAndUnlinkZAndReportTheAxes()
        {
            var options = Host.Start().PositioningOptions;

            options.LinkZPosToFreeWorkingDistance();
            Assert.True(options.IsZPosLinkedToFreeWorkingDistance);
            options.UnlinkZPosToFreeWorkingDistance();
            Assert.False(options.IsZPosLinkedToFreeWorkingDistance);
            // After the unlink, a relink is not recommended.
            Assert.False(options.IsRelinkZPosToFreeWorkingDistanceRecommended);

            // With no axis locked, unhomed or unavailable, every axis reads as readable and
            // writable.
            Assert.Equal(StageAxisMask.None, options.LockedAxes.ActualValue);
            Assert.Equal(StageAxisMask.None, options.NotHomedAxes.ActualValue);
            Assert.Equal(StageAxisMask.None, options.UnavailableAxes.ActualValue);
            Assert.Equal(StageAxisMask.AllAxes, options.ReadableAxes.ActualValue);
            Assert.Equal(StageAxisMask.AllAxes, options.WritableAxes.ActualValue);
            Assert.NotNull(options.StageIsInTouchAlarm);
            Assert.NotNull(options.AutoZeroBeamShift);
            Assert.NotNull(options.MoveWithBeamShift);
            Assert.NotNull(options.SafeStageMoves);
        }

        [Fact]
        public void StageState_AnswersAsWrittenAndTheOfflineControlsLeaveTheStage()
        {
            var group = Host.Start();
            Host.SetRaw(1, 2, 3, 4, 5);

            Assert.True(group.IsHomed);
            // The stage current is reported as a fixed 1000.
            Assert.Equal(1000d, (double)group.StageCurrent);
            // SetMoveWithBeamShift returns the value it was given.
            Assert.True(group.SetMoveWithBeamShift(true));
            Assert.False(group.SetMoveWithBeamShift(false));
            var limits = group.RawStagePositionLimits;
            // The minimum X and Y are −0.055 m, that is −55 mm. Z starts at 0. AT is compared as a
            // double, in radians, against 0.
            Assert.Equal(new[] { -0.055, -0.055, 0, 0 }, new[] { (double)limits.Min.X, (double)limits.Min.Y, (double)limits.Min.Z, (double)limits.Min.AT });
            // The maximum Z is 0.02 m, that is 20 mm. The maximum AT is read in degrees and is
            // 360.
            Assert.Equal(new[] { 0.055, 0.055, 0.02, 360 }, new[] { (double)limits.Max.X, (double)limits.Max.Y, (double)limits.Max.Z, limits.Max.AT.GetValue(AngleUnit.Degree) });

            group.HomeAllAxes();
            group.StopMoving(true);
            group.TiltEucentric(Host.Deg(5), PositioningMoveMode.Relative);
            group.RotateCompucentric(Host.Deg(5), PositioningMoveMode.Relative);
            group.ResetBeamShift(true);
            group.SetAutoZeroBeamShift(true);
            group.MoveWithinImage(new Point(1, 1));
            group.MoveWithinImage(BeamType.Ion, new Point(1, 1));
            group.StageSafeMoves(true);
            // None of these controls moves the stage: the raw position set above stays at (1, 2,
            // 3) mm, 4 and 5 degrees.
            Host.AssertAt(group.RawPosition, 1, 2, 3, 4, 5);

            var position = new Position { X = Host.Mm(1) };
            // These overloads return the very object passed in, not a converted copy.
            Assert.Same(position, group.ConvertCoordinate(BeamType.Ion, PositioningCoordinateSystem.Raw, PositioningCoordinateSystem.Stage, position));
            Assert.Same(position, group.ConvertCoordinate(BeamType.Ion, PositioningCoordinateSystem.Stage, position));
        }

        [Fact]
        public void Wafers_AreNotAvailable()
        {
            var group = Host.Start();
            var partialWafer = group.PartialWafer;
#pragma warning disable 612
            var quarterWafer = group.QuarterWafer;
#pragma warning restore 612

            Assert.False(((IIsAvailable)partialWafer).IsAvailable);
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[]
                {
                    (double)partialWafer.PartialWaferSpecimenOffsetX, (double)partialWafer.PartialWaferSpecimenOffsetY,
                    (double)partialWafer.PartialWaferSpecimenOffsetZ
                });
            // The partial wafer starts as a 300 mm wafer of the Real shape.
            Assert.Equal(WaferShape.Real, partialWafer.WaferType.Shape);
            Assert.Equal(300, partialWafer.WaferType.Diameter);
            Assert.False(((IIsAvailable)quarterWafer).IsAvailable);
            Assert.Equal(WaferType.Undefined, quarterWafer.WaferType);
            // The quarter wafer has no geometry.
            Assert.Null(quarterWafer.QuarterWaferGeometry);

            var raised = new List<SiliconWaferType>();
            partialWafer.WaferTypeChanged += (sender, e) => raised.Add(e.Value);
            var waferType = new SiliconWaferType(WaferShape.Real, 200);
            partialWafer.WaferType = waferType;
            // Setting WaferType raises WaferTypeChanged once, carrying the same instance that was
            // set.
            Assert.Same(waferType, Assert.Single(raised));
        }

        [Fact]
        public void ConvertCoordinate_GoesThroughTheBeam()
        {
            var group = Host.Start();
            // A raw position of (20, 15, 20) mm with both angles at zero.
            var raw = new Position(Host.Mm(20), Host.Mm(15), Host.Mm(20), Host.Deg(0), Host.Deg(0));
#pragma warning disable 612
            // Infrared, from raw coordinates: (20, 15, 20) less the infrared home (15, 15, 20)
            // gives (5, 0, 0).
            Host.AssertAt(group.ConvertCoordinate(BeamType.Infrared, CoordinateSystemType.RawCoordinates, raw), 5, 0, 0);
            // Ion, to the Stage system: only Z changes, 20 − 15 = 5.
            Host.AssertAt(group.ConvertCoordinate(BeamType.Ion, CoordinateSystemType.Stage, raw), 20, 15, 5);
            // For the electron beam, this overload with the Stage system throws
            // ArgumentOutOfRangeException rather than returning a position.
            Assert.Throws<ArgumentOutOfRangeException>(() => group.ConvertCoordinate(BeamType.Electron, CoordinateSystemType.Stage, raw));
#pragma warning restore 612
        }
    }
}
