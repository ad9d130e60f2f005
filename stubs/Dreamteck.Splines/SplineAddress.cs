// Stand-in for Dreamteck.Splines.SplineAddress: a route across junctions to other splines; the game passes null, so evaluation stays on the computer itself.
namespace Dreamteck.Splines
{
    public class SplineAddress
    {
    }
}
