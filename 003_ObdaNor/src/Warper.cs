using System;

namespace ObdaNor
{
    /// <summary>
    /// Four-point perspective mapping from the sensor (source) to the screen (destination). Points
    /// are given in the order top-left, top-right, bottom-left, bottom-right.
    /// </summary>
    public class Warper
    {
        private readonly float[] srcX = new float[4], srcY = new float[4];
        private readonly float[] dstX = new float[4], dstY = new float[4];
        private readonly double[] warpMatrix = new double[9];

        public void setSource(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            srcX[0] = x0; srcY[0] = y0; srcX[1] = x1; srcY[1] = y1;
            srcX[2] = x2; srcY[2] = y2; srcX[3] = x3; srcY[3] = y3;
        }

        public void setDestination(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            dstX[0] = x0; dstY[0] = y0; dstX[1] = x1; dstY[1] = y1;
            dstX[2] = x2; dstY[2] = y2; dstX[3] = x3; dstY[3] = y3;
        }

        /// <summary>
        /// Builds the source-to-destination matrix as (unit square to source) inverted, then
        /// (unit square to destination).
        /// </summary>
        public void computeWarp()
        {
            double[] squareToSrc = SquareToQuad(srcX, srcY);
            double[] squareToDst = SquareToQuad(dstX, dstY);
            double[] srcToSquare = Invert(squareToSrc);
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    warpMatrix[r * 3 + c] = srcToSquare[r * 3] * squareToDst[c] + srcToSquare[r * 3 + 1] * squareToDst[3 + c] + srcToSquare[r * 3 + 2] * squareToDst[6 + c];
        }

        public void warp(float srcX, float srcY, ref float dstX, ref float dstY)
        {
            double w = srcX * warpMatrix[2] + srcY * warpMatrix[5] + warpMatrix[8];
            dstX = (float)((srcX * warpMatrix[0] + srcY * warpMatrix[3] + warpMatrix[6]) / w);
            dstY = (float)((srcX * warpMatrix[1] + srcY * warpMatrix[4] + warpMatrix[7]) / w);
        }

        /// <summary>
        /// Row-vector matrix taking (0,0), (1,0), (0,1), (1,1) onto the four points in that order.
        /// </summary>
        private static double[] SquareToQuad(float[] x, float[] y)
        {
            double dx1 = x[1] - x[3], dx2 = x[2] - x[3], dx3 = x[0] - x[1] + x[3] - x[2];
            double dy1 = y[1] - y[3], dy2 = y[2] - y[3], dy3 = y[0] - y[1] + y[3] - y[2];
            double det = dx1 * dy2 - dx2 * dy1;
            double g = (dx3 * dy2 - dx2 * dy3) / det;
            double h = (dx1 * dy3 - dx3 * dy1) / det;
            return new double[] {
                x[1] - x[0] + g * x[1], y[1] - y[0] + g * y[1], g,
                x[2] - x[0] + h * x[2], y[2] - y[0] + h * y[2], h,
                x[0], y[0], 1 };
        }

        private static double[] Invert(double[] m)
        {
            double a = m[4] * m[8] - m[5] * m[7], b = m[5] * m[6] - m[3] * m[8], c = m[3] * m[7] - m[4] * m[6];
            double det = m[0] * a + m[1] * b + m[2] * c;
            return new double[] {
                a / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
                b / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
                c / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det };
        }
    }
}
