/*
 * Rasterises the segment between two integer points into the grid cells of a Bresenham walk, both
 * endpoints included, using only integer arithmetic.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Melradex
{
    public class LineBresenham
    {
        public static List<Point> Compute(Point P0, Point P1)
        {
            List<Point> pixels = new List<Point>();

            int x0 = P0.X;
            int x1 = P1.X;
            int y0 = P0.Y;
            int y1 = P1.Y;

            // When y changes faster than x the axes are swapped, so the loop steps along the
            // longer axis and leaves no gaps; plotting swaps them back.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                Utils.Swap(ref x0, ref y0);
                Utils.Swap(ref x1, ref y1);
            }

            // The walk always runs toward larger x, so the list may start at P1.
            if (x0 > x1)
            {
                Utils.Swap(ref x0, ref x1);
                Utils.Swap(ref y0, ref y1);
            }

            int deltax = x1 - x0;
            int deltay = Math.Abs(y1 - y0);
            // Starting at half of deltax puts each y step at the midpoint: (0,0) to (4,2) gives
            // deltay 2, error 2, and the points (0,0), (1,0), (2,1), (3,1), (4,2).
            int error = deltax / 2;
            int ystep;
            int y = y0;

            if (y0 < y1)
                ystep = 1;
            else
                ystep = -1;

            for (int x = x0; (x0 < x1) ? (x <= x1) : (x >= x1); x += (x0 < x1 ? 1 : -1))
            {

                if (steep)
                {
                    pixels.Add(new Point(y, x));
                }
                else
                {
                    pixels.Add(new Point(x, y));
                }

                error = error - deltay;

                if (error < 0)
                {
                    y += ystep;
                    error += deltax;
                }
            }

            return pixels;
        }

        private Point p = Point.Zero;
    }
}
