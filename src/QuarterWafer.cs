using System;
using System.Diagnostics.CodeAnalysis;

using Rendario.Applications.SAL.Infrastructure;
using Rendario.AppliedMath.Shape;
using Rendario.Common.Types;

using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;

using Rendario.Common;

namespace Rendario.Applications.SAL.Positioning
{
    /// <summary>
    /// Placeholder implementation of a QuarterWafer that is not available.
    /// </summary>
    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated for SessionInformation." )]
    [System.Obsolete]
    public class QuarterWafer : IQuarterWafer, IIsAvailable
    {
        public event EventHandler<Rendario.EventArgs<WaferType>> WaferTypeChanged;

        /// <summary>
        /// Triggers the "WaferTypeChanged" event.
        /// </summary>
        /// <param name="value">The new input value.</param>
        protected void OnWaferTypeChanged( WaferType value )
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<Rendario.EventArgs<WaferType>> tmp = WaferTypeChanged;

            if( tmp != null )
            {
                // The sender is always this placeholder; the argument carries the new wafer type
                // unchanged.
                tmp( this, new Rendario.EventArgs<WaferType>( value ) );
            }
        }

        /// <summary>
        /// Gets whether this object/interface is available 
        /// </summary>
        [Tag( "SalInterfaceMethod" )]
        public bool IsAvailable
        {
            get
            {
                // Always false, so callers checking availability should not rely on the geometry
                // or wafer type below.
                return false;
            }
        }

        /// <summary>
        /// Gets/sets the QuarterWafer offset of the X Coordinate
        /// </summary>
        public Common.Quantities.Length QuarterWaferSpecimenOffsetX
        {
            // The offsets are plain stored values with no validation, and this class never reads
            // them.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the QuarterWafer offset of the Y Coordinate
        /// </summary>
        public Common.Quantities.Length QuarterWaferSpecimenOffsetY
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the QuarterWafer offset of the Z Coordinate
        /// </summary>
        public Common.Quantities.Length QuarterWaferSpecimenOffsetZ
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the wafer type
        /// </summary>
        [Tag( "SalInterfaceMethod" )]
        [System.Obsolete]
        public WaferType WaferType
        {
            get
            {
                // Always Undefined, and the getter never raises WaferTypeChanged.
                return WaferType.Undefined;
            }
        }

        /// <summary>
        /// Gets the QuarterWaferGeometry
        /// </summary>
        [Tag( "SalInterfaceMethod" )]
        public QuarterCircleGeometry QuarterWaferGeometry
        {
            get
            {
                // Always null; callers must check IsAvailable or handle null before using the
                // geometry.
                return null;
            }
        }
    }
}
