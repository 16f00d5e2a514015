using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameStaticData;
using Xunit;

namespace Game.Tests
{
	// The shipped data/ reads back whole with the project's own loaders.
	public class DataFilesTests
	{
		// The repo root above the test assembly, else above this source file (an artifacts path
		// can lie outside the repo).
		private static string DataFolder([CallerFilePath] string source = null)
		{
			foreach (string start in new[] { AppContext.BaseDirectory, source })
				for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
					if (Directory.Exists(Path.Combine(dir, "data", "GUI")))
						return Path.Combine(dir, "data");
			throw new DirectoryNotFoundException("data/");
		}

		// As DataManager.LoadMasterData: MDLoader.Load, then Validate.
		[Fact]
		public void MasterDataLoadsAndValidates()
		{
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(DataFolder(), "Binary", "MasterData.bin"))))
			{
				MDMain main = MDLoader.Load(reader);
				main.Validate();
				Assert.NotEmpty(main.Units);
				Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
			}
		}

		// Each language the game offers (a loca file) has its client language: SelectLanguageWindow lists its
		// NativeName, and a pick of the current one changes nothing only when MDGlobals finds its EnglishName.
		[Fact]
		public void EveryLocaFileHasItsClientLanguage()
		{
			MDGlobals globals;
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(DataFolder(), "Binary", "MasterData.bin"))))
				globals = MDLoader.Load(reader).Globals;
			string[] files = Directory.GetFiles(Path.Combine(DataFolder(), "Binary", "Loca"), "loca_*.bin");
			Assert.Equal(6, files.Length);
			foreach (string locale in files.Select(f => Path.GetFileNameWithoutExtension(f).Substring(5).Replace("_", "-")))
			{
				string name = globals.GetNativeClientLanguageNameByShortName(locale.Substring(0, 2));
				Assert.False(string.IsNullOrEmpty(name) || name == locale, locale);
				Assert.Equal(name, globals.GetNativeClientLanguageNameByName(locale));
				Assert.NotNull(globals.GetEnglishClientLanguageNameByName(locale));
			}
		}

		// As NodeTemplate and ThemeTemplate: Node.Load / Theme.Deserialize over the whole file; each
		// template a theme names is there.
		[Fact]
		public void GuiFilesLoadWhole()
		{
			string gui = Path.Combine(DataFolder(), "GUI");
			Magma.NUI.NuiManager.Instance.TranslateStringFunc = null;   // the nodes alone, as Load reads them
			int count = 0;
			foreach (string file in Directory.GetFiles(gui, "*.raw.nui*", SearchOption.AllDirectories))
			{
				using (var reader = new BinaryReader(File.OpenRead(file), System.Text.Encoding.UTF8))
				{
					if (file.EndsWith(".raw.nui"))
						Assert.NotNull(Magma.NUI.Node.Load(reader));
					else
					{
						var theme = new Magma.NUI.Theme.Theme();
						theme.Deserialize(reader);
						foreach (var template in theme.UITemplates)
							Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), template.Value + ".raw.nui")), file + ": " + template.Value);
					}
					Assert.True(reader.BaseStream.Position == reader.BaseStream.Length, file);
				}
				count++;
			}
			Assert.True(count > 100);
		}

		// Choice.OnClick toggles the switch its SwitchNodeName names and only then raises ChoiceChanged, so every
		// choice the windows handle (alliance join level, diplomacy, option toggles, double charge) finds one.
		[Fact]
		public void EveryChoiceFindsTheSwitchItToggles()
		{
			int count = 0;
			foreach (string file in Directory.GetFiles(Path.Combine(DataFolder(), "GUI"), "*.raw.nui", SearchOption.AllDirectories))
				foreach (var choice in Descendants(Load(file)).OfType<Magma.NUI.Choice>())
				{
					Assert.True(choice.SwitchNode != null, file + ": " + choice.Name);
					count++;
				}
			Assert.True(count > 10);
		}

		// OptionsWindow.OnButtonClicked takes a tap on "btnTab" to the tab SourcePath.Split('.')[9] names
		// ("btnTabGeneral" gives "TabGeneral"); the path names the window first, then each named ancestor.
		[Fact]
		public void OptionsTabButtonsSitAtThePathPartTheTabHandlerReads()
		{
			var tabs = Descendants(Load(Path.Combine(DataFolder(), "GUI", "Options", "OptionsWindow.raw.nui"))).Where(n => n.Name == "btnTab").ToList();
			Assert.Equal(5, tabs.Count);
			foreach (var tab in tabs)
			{
				var path = new List<string>();
				for (Magma.NUI.Node n = tab; n != null; n = n.Parent)
					path.Insert(0, n.Name);
				Assert.Contains(path[9].Substring(3), new[] { "TabGeneral", "TabGames", "TabNotifications", "TabSound", "TabSupport" });
			}
		}

		// A switch draws one child (Switch.VisibleChildren), the one the code picks by index or by child name: what the code
		// shows through it stands under that child (BuildingInformationWindow: 1 the locked reason, 0 the level-up button;
		// the shop's content by tab id; the options' tab groups; the crane shop's buy switch at 2, every pack bought; the
		// player rankings' leaderboard button at 1 for Google Play Games, without Game Center's).
		[Theory]
		[InlineData("Base/BuildingInformationWindow", "swtUpgradeActionArea", "1", "lblLockedUpgradeReason", "btnLevelUpRegular")]
		[InlineData("Shop/BaseShopWindow", "swtShopContent", "2", "lstShopItems2", "lstShopItems0")]
		[InlineData("Options/OptionsWindow", "swtTabContent", "grpTabSound", "btnTMusic", "btnTSaveBattery")]
		[InlineData("Shop/ConstructionCraneShopWindow", "swtShowBuyButton", "2", "btnClose", "btnOk")]
		[InlineData("Rankings/PlayerRankingsWindow", "swtLeaderBoardButton", "1", "btnLeaderBoardGooglePlay", "btnLeaderBoardGameCenter")]
		public void ASwitchShowsWhatTheCodeShowsThroughIt(string template, string switchName, string child, string shown, string hidden)
		{
			var nodes = Descendants(Load(Path.Combine(DataFolder(), "GUI", template + ".raw.nui"))).ToList();
			var sw = (Magma.NUI.Switch)nodes.First(n => n.Name == switchName);
			int index;
			sw.CurrentIndex = int.TryParse(child, out index) ? index : Array.FindIndex(sw.Children, c => c.Name == child);
			Assert.True(Drawn(nodes.First(n => n.Name == shown)), shown);
			Assert.False(Drawn(nodes.First(n => n.Name == hidden)), hidden);
		}

		// Only a button raises ControlClicked (Button.FireClickEvent): the achievement guide, whose handler takes any tap
		// (the next instruction text, then the reward), holds its text in one.
		[Fact]
		public void TheGuidesTextStandsInAButton()
		{
			Magma.NUI.Node node = Descendants(Load(Path.Combine(DataFolder(), "GUI", "Achievements", "AchievementGuideWindow.raw.nui"))).First(n => n.Name == "lblInstruction");
			while (node != null && !(node is Magma.NUI.Button))
				node = node.Parent;
			Assert.NotNull(node);
		}

		// Every switch above the node shows the child that holds it.
		private static bool Drawn(Magma.NUI.Node node)
		{
			for (; node.Parent != null; node = node.Parent)
				if (node.Parent is Magma.NUI.Switch && ((Magma.NUI.Switch)node.Parent).CurrentNode != node)
					return false;
			return true;
		}

		// The nodes alone: a label's tag is not translated (a game an earlier test started may have set the
		// translation before any loca was loaded).
		internal static Magma.NUI.Node Load(string file)
		{
			Magma.NUI.NuiManager.Instance.TranslateStringFunc = null;
			using (var reader = new BinaryReader(File.OpenRead(file), System.Text.Encoding.UTF8))
				return Magma.NUI.Node.Load(reader);
		}

		private static IEnumerable<Magma.NUI.Node> Descendants(Magma.NUI.Node node)
		{
			yield return node;
			var group = node as Magma.NUI.Group;
			if (group != null)
				foreach (var child in group.Children)
					foreach (var n in Descendants(child))
						yield return n;
		}

		// SwitchToGame unloads every theme template whose name Application.s_UsedUITemplates lacks;
		// the list items the game windows build take these names, so the preload theme has each.
		[Fact]
		public void PreloadThemeHoldsTheItemTemplatesTheGameKeeps()
		{
			var theme = new Magma.NUI.Theme.Theme();
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(DataFolder(), "GUI", "Themes", "preload.raw.nuitheme"))))
				theme.Deserialize(reader);
			var used = (string[])typeof(Frontend.Application).GetField("s_UsedUITemplates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			foreach (string name in used)
				Assert.Contains(theme.UITemplates, t => t.Value == name);
		}
	}
}
