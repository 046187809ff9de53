/*
 * Builds the quick-flip object with a left and a right holder, each created through
 * PolicyInjection under its own fixed object name. The setters are private, so the holders stay
 * fixed after construction.
 */
using System.Diagnostics.CodeAnalysis;

using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common.Types;
using Rendario.Common.Xml.Linq;

using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;

namespace Rendario.Applications.SAL.Positioning
{
    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by SessionInformation." )]
    internal class QuickFlip : ObjectModelObject, IQuickFlip
    {
        public IQuickFlipHolder LeftHolder
        {
            get;
            private set;
        }

        public IQuickFlipHolder RightHolder
        {
            get;
            private set;
        }


        public QuickFlip( ISessionInformation sessionInfo, string objectName )
            : base( sessionInfo, objectName )
        {
            // Both holders are the same QuickFlipHolder type and differ only by object name, which
            // each holder also uses as the prefix for its two movement names.
            LeftHolder = PolicyInjection.Create<QuickFlipHolder, IQuickFlipHolder>( sessionInfo, "Instrument.Options.AutomaticQuickFlip.LeftHolder" );
            RightHolder = PolicyInjection.Create<QuickFlipHolder, IQuickFlipHolder>( sessionInfo, "Instrument.Options.AutomaticQuickFlip.RightHolder" );
        }
    }
}
