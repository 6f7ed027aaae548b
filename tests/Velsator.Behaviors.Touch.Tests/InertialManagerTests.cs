/*
 * Tests InertialManager, which turns manipulation deltas into the starting velocities of a glide.
 * They check that Reset zeroes all three estimates and that Update mixes each delta into the old
 * estimate by the history weight it is given. They also check that a very large translation comes
 * out small but keeps its direction. Each test builds its own manager.
 */
using System.Drawing;
using Windows7.Multitouch.Manipulation;
using Xunit;

namespace Velsator.Behaviors.Touch.Tests
{
    public class InertialManagerTests
    {
        [Fact]
        public void ResetClearsTheEstimates()
        {
            InertialManager manager = new InertialManager();
            manager.InitialVelocity = new VectorF(1, 1);
            manager.InitialAngularVelocity = 1;
            manager.InitialExpansionVelocity = 1;

            manager.Reset();

            Assert.Equal(0, manager.InitialVelocity.Magnitude);
            Assert.Equal(0, manager.InitialAngularVelocity);
            Assert.Equal(0, manager.InitialExpansionVelocity);
        }

        [Fact]
        public void UpdateBlendsTheDeltaWithTheHistoryWeight()
        {
            InertialManager manager = new InertialManager();
            // Reset first, so that translation and expansion begin from zero and only the angular
            // estimate has a history.
            manager.Reset();
            manager.InitialAngularVelocity = 1;

            // The last argument is the history weight. The old angular estimate of 1 with a
            // rotation delta of 0 gives 0.4 × 1 + 0.6 × 0 = 0.4.
            manager.Update(new ManipulationDeltaEventArgs(new SizeF(0.1f, -0.05f), 0, 2, 1), 0.4f);

            // A zero rotation delta keeps only the history part of the old estimate.
            Assert.Equal(0.4f, manager.InitialAngularVelocity, 5);
            // Deltas arrive at least 1 ms apart, so the new part is at most 0.6 of each delta.
            Assert.InRange(manager.InitialVelocity.X, 1e-9f, 0.06f + 1e-6f);
            // The delta's Y is negative, so the estimate must be strictly below zero. The 1e-9
            // margins here and above demand that each estimate is nonzero.
            Assert.InRange(manager.InitialVelocity.Y, -0.03f - 1e-6f, -1e-9f);
            Assert.InRange(manager.InitialExpansionVelocity, 1e-9f, 1.2f + 1e-6f);
        }

        [Fact]
        public void UpdateDampsAFastFlick()
        {
            InertialManager manager = new InertialManager();
            manager.Reset();

            // Blending alone could leave up to 0.6 × 1000 = 600 of this delta, far above the 0.2
            // bound checked below.
            manager.Update(new ManipulationDeltaEventArgs(new SizeF(1000, 0), 0, 0, 1), 0.4f);

            Assert.InRange(manager.InitialVelocity.Magnitude, 1e-9f, 0.2f + 1e-6f);
            Assert.True(manager.InitialVelocity.X > 0);
        }
    }
}
