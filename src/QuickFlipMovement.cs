/*
 * Moves its parent holder to one fixed target state. IsStartable compares that target with the
 * holder's shared currentState, and Start writes the target to the holder or throws when the
 * holder is already in it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Rendario.Applications.SAL.Infrastructure;

using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;

namespace Rendario.Applications.SAL.Positioning
{
    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by SessionInformation." )]
    internal class QuickFlipMovement : ObjectModelAction, IQuickFlipMovement
    {
        private QuickFlipHolder _parentHolder;
        private HolderState _myState;

        public QuickFlipMovement( ISessionInformation sessionInfo, string objectName, QuickFlipHolder parentHolder, HolderState myState )
            : base( sessionInfo, objectName )
        {
            _parentHolder = parentHolder;
            _myState = myState;
        }

        public bool IsStartable
        {
            get
            {
                // Example: on a new holder (Horizontal), FlipHorizontal reports false and
                // FlipVertical true; after FlipVertical starts, the answers swap.
                if( _myState == _parentHolder.currentState )
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Uses new, not override, so this check runs only when the call is bound to this class,
        /// not to ObjectModelAction.
        /// </summary>
        public new void Start()
        {
            base.Start();
            if( IsStartable )
            {
                _parentHolder.currentState = _myState;
            }
            else
            {
                throw new Exception( ObjectName + " is not startable." );
            }
        }
    }
}
