/*
 * Reports the notch orientation reference as the holder rotation (R in the Normal system) minus
 * the specimen rotation (R in the UTech system), normalized into [0, 360), unless an override
 * value replaces it. The constructor subscribes to StageMoved on the given positioning object, and
 * each move compares fresh angles with cached ones to decide whether to raise ActualValueChanged.
 * The cached holderAngle and specimenAngle are refreshed only inside GetAngleFromServer, which
 * runs when ActualValue is read while not overridden, or when an override is cleared.
 */
using System;
using RendarioQuantities = Rendario.Common.Quantities;
using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    internal class NotchOrientationReference : INotchOrientationReference
    {
        private BeamIndependentPositioning beamIndependentPositioning;
        /// <summary>
        /// Last holder and specimen angles seen by GetAngleFromServer, in degrees within [0, 360);
        /// both start at 0 until the first server read.
        /// </summary>
        private double holderAngle;
        private double specimenAngle;
        private RendarioQuantities.Angle overrideValue;

        public NotchOrientationReference(ISessionInformation sessionInfo, string objectModelObjectName, BeamIndependentPositioning beamIndependentPositioning)
        {
            this.beamIndependentPositioning = beamIndependentPositioning;
            beamIndependentPositioning.StageMoved += new EventHandler<EventArgs<Position>>(beamIndependentPositioning_StageMoved);
        }

        /// <summary>
        /// Raises at most one event per move, passing ActualValue; when not overridden, reading it
        /// refreshes the cached angles, so the next move is compared against this position.
        /// </summary>
        void beamIndependentPositioning_StageMoved(object sender, EventArgs<Position> e)
        {
            Position holderPosition = this.beamIndependentPositioning.GetPosition(PositioningCoordinateSystem.Normal);
            Position specimenPosition = this.beamIndependentPositioning.GetPosition(PositioningCoordinateSystem.UTech);

            double newHolderPositiveAngle = this.NormalizeAngle(holderPosition.R.GetValue(RendarioQuantities.AngleUnit.Degree));
            double newSpecimenPositiveAngle = this.NormalizeAngle(specimenPosition.R.GetValue(RendarioQuantities.AngleUnit.Degree));

            // Double.Epsilon is the smallest positive double, so any nonzero change counts as a
            // change.
            if (Math.Abs(newHolderPositiveAngle - holderAngle) > Double.Epsilon)
            {
                OnActualValueChanged(this.ActualValue);
                return;
            }
            if (Math.Abs(newSpecimenPositiveAngle - specimenAngle) > Double.Epsilon)
            {
                OnActualValueChanged(this.ActualValue);
                return;
            }
        }

        private void OnActualValueChanged(RendarioQuantities.Angle value)
        {
            EventHandler<EventArgs<RendarioQuantities.Angle>> temp = this.ActualValueChanged;

            if (temp != null)
            {
                temp(this, new EventArgs<RendarioQuantities.Angle>(value));
            }
        }

        [SalInterfaceMethod]
        public RendarioQuantities.Angle ActualValue
        {
            get
            {
                if (this.IsNotchOrientationReferenceOverridden)
                {
                    return this.overrideValue;
                }
                else
                {
                    return this.GetAngleFromServer();
                }
            }
        }

        private RendarioQuantities.Angle GetAngleFromServer()
        {
            Position holderPosition = this.beamIndependentPositioning.GetPosition(PositioningCoordinateSystem.Normal);
            Position specimenPosition = this.beamIndependentPositioning.GetPosition(PositioningCoordinateSystem.UTech);

            holderAngle = this.NormalizeAngle(holderPosition.R.GetValue(RendarioQuantities.AngleUnit.Degree));
            specimenAngle = this.NormalizeAngle(specimenPosition.R.GetValue(RendarioQuantities.AngleUnit.Degree));

            // The difference is normalized into [0, 360), e.g. holder 10 and specimen 350 give 20.
            return new RendarioQuantities.Angle(this.NormalizeAngle(holderAngle - specimenAngle), RendarioQuantities.AngleUnit.Degree);
        }

        /// <summary>
        /// The C# % operator keeps the sign of the dividend, so negative results are shifted up:
        /// -30 gives -30, then 330; 725 gives 5.
        /// </summary>
        private double NormalizeAngle(double angle)
        {
            angle %= 360;
            if (angle < 0)
                angle += 360;

            return angle;
        }

        public bool IsAvailable
        {
            get { return true; }
        }

        public event EventHandler<EventArgs<RendarioQuantities.Angle>> ActualValueChanged;

        /// <summary>
        /// oldAngle is read before the flag is set, so it is the previous effective value (server
        /// angle or an earlier override); the override is always stored, but the event fires only
        /// when the value differs.
        /// </summary>
        public void OverrideNotchOrientationReference(RendarioQuantities.Angle value)
        {
            double oldAngle = this.ActualValue.GetValue(RendarioQuantities.AngleUnit.Degree);
            double newAngle = value.GetValue(RendarioQuantities.AngleUnit.Degree);
            this.IsNotchOrientationReferenceOverridden = true;
            this.overrideValue = value;
            if (Math.Abs(oldAngle - newAngle) > double.Epsilon)
            {
                OnActualValueChanged(value);
            }
        }

        /// <summary>
        /// Does nothing when no override is active; otherwise compares the override with a fresh
        /// server angle, which also updates the cached angles, and reports the server angle through
        /// ActualValue.
        /// </summary>
        public void ClearOverriddenNotchOrientationReference()
        {
            if (this.IsNotchOrientationReferenceOverridden)
            {
                this.IsNotchOrientationReferenceOverridden = false;
                if (Math.Abs(this.overrideValue.GetValue(RendarioQuantities.AngleUnit.Degree) - this.GetAngleFromServer().GetValue(RendarioQuantities.AngleUnit.Degree)) > double.Epsilon)
                {
                    OnActualValueChanged(this.ActualValue);
                }
            }
        }

        /// <summary>
        /// Only OverrideNotchOrientationReference and ClearOverriddenNotchOrientationReference
        /// change this flag.
        /// </summary>
        public bool IsNotchOrientationReferenceOverridden { get; private set; }
    }
}
