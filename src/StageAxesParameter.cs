/*
 * Holds a single StageAxisMask that serves each of the locked, unavailable, not-homed, readable
 * and writable axis interfaces, including the flip-stage variants. The value is set once, either
 * defaulting to all axes or taken from the constructor, and nothing afterwards changes it.
 */
using System;
using System.Runtime.InteropServices;
using Rendario.Common.InfrastructureServices;
using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    internal class StageAxesParameter : ObjectModelObject, ILockedAxes, IUnavailableAxes, INotHomedAxes, IReadableAxes, IWritableAxes, IFlipStageLockedAxes, IFlipStageUnavailableAxes, IFlipStageNotHomedAxes, IFlipStageReadableAxes, IFlipStageWriteableAxes
    {
        /// <summary>
        /// Defaults to AllAxes when the constructor without a value is used.
        /// </summary>
        private StageAxisMask actualValue = StageAxisMask.AllAxes;

        public StageAxesParameter(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }

        public StageAxesParameter(ISessionInformation sessionInfo, string objectName, StageAxisMask value)
            : base(sessionInfo, objectName)
        {
            actualValue = value;
        }

        public StageAxisMask ActualValue
        {
            get
            {
                try
                {
                    return actualValue;
                }
                catch (COMException exc)
                {
                    throw new SALException(string.Format("Cannot get the value of: {0}.", GetType().Name), exc);
                }
            }
        }

        public event EventHandler<EventArgs<Rendario.Applications.SAL.StageAxisMask>> ActualValueChanged
        {
            // Subscriptions are accepted and discarded, so handlers are never called; this matches
            // a value that never changes.
            add { /*empty*/ }
            remove { /*empty*/ }
        }
    }
}
