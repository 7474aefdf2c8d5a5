/*
 * Wraps a curve relationship so each evaluation returns the base curve's value times the input,
 * turning a torque curve into power; both constructors only pass their arguments through.
 */
using Microsoft.Xna.Framework;

namespace Melradex.Racing
{
    public class PowerFromTorqueCurve : CurveRelationship
    {
        public PowerFromTorqueCurve(RelationShipCB CB, float precision, Rectangle drawLocation, Color drawColor, Color bgCol) :
            base(CB, precision, drawLocation, drawColor, bgCol)
        { }

        public PowerFromTorqueCurve(RelationShipCB CB, float precision) :
            base(CB, precision)
        { }

        public override float Evaluate(float x)
        {
            return base.Evaluate(x) * x;
        }
    }
}
