// A build switch through Frontend.VersionManager puts back static state a run changed.
using Frontend;
using Magma.NUI;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
	public class VersionSwitchTests
	{
		[Fact]
		public void SwitchDropsTheNuiManagerTheRunBuilt()
		{
			int[] builds = VersionManager.GetSupportedVersions();
			Assert.Equal(new[] { 65798, 68470 }, builds);
			Assert.True(VersionManager.SwitchToVersion(builds[0]));
			Assert.True(Version.UseOldVersion);

			// The interface job builds the manager on the first Instance read and keeps it.
			NuiManager nui = NuiManager.Instance;
			Assert.Same(nui, NuiManager.Instance);

			Assert.True(VersionManager.SwitchToVersion(builds[1]));
			Assert.Equal(68470, Version.Build);
			// NuiManager.VersionChangeReset set the instance back to null, so a new one is built.
			Assert.NotSame(nui, NuiManager.Instance);
		}
	}
}
