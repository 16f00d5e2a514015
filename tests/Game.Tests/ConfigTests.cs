using System.IO;
using SyraLin.Config;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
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

		// As Application.InitConfig registers the config files again when MainActivity is created a second time: a
		// setting changed after that (the options' music switch) is read back as changed (the old storage answered first).
		[Fact]
		public void SettingChangedAfterTheConfigIsRegisteredAgainIsReadBack()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "clientconfig.json");
			string name = Path.GetFileName(Path.GetDirectoryName(path)), group = "Sound" + name;
			ConfigManager.AddContainer(name, new LocalFileStorage(path));
			Assert.True(ConfigManager.SetValue(name, group, "Music", "on"));
			ConfigManager.AddContainer(name, new LocalFileStorage(path));
			Assert.True(ConfigManager.SetValue(name, group, "Music", "off"));
			Assert.Equal("off", ConfigManager.GetValue<string>(group, "Music", "on"));
		}
	}
}
