// Stand-in for the maker's applied-mathematics library (Rendario.AppliedMath), which no registry
// serves: the two wafer geometries that the positioning code names; it calls no member of them.
namespace Rendario.AppliedMath.Shape
{
    public class PartialCircleGeometry
    {
    }

    public class QuarterCircleGeometry
    {
    }
}
