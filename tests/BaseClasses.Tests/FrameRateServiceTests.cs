/*
 * Checks that HasNeighbor pairs 30 with 29.97 and finds no neighbor for 144.
 */
using Xunit;
using FrameRateService = global::BaseClasses.FrameRateService;

namespace BaseClasses.Tests
{
	public class FrameRateServiceTests
	{
		[Fact]
		public void HasNeighbor_FindsTheCrookedRateBesideASmoothOne()
		{
			Assert.True(FrameRateService.HasNeighbor(30, out double neighbor));
			Assert.Equal(29.97, neighbor);
			Assert.False(FrameRateService.HasNeighbor(144, out _));
		}
	}
}
