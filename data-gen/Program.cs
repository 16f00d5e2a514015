// Writes the game's DATA: folder: dotnet run --project data-gen -- [dataDir] [configDir]
// (from the repository root; dataDir defaults to "data"; with configDir it also writes the game's
// config.json there, pointing Server/Data at the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

static class Program
{
	static void Main(string[] args)
	{
		if (args.Length > 1 && args[0] == "--schema")
		{
			MasterData.Init("001_Frontend/src");
			if (args[1] == "all") Console.WriteLine(MasterData.ParseAll("LoadMDMain", new HashSet<string>()) + " loaders");
			else MasterData.Print(args[1], args.Length > 2 ? int.Parse(args[2]) : 1);
			return;
		}
		string data = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
		string gen = Path.Combine(data, "..", "data-gen");
		string src = Path.Combine(data, "..", "001_Frontend", "src");

		// Fonts: a free Debian font under the names the game asks for (system fonts and its Exo2 TTFs).
		const string font = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
		foreach (string f in new[] { "GUI/Fonts/Exo2-SemiBold.ttf", "system/fonts/DroidSans.ttf" })
			Copy(font, Path.Combine(data, f));

		// UI templates (GUI/**/*.raw.nui) and themes.
		var spec = Nui.ReadSpec(Path.Combine(gen, "templates.txt"));
		var placed = Nui.PlacedByCode(src);
		foreach (var t in spec)
		{
			t.Value.Placed = placed.ContainsKey(t.Value.Name);
			t.Value.Centred = t.Value.Placed && placed[t.Value.Name];
		}
		foreach (var t in spec)
			Binary(Path.Combine(data, t.Key), w => Nui.Write(w, t.Value));
		// The item templates (GUI/Themes/*.raw.nui) belong to the preload theme, the messenger's to its own.
		string[] items = spec.Keys.Where(k => k.StartsWith("GUI/Themes/")).Select(k => Path.GetFileName(k).Replace(".raw.nui", "")).ToArray();
		var themes = new Dictionary<string, string[]> {
			{ "sound", new string[0] }, { "preload", items.Where(i => !i.Contains("Messenger")).ToArray() }, { "preload_android", new string[0] },
			{ "generic", new string[0] }, { "MasterData", new string[0] }, { "android", new string[0] },
			{ "messenger", items.Where(i => i.Contains("Messenger")).ToArray() } };
		foreach (var t in themes)
			Binary(Path.Combine(data, "GUI/Themes", t.Key + ".raw.nuitheme"), w => Nui.WriteTheme(w, t.Value, t.Key == "preload"));

		// Loca: every tag the code asks for, the master data's texts and the node names buttons show, each mapped to itself
		// (Localization.Load: string pairs; tags are unique ignoring case), in one file for each
		// language the language window offers (Application's s_aAllLoca).
		var tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var md = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(gen, "masterdata.json")));
		var mdTexts = md.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>()
			.Where(p => p.Name.Contains("DisplayName") || p.Name.Contains("Description") || p.Name.Contains("LocaTag") || p.Name == "EnglishName" || p.Name == "Instruction" || p.Name == "Name").Select(p => (string)p.Value);
		var locaTags = File.ReadAllLines(Path.Combine(gen, "loca_tags.txt")).Concat(mdTexts).Concat(Nui.Shown).Where(tag => tag.Length > 0 && tags.Add(tag)).ToList();
		string allLoca = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(src, "Frontend/Application.cs")), "s_aAllLoca = \\{([^}]*)\\}").Groups[1].Value;
		foreach (string loca in allLoca.Split(',').Select(l => l.Trim(' ', '"')))
			Binary(Path.Combine(data, "Binary/Loca/loca_" + loca + ".bin"), w =>
			{
				foreach (string tag in locaTags) { w.Write(tag); w.Write(tag); }
			});

		// A small world (StaticWorldMap: w, h, xscale, yscale, xoffset, yoffset, then cells):
		// 128 x 128 cells of land, terrain layer 25, no water, all playfield.
		const int size = 128;
		foreach (string map in new[] { "USA150", "USAExt" })
			Binary(Path.Combine(data, "Binary", map + ".bin"), w =>
			{
				w.Write(size); w.Write(size); w.Write(150f); w.Write(150f); w.Write(-8250f); w.Write(-17250f);
				for (int i = 0; i < size * size; i++)
					if (map == "USA150") w.Write((ushort)25); else w.Write((byte)0);
			});

		// Missing art: each effect the code or the master data names, as the plainest file Effect reads (header, version 0,
		// one object, no reference objects, no targets, sources or phases).
		string code = string.Join("\n", Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
		Func<string, IEnumerable<System.Text.RegularExpressions.Match>> find = re => System.Text.RegularExpressions.Regex.Matches(code, re);
		foreach (string fx in find("\"(?:DATA:)?([\\w/]+\\.effect)\"").Select(m => m.Groups[1].Value)
			.Concat(md.Descendants().OfType<Newtonsoft.Json.Linq.JValue>().Select(v => v.Value as string).Where(v => v != null && v.EndsWith(".effect"))).Distinct())
			Binary(Path.Combine(data, fx), w => { foreach (int i in new[] { 0, 0, 1, 0, 0, 0, 0 }) w.Write(i); });
		// Meshes the master data names: a unit's (so a building's) a blank box of its footprint, any other the
		// plainest file (header, version 2, no vertex streams, no index, no sub-meshes).
		var footprints = Meshes.Footprints(md);
		foreach (string mesh in md.Descendants().OfType<Newtonsoft.Json.Linq.JValue>().Select(v => v.Value as string).Where(v => v != null && v.EndsWith(".mesh")).Distinct())
			if (footprints.ContainsKey(mesh))
				Meshes.Box(Path.Combine(data, mesh), footprints[mesh], Binary, Texel);
			else
				Binary(Path.Combine(data, mesh), w => { w.Write(0); w.Write(2); w.Write(0); w.Write(""); w.Write(0); });
		// Camera tracks the master data names (...CameraTrack): the plainest track VisCameraDriverTrackingShot reads (version, crc,
		// one frame a second, no positions, directions or up vectors).
		foreach (string track in md.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>().Where(p => p.Name.EndsWith("CameraTrack")).Select(p => (string)p.Value).Distinct())
			Binary(Path.Combine(data, track), w => { w.Write(0); w.Write(0u); w.Write(1.0); w.Write(0); w.Write(0); w.Write(0); });
		// Textures the master data names (...Texture, and the base's Icons): one grey RGBA texel; the preload theme's blank texture, one white texel.
		foreach (string tex in md.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>().Where(p => p.Name.EndsWith("Texture") || (p.Parent?.Parent as Newtonsoft.Json.Linq.JProperty)?.Name == "Icons").Select(p => (string)p.Value).Distinct())
			Texel(Path.Combine(data, tex + ".raw.texture"), 0xFF808080u);
		Texel(Path.Combine(data, "GUI/Themes", Nui.Blank + ".raw.texture"), 0xFFFFFFFFu);
		// Sound banks (the FMOD stand-in's text listing): every bank the code names; master lists
		// each bus and event the code names, without length (plays until stopped); a first line with the
		// bank name (skipped by the reader) keeps each file non-empty, as an empty file cannot be mapped.
		var sounds = find("Identifier ?\\(\"((bus|event):/[^\"]*)\", *\"([0-9a-f-]{36})\"").Select(m => m.Groups[3].Value + " " + m.Groups[1].Value).Distinct();
		foreach (string bank in find("Identifier ?\\(\"bank:/([^\"]+)\"").Select(m => m.Groups[1].Value))
			File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Path.Combine(data, "audio/banks/mobile")).FullName, bank + ".bank"), (bank == "master" ? sounds : new string[0]).Prepend("bank:/" + bank));

		MasterData.Write(src, Path.Combine(gen, "masterdata.json"), Path.Combine(data, "Binary/MasterData.bin"));

		if (args.Length > 1)
		{
			Directory.CreateDirectory(args[1]);
			File.WriteAllText(Path.Combine(args[1], "config.json"),
				File.ReadAllText(Path.Combine(data, "config.json")).Replace("file:data/", "file:" + data + "/"));
		}
		Console.WriteLine("DATA: written to " + data);
	}

	/// <summary>A texture of one row of RGBA texels (type, version 1, format 2, n x 1 x 1, one slice, one mip level: its width, height, byte count, then the texels).</summary>
	static void Texel(string file, params uint[] rgba)
	{
		Binary(file, w => { foreach (int i in new[] { 0, 1, 2, rgba.Length, 1, 1, 1, 1, rgba.Length, 1, 4 * rgba.Length }) w.Write(i); foreach (uint t in rgba) w.Write(t); });
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(to));
		File.Copy(from, to, true);
	}

	static void Binary(string file, Action<BinaryWriter> write)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		using (var w = new BinaryWriter(File.Create(file), Encoding.UTF8))
			write(w);
	}
}
