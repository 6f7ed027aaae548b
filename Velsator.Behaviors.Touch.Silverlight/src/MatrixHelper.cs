/*
 * Applies rotations and translations to a Silverlight Matrix passed by reference, using its own
 * multiplication. Rotate and RotateAt build a rotation matrix and multiply it after the existing
 * one, so the rotation acts on points the matrix has already transformed. Translate just shifts
 * the offsets.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Velsator.Behaviors.Touch.Silverlight
{
    public static class MatrixHelper
    {
        public static void Rotate(ref Matrix matrix, double angle)
        {
            Matrix rotateMatrix = CreateRotationMatrix(angle, 0, 0);
            
            matrix = Multiply(ref matrix, ref rotateMatrix);
        }

        public static void RotateAt(ref Matrix matrix, double angle, Point center)
        {
            Matrix rotateMatrix = CreateRotationMatrix(angle, center.X, center.Y);

            
            matrix = Multiply(ref matrix, ref rotateMatrix);
        }

        public static void Translate(ref Matrix matrix, double translateX, double translateY)
        {
            // Adding to the offsets equals appending a pure translation, because offsets are
            // applied after the linear part.
            matrix.OffsetX += translateX;
            matrix.OffsetY += translateY;
        }

        private static Matrix Multiply(ref Matrix matrix1, ref Matrix matrix2)
        {
            // This is the affine product with an implicit (0,0,1) third column; the result applies
            // matrix1 first, then matrix2.
            return new Matrix(
                        matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21,
                        matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22,
                        matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21,
                        matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22,
                        (matrix1.OffsetX * matrix2.M11) + (matrix1.OffsetY * matrix2.M21) + matrix2.OffsetX,
                        (matrix1.OffsetX * matrix2.M12) + (matrix1.OffsetY * matrix2.M22) + matrix2.OffsetY);
        }

        private static Matrix CreateRotationMatrix(double degrees, double centerX, double centerY)
        {
            double radians = degrees * Math.PI / 180;
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);

            // These offsets keep the center fixed. For 90 degrees (c=0, s=1) and center (10,0),
            // the offset is (10,-10), and (10,0) maps to (10*0 + 0*(-1) + 10, 10*1 + 0*0 - 10) =
            // (10,0).
            double offsetX = centerX * (1 - c) + centerY * s;
            double offsetY = centerY * (1 - c) - centerX * s;

            return new Matrix(c, s, -s, c, offsetX, offsetY);
        }
    }

}
