using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
    public partial class DalviZaTeddyDayCrayonPainter
    {
        /// <summary>
        /// Point at t (0..1) on the segment p1..p2 of the Catmull-Rom curve through p0..p3 whose
        /// knot spacings are t1 (p0 to p1), t2 (p1 to p2) and t3 (p2 to p3); each coordinate goes
        /// through Evaluate.
        /// </summary>
        private void NonuniformCatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t0, float t1, float t2, float t3, float t, out Vector2 p)
        {
            p = new Vector2(Evaluate(p0.x, p1.x, p2.x, p3.x, t0, t1, t2, t3, t),
                            Evaluate(p0.y, p1.y, p2.y, p3.y, t0, t1, t2, t3, t));
        }
    }
}
