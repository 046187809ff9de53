using System.Diagnostics.CodeAnalysis;

using Rendario.Common.Types;

namespace Rendario.Applications.SAL.Positioning
{
    /// <summary>
    /// The same physical location yields different coordinates depending on the coordinate system
    /// passed in.
    /// </summary>
    public interface IPosition
    {
        /// <summary>
        /// Gets the position in the specified (<paramref name="cs"/>) <see cref="PositioningCoordinateSystem"/>.
        /// </summary>
        /// <param name="cs">The <see cref="PositioningCoordinateSystem"/>.</param>
        /// <returns>The <see cref="Position"/> in the <see cref="PositioningCoordinateSystem"/></returns>
        [SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate" )]
        Position GetPosition( PositioningCoordinateSystem cs );
    }
}
