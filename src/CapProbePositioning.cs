/*
 * Reports cap-probe positioning as always available and controllable, with a fixed required
 * stage-tilt range and a MovesEnabled parameter bound to an object-model entry. MoveToTrain
 * performs no action.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Rendario.Applications.SAL.Infrastructure;
using Rendario.Applications.SAL.Objects;
using Rendario.Common;
using Rendario.Common.Quantities;

using Rendario.Applications.SAL;

namespace Rendario.Applications.SAL.Positioning
{
	public class CapProbePositioning : ICapProbePositioning
	{
	    private const string CapProbeMovesEnabledObjectModelName = "Options.PosCapProbeMovesEnabled";

        public CapProbePositioning(ISessionInformation sessionInfo, string positioningObjectModelObjectName, IPosition position)
        {
            // The parameter name is the caller's prefix, a dot, then the fixed suffix; with prefix
            // P the result is P.Options.PosCapProbeMovesEnabled.
            var objectModelName = string.Format("{0}.{1}", positioningObjectModelObjectName, CapProbeMovesEnabledObjectModelName);

            this.IsAvailable = true;
            this.IsControllable = true;

            // Both bounds are set once here and have private setters, so they stay at -359 and 359
            // degrees for the object's lifetime.
            this.CapProbeRequiredStageTiltMinRange = new Angle(-359, AngleUnit.Degrees);
            this.CapProbeRequiredStageTiltMaxRange = new Angle(359, AngleUnit.Degrees);
            this.MovesEnabled = new CapProbeMovesEnabled(sessionInfo, objectModelName);

            if (this.ControllableChanged != null)
            {
                this.ControllableChanged(this, new EventArgs<bool>(true));
            }
        }

        public bool IsAvailable { get; private set; }

        public bool IsControllable { get; private set; }

        public event EventHandler<EventArgs<bool>> ControllableChanged;

        public void MoveToTrain() 
        { 
        }

        public Angle CapProbeRequiredStageTiltMinRange { get; private set; }

        public Angle CapProbeRequiredStageTiltMaxRange { get; private set; }

        public ICapProbeMovesEnabled MovesEnabled { get; private set; }
    }
}
