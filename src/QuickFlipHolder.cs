/*
 * Models one quick-flip holder that is either horizontal or vertical. The holder owns two
 * movements, one per target state, and passes each of them itself and that state. The movements
 * read and write the holder's public currentState field directly, and the holder itself never
 * changes it.
 */
using System.Diagnostics.CodeAnalysis;

using Rendario.Applications.SAL.Infrastructure;
using Rendario.Common.Types;
using Rendario.Common.Xml.Linq;

using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;

namespace Rendario.Applications.SAL.Positioning
{
    enum HolderState
    {
        Horizontal,
        Vertical
    };

    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by SessionInformation." )]
    internal class QuickFlipHolder : ObjectModelObject, IQuickFlipHolder
    {
        /// <summary>
        /// Defaults to Horizontal, the enum's zero value, so a new holder counts as horizontal
        /// before any flip.
        /// </summary>
        public HolderState currentState;

        public IQuickFlipMovement FlipHorizontal
        {
            get;
            private set;
        }

        public IQuickFlipMovement FlipVertical
        {
            get;
            private set;
        }

        public QuickFlipHolder( ISessionInformation sessionInfo, string objectName )
            : base( sessionInfo, objectName )
        {
            FlipHorizontal = PolicyInjection.Create<QuickFlipMovement, IQuickFlipMovement>( sessionInfo, objectName + ".FlipHorizontal", this, HolderState.Horizontal );
            FlipVertical = PolicyInjection.Create<QuickFlipMovement, IQuickFlipMovement>( sessionInfo, objectName + ".FlipVertical", this, HolderState.Vertical );
        }
    }
}
