/*
 * Tests MatrixHelper's in-place edits of a WPF Matrix by transforming points. Rotating about a
 * centre must leave that centre fixed. A rotation added after a translation must also turn the
 * translated offset.
 */
using System.Windows;
using System.Windows.Media;
using Velsator.Behaviors.Touch.Silverlight;
using Xunit;

namespace Velsator.Behaviors.Touch.Tests
{
    public class MatrixHelperTests
    {
        [Fact]
        public void RotateAtKeepsTheCentreFixed()
        {
            Matrix matrix = Matrix.Identity;
            MatrixHelper.RotateAt(ref matrix, 90, new Point(10, 0));

            AssertClose(new Point(10, 0), matrix.Transform(new Point(10, 0)));
            // A 90° turn maps (1, 0) to (0, 1), so (11, 0), one unit along x from the centre,
            // lands at (10, 1).
            AssertClose(new Point(10, 1), matrix.Transform(new Point(11, 0)));
        }

        [Fact]
        public void RotateAppliesAfterTheTranslation()
        {
            Matrix matrix = Matrix.Identity;
            MatrixHelper.Translate(ref matrix, 5, 0);
            Assert.Equal(5, matrix.OffsetX);

            MatrixHelper.Rotate(ref matrix, 90);

            // The translation moves the origin to (5, 0), then the 90° turn about the origin
            // carries it to (0, 5).
            AssertClose(new Point(0, 5), matrix.Transform(new Point(0, 0)));
        }

        static void AssertClose(Point expected, Point actual)
        {
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
        }
    }
}
