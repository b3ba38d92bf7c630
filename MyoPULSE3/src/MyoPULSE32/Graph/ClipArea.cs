/*
 * Holds four public double coordinates, X1, Y1, X2 and Y2, with no checks.
 */
using MyoPULSE3.Graph;

namespace MyoPULSE32.Graph
{
    public class ClipArea
    {
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;
    }
}
