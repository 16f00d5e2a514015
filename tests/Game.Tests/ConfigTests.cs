using System.IO;
using SyraLin.Config;
using Xunit;

namespace Game.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void SettingsWrittenToConfigFileAreReadBackOnNextStart()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.json");
			var storage = new LocalFileStorage(path);
			Assert.True(storage.SetValue("Server", "Game", "ws://127.0.0.1:9000"));
			object value;
			Assert.False(new LocalFileStorage(path + ".missing").TryGetValue("Server", "Game", out value));
			Assert.True(new LocalFileStorage(path).TryGetValue("Server", "Game", out value));
			Assert.Equal("ws://127.0.0.1:9000", value);
		}
	}
}
