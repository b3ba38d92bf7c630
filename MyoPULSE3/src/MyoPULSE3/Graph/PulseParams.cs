/*
 * Groups one pulse's start point, high and low widths, vertical step and last-pulse flag.
 */
using System.Windows;

namespace MyoPULSE3.Graph
{
    struct PulseParams
    {
        public double xstart;

        public double ystart;

        public double xhighstep;

        public double xlowstep;

        public double ystep;

        public bool islast;
    }
}
