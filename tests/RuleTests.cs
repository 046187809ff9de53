/*
 * Checks how the positioning function group converts and applies moves, which beams and requests
 * it refuses, and how flip-stage parts reject bad input, on an instrument started by Host.Start in
 * each test. Each test sets a raw position through Host and acts on the group or one of its
 * sub-objects. It then checks the resulting raw position, or checks that an exception left the
 * state unchanged.
 */
using System;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common.Metadata;
using Xunit;

namespace Rendario.Applications.SAL.Positioning.Tests
{
    /// <summary>
    /// The rules, branches and refusals that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Each row gives a beam's home offset, and an absolute stage-system move lands at home
        /// plus target: for Infrared, X = 15 + 4 = 19, Y = 15, Z = 20.
        /// </summary>
        [Theory]
        [InlineData(BeamType.Electron, PositioningCoordinateSystem.Stage, 0, 0, 0)]
        [InlineData(BeamType.Ion, PositioningCoordinateSystem.Normal, 0, 0, 15)]
        [InlineData(BeamType.Infrared, PositioningCoordinateSystem.Stage, 15, 15, 20)]
        public void AbsoluteMoves_AddTheBeamHomeInStageSystemsAndKeepUnsetAxesInRawOnes(
            BeamType beam, PositioningCoordinateSystem stageSystem, double homeX, double homeY, double homeZ)
        {
            var group = Host.Start();
            group.PositioningBeam = beam;
            Host.SetRaw(1, 2, 3);

            // Unset Y and Z go to the home values instead of keeping raw 2 and 3, so reading the
            // stage system afterwards gives 4, 0, 0.
            group.Move(new Position { X = Host.Mm(4) }, PositioningMoveMode.Absolute, stageSystem);
            Host.AssertAt(group.RawPosition, homeX + 4, homeY, homeZ);
            Host.AssertAt(group.GetPosition(stageSystem), 4, 0, 0);

            // A raw absolute move changes only Y, and X and Z stay where the previous move put
            // them.
            group.Move(new Position { Y = Host.Mm(7) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Raw);
            Host.AssertAt(group.RawPosition, homeX + 4, 7, homeZ);
        }

        [Theory]
        [InlineData(BeamType.Electron)]
        [InlineData(BeamType.Ion)]
        [InlineData(BeamType.Infrared)]
        public void RelativeMoves_AddToTheRawPositionInAnySystem(BeamType beam)
        {
            var group = Host.Start();
            group.PositioningBeam = beam;
            Host.SetRaw(1, 2, 3);

            // Relative X = 1 and R = 10 degrees are added to raw 1, 2, 3 whatever the beam or
            // system, giving 2, 2, 3 with R at 10.
            group.Move(new Position { X = Host.Mm(1), R = Host.Deg(10) }, PositioningMoveMode.Relative, PositioningCoordinateSystem.UTech);

            Host.AssertAt(group.RawPosition, 2, 2, 3, 10);
        }

        [Fact]
        public void OpticalBeam_RefusesReadingAndMoving()
        {
            var group = Host.Start();
            Host.SetRaw(1, 2, 3);
            // The beam is set after the raw position, so the final check shows that the refused
            // calls moved nothing.
            group.PositioningBeam = BeamType.Optical;

            Assert.Equal(BeamType.Optical, group.PositioningBeam);
            Assert.Throws<SALException>(() => group.GetPosition(PositioningCoordinateSystem.Stage));
            Assert.Throws<SALException>(() => group.Move(new Position { X = Host.Mm(5) }, PositioningMoveMode.Absolute, PositioningCoordinateSystem.Raw));
            // Naming the optical beam explicitly is refused too, not only using it as the group's
            // current beam.
            Assert.Throws<SALException>(() => group.GetPositionForSpecifiedBeam(BeamType.Optical, PositioningCoordinateSystem.Raw));
            Host.AssertAt(group.RawPosition, 1, 2, 3);
        }

        [Fact]
        public void MoveToRawPosition_WithAThreshold_RefusesRelativeMovesAndAxesTheTargetLacks()
        {
            var group = Host.Start();
            Host.SetRaw(1, 1, 1);
            var threshold = new Position { X = Host.Mm(0.01) };

            // With a threshold given, a relative move and a target lacking the threshold axis X
            // are both refused, and raw stays at 1, 1, 1.
            Assert.Throws<SALPositioningException>(() => MoveToRawPosition(group, new Position { X = Host.Mm(3) }, PositioningMoveMode.Relative, threshold));
            Assert.Throws<SALPositioningException>(() => MoveToRawPosition(group, new Position { Y = Host.Mm(3) }, PositioningMoveMode.Absolute, threshold));
            Host.AssertAt(group.RawPosition, 1, 1, 1);

            // A target holding the threshold axis X moves in absolute mode, and Y, which has no
            // threshold, moves with it.
            MoveToRawPosition(group, new Position { X = Host.Mm(3), Y = Host.Mm(2) }, PositioningMoveMode.Absolute, threshold);
            Host.AssertAt(group.RawPosition, 3, 2, 1);

            // The simulated stage has no BT axis, so a BT target is not reached within its threshold.
            Assert.Throws<SALPositioningException>(() => MoveToRawPosition(group, new Position { X = Host.Mm(3), BT = Host.Deg(10) }, PositioningMoveMode.Absolute,
                                                                                new Position { BT = Host.Deg(1) }));
        }

        /// <summary>
        /// Passes default range-adjustment and settling-time modes, so the tests vary only target,
        /// mode and threshold.
        /// </summary>
        private static void MoveToRawPosition(PositioningFunctionGroup group, Position position, PositioningMoveMode mode, Position threshold)
        {
            group.MoveToRawPosition(position, mode, default(PositioningRangeAdjustmentMode), threshold, default(PositioningSettlingTimeUsageMode));
        }

        [Fact]
        public void PrecisionRange_MeasuresAnglesTheShortWayAndFailsAThresholdAxisTheRequestLacks()
        {
            var group = Host.Start();
            // R starts at 5 degrees, and 347 degrees is 18 away through 0 (360 - 347 + 5), within
            // 20, while 90 degrees is 85 away.
            Host.SetRaw(0, 0, 0, 5);
            var angleThreshold = new Position { R = Host.Deg(20) };
            Position current;

            Assert.True(group.IsCurrentPositionInPrecisionRange(new Position { R = Host.Deg(347) }, PositioningCoordinateSystem.Raw, angleThreshold, out current));
            Assert.False(group.IsCurrentPositionInPrecisionRange(new Position { R = Host.Deg(90) }, PositioningCoordinateSystem.Raw, angleThreshold, out current));
            // These thresholds name an axis the request lacks (Y, then R), and both report false
            // although current X equals the target 0.
            Assert.False(group.IsCurrentPositionInPrecisionRange(new Position { X = Host.Mm(0) }, PositioningCoordinateSystem.Raw,
                                                                  new Position { Y = Host.Mm(1) }, out current));
            Assert.False(group.IsCurrentPositionInPrecisionRange(new Position { X = Host.Mm(0) }, PositioningCoordinateSystem.Raw, angleThreshold, out current));
        }

        [Fact]
        public void FlipStage_RefusesOtherStageTypesAndKeepsTheStage()
        {
            var stage = Host.Start().FlipStagePositioning.Stage;
            // Eds is made active first so the later refusals can be shown to leave it in place.
            stage.SetActiveStage(StageType.Eds, true);

            // The undefined value cast from 99 is refused by both the method and the property
            // setter.
            Assert.Throws<SALPositioningException>(() => stage.SetActiveStage((StageType)99, false));
            Assert.Throws<SALPositioningException>(() => stage.ActiveStage = (StageType)99);
            Assert.Equal(StageType.Eds, stage.ActiveStage);
        }

        [Fact]
        public void QuickFlip_StartingAMovementThatIsNotStartableThrowsAndKeepsTheHolder()
        {
            var holder = Host.Start().FlipStagePositioning.QuickFlip.LeftHolder;

            // The failure is a plain Exception whose message names the movement's path.
            var error = Assert.Throws<Exception>(() => holder.FlipHorizontal.Start());

            Assert.Equal("Instrument.Options.AutomaticQuickFlip.LeftHolder.FlipHorizontal is not startable.", error.Message);
            // The failed start leaves the holder's other movement still startable.
            Assert.True(holder.FlipVertical.IsStartable);
        }
    }
}
