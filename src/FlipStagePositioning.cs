/*
 * Exposes a flip stage as a set of policy-injected objects built with Enterprise Library
 * PolicyInjection.Create, each bound to an object-model name. The five axis-state parameters share
 * the StageAxesParameter implementation and differ only in their interface and the name suffix
 * appended to objectName. The quick-flip object uses a fixed name that does not depend on
 * objectName. ActiveStageWrapper holds the selected stage type in a field, starts at Stem, and
 * accepts only Stem or Eds through both its method and its property.
 */
using Rendario.Applications.SAL.Infrastructure;

namespace Rendario.Applications.SAL.Positioning
{
    /// <summary>
    /// Every property is assigned once in the constructor and has a private setter, so the objects
    /// are fixed for the life of the instance.
    /// </summary>
    internal class FlipStagePositioning : IFlipStagePositioning, IIsAvailable
    {
        /// <summary>
        /// Suffixes joined to objectName with a dot to form the object-model name of each
        /// axis-state parameter.
        /// </summary>
        private const string FlipStageAxesLockedObjectModelName = "Options.FlipStageAxesLocked";
        private const string FlipStageAxesReadableObjectModelName = "Options.FlipStageAxesReadable";
        private const string FlipStageAxesUnavailableObjectModelName = "Options.FlipStageAxesUnavailable";
        private const string FlipStageAxesWriteableObjectModelName = "Options.FlipStageAxesWriteable";
        private const string FlipStageAxesNotHomedObjectModelName = "Options.FlipStageAxesNotHomed";

        public FlipStagePositioning(ISessionInformation sessionInfo, string objectName)
        {
            // The active-stage wrapper is bound to objectName itself, without a suffix.
            Stage = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<ActiveStageWrapper, IActiveStage>(sessionInfo, objectName);

            // Example: an objectName of "Stage" yields "Stage.Options.FlipStageAxesLocked".
            string objectModelName = string.Format("{0}.{1}", objectName, FlipStageAxesLockedObjectModelName);
            FlipStageLockedAxes = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<StageAxesParameter, IFlipStageLockedAxes>(sessionInfo, objectModelName);

            objectModelName = string.Format("{0}.{1}", objectName, FlipStageAxesReadableObjectModelName);
            FlipStageReadableAxes = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<StageAxesParameter, IFlipStageReadableAxes>(sessionInfo, objectModelName);

            objectModelName = string.Format("{0}.{1}", objectName, FlipStageAxesUnavailableObjectModelName);
            FlipStageUnavailableAxes = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<StageAxesParameter, IFlipStageUnavailableAxes>(sessionInfo, objectModelName);

            objectModelName = string.Format("{0}.{1}", objectName, FlipStageAxesWriteableObjectModelName);
            FlipStageWriteableAxes = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<StageAxesParameter, IFlipStageWriteableAxes>(sessionInfo, objectModelName);

            objectModelName = string.Format("{0}.{1}", objectName, FlipStageAxesNotHomedObjectModelName);
            FlipStageNotHomedAxes = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<StageAxesParameter, IFlipStageNotHomedAxes>(sessionInfo, objectModelName);

            // Unlike the axis parameters, this name is fixed and does not include objectName.
            QuickFlip = Microsoft.Practices.EnterpriseLibrary.PolicyInjection.PolicyInjection.Create<QuickFlip, IQuickFlip>(sessionInfo, "Instrument.Options.AutomaticQuickFlip");
        }

        /// <summary>
        /// Reports availability unconditionally.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        public IActiveStage Stage
        {
            get;
            private set;
        }

        public IFlipStageLockedAxes FlipStageLockedAxes
        {
            get;
            private set;
        }

        public IFlipStageNotHomedAxes FlipStageNotHomedAxes
        {
            get;
            private set;
        }

        public IFlipStageReadableAxes FlipStageReadableAxes
        {
            get;
            private set;
        }

        public IFlipStageUnavailableAxes FlipStageUnavailableAxes
        {
            get;
            private set;
        }

        public IFlipStageWriteableAxes FlipStageWriteableAxes
        {
            get;
            private set;
        }

        public IQuickFlip QuickFlip
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Passes the session and name to ObjectModelObject, but keeps the active stage type in a local
    /// field rather than reading it from the session.
    /// </summary>
    internal class ActiveStageWrapper : Infrastructure.ObjectModelObject, IActiveStage
    {
        StageType stage;

        public ActiveStageWrapper(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
            // Stem is the initial stage until SetActiveStage or the ActiveStage setter changes it.
            stage = StageType.Stem;
        }

        /// <summary>
        /// Stem and Eds are stored. Any other type throws SALPositioningException before
        /// assignment, so the previous stage stays selected.
        /// </summary>
        public void SetActiveStage(StageType stageType, bool moveToCenter)
        {
            switch (stageType)
            {
                case StageType.Stem:
                    {
                        stage = stageType;
                        break;
                    }
                case StageType.Eds:
                    {
                        stage = stageType;
                        break;
                    }
                default:
                    {
                        throw new SALPositioningException("stage type was not recognized by the tool");
                    }
            }
        }

        public Rendario.Applications.SAL.StageType ActiveStage
        {
            get
            {
                return stage;
            }
            // The switch only validates: Stem and Eds fall through to the assignment, and any
            // other value throws before the field changes, matching SetActiveStage.
            set
            {
                switch (value)
                {
                    case StageType.Stem:
                        break;
                    case StageType.Eds:
                        break;
                    default:
                        {
                            throw new SALPositioningException("stage type was not recognized by the tool");
                        }
                }
                stage = value;
            }
        }
    }
}
