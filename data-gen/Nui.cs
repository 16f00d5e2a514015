// Writes Magma.NUI binary node trees (.raw.nui) and themes (.raw.nuitheme) in the field order of
// Node.Load/Deserialize, Group, Window, Visual, Label, ControlGroup, Button, ... and Theme.Deserialize.
// Layout, the plainest that shows every node: a template's window is screen-wide at its start position
// (TopLeft, grown around its centre as Window.LayoutUpdate places it) over a blank backdrop, or centred
// where the code places it (Custom); every group flows its children in rows; a control stacks a blank
// rectangle (the preload theme's white texel) under its content and, for a button without a label, its
// node name.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

static class Nui
{
	public class N
	{
		public string Kind, Name, Ref, Loca;
		public bool Backdrop, Placed, Centred, Row;        // Row: a list row template that is a window (the list shows it; the code never opens it)
		public bool Pinned;                                // a distance marker's Button: centred on the point of the screen's edge the code moves it to
		public bool Opening;                               // a window that opens with an animation (its code waits for the Opened change after the open call)
		public List<N> Children = new List<N>();
	}

	static readonly Dictionary<string, int> s_Types = new Dictionary<string, int> {
		{ "Bevel", 1 }, { "Bitmap", 2 }, { "Button", 3 }, { "ScrollGroup", 4 }, { "Group", 6 }, { "Label", 7 }, { "ListBox", 8 }, { "Reference", 9 },
		{ "Window", 11 }, { "Slider", 12 }, { "Switch", 13 }, { "Choice", 14 }, { "Pie", 15 }, { "TextBox", 16 },
		{ "ContentContainer", 18 }, { "AnimationNode", 20 }, { "VirtualListBox", 21 } };

	/// <summary>The preload theme's white texel that controls draw as their blank rectangle.</summary>
	public const string Blank = "Blank";
	/// <summary>The node names buttons show (the loca maps each to itself).</summary>
	public static readonly HashSet<string> Shown = new HashSet<string>();

	static void Anim(BinaryWriter w) { w.Write(1); w.Write(0); }            // Animation: version, no tracks
	// Animation, one track: version, Float, from WindowClosed to WindowOpened, no interpolation, one keyframe (0 at 100 ms), so the window opens in 100 ms
	static void Opening(BinaryWriter w) { w.Write(1); w.Write(1); w.Write(0); w.Write(3); w.Write(1); w.Write(2); w.Write(0); w.Write(1); w.Write(100); w.Write(0f); }
	static void Measure(BinaryWriter w, float v = 0) { w.Write(v); w.Write((byte)1); } // pixels
	static void Ref(BinaryWriter w, string name) { w.Write(0); w.Write(name != null); if (name != null) w.Write(name); }
	static void Color(BinaryWriter w, int argb) { w.Write(0); w.Write(false); w.Write(argb); }
	static void Flag(BinaryWriter w) { w.Write(0); w.Write(false); w.Write(false); }

	public static void Write(BinaryWriter w, N n, bool top = true, bool page = false)
	{
		bool blank = n.Ref == Blank && !n.Backdrop;        // a control's blank rectangle
		// A virtual list's row (ButtonLabel, the nodes of every row) is screen-wide, so its rows wrap and its labels show;
		// so is a list that is a switch's page (a shop tab's cards), so its cards wrap within the screen.
		bool window = top && n.Kind == "Window" && !n.Row, screenWide = window || n.Backdrop || top && n.Name == "ButtonLabel" || page && n.Kind == "ListBox";
		// a canvas: a window whose only node is a group, or a distance marker's Button (templates.py puts the window's nodes in the node the code moves); it fills the screen
		bool canvas = window && n.Children.Count == 1 && (n.Children[0].Kind == "Group" && n.Children[0].Name.StartsWith("grp") || n.Children[0].Name == "Button");
		if (canvas) n.Children[0].Pinned = n.Children[0].Name == "Button";
		// A text box and a slider have no content that sizes them, so they get a fixed size.
		float width = n.Kind == "TextBox" ? 200 : n.Kind == "Slider" ? 100 : 0, height = n.Kind == "TextBox" ? 28 : n.Kind == "Slider" ? 16 : 0;
		float pad = n.Loca != null ? 6 : 0;                // a button's name keeps a margin inside its rectangle
		w.Write(0);
		w.Write(s_Types[n.Kind]);
		// Node
		w.Write(0);
		Measure(w); if (window && n.Opening) Opening(w); else Anim(w); // translation X (an opening window's track moves it by 0)
		Measure(w); Anim(w);
		w.Write(1f); w.Write(1f); Anim(w);                 // scale
		w.Write(0f); Anim(w);                              // rotation
		Color(w, blank ? unchecked((int)0xFF404850) : n.Backdrop ? unchecked((int)0xE0181C20) : -1); Anim(w); // colour white, a blank rectangle dark grey, a backdrop nearly opaque
		// alignment anchor: a window the code places (and a marker's Button) is centred on its point, one at a point of the world stands above it
		float anchor = window && n.Placed || n.Pinned ? 0.5f : 0;
		w.Write(0); w.Write(false); w.Write(anchor); w.Write(n.Centred ? 1f : anchor);
		w.Write(n.Name);
		w.Write(n.Name == "btnLink" || n.Name == "grpReportMessage" ? 1f : 0f); Anim(w); // grid weight 0: a flow starts a new row only when one is full; a message row's link starts its own row, and so do its texts (the report's group, then the text, sender and time labels), so they stay on the screen
		w.Write(screenWide || width > 0);
		if (screenWide) { w.Write(1f); w.Write((byte)3); } // Unit.Screen: the screen's width
		else if (width > 0) Measure(w, width);
		w.Write(height > 0 || n.Backdrop || canvas); if (n.Backdrop || canvas) { w.Write(1f); w.Write((byte)3); } else if (height > 0) Measure(w, height);
		if (n.Backdrop)                                    // margins: a backdrop takes no room in the flow (its right and bottom margins undo its size)
		{ Measure(w); w.Write(-1f); w.Write((byte)3); Measure(w); w.Write(-1f); w.Write((byte)3); }
		else { Measure(w, pad); Measure(w, pad); Measure(w, pad / 2); Measure(w, pad / 2); }
		float pivot = window ? 0.5f : 0;                   // growth pivot: a template's window grows around its centre, as Window.LayoutUpdate's start positions take it
		w.Write(pivot); w.Write(pivot); Anim(w); Anim(w);  // anchor animation
		w.Write(blank); w.Write(blank); w.Write(false);    // grow horizontally and vertically: the blank rectangle fills its control
		Color(w, 0); Anim(w);                              // additive colour none
		w.Write(false); w.Write("");
		switch (n.Kind)
		{
			case "Label":
				Visual(w);
				// loca tag, font (the preload theme's "Default"), text colour, line spacing 1, image height, max lines, outline colour
				w.Write(0); w.Write(n.Loca ?? ""); Ref(w, "Default"); Color(w, -1); w.Write(1f); w.Write(0f); w.Write(0); Color(w, 0);
				w.Write(0); w.Write(false); w.Write((byte)0); w.Write(0f);
				return;
			case "Bitmap": case "Pie": case "Bevel":
				Visual(w, !n.Backdrop);                        // a backdrop lets taps through
				w.Write(13); Ref(w, n.Ref); w.Write((byte)0);  // BitmapBase: texture reference, aspect mode
				if (n.Kind == "Bevel")
				{
					w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(false); w.Write(false);
					w.Write(false); w.Write(false); w.Write(false); w.Write(false);
					return;
				}
				w.Write(13);
				for (int i = 0; i < 4; i++) { w.Write(i < 2 ? 0f : 1f); w.Write((byte)0); }
				Anim(w); Anim(w); Anim(w); Anim(w); w.Write(false); w.Write(false);
				if (n.Kind == "Pie") { w.Write(0); w.Write(0f); Anim(w); w.Write(360f); Anim(w); }
				return;
		}
		bool control = n.Kind == "Button" || n.Kind == "Choice" || n.Kind == "TextBox" || n.Kind == "Slider";
		// Group.DeserializeWithoutChildren: version 18, layouter (a control stacks its content, a virtual
		// list box places its items itself, every other group flows its children in rows, left to right,
		// 4 px apart; a window the code places at a point of the world rows centred), clip flag
		w.Write(18);
		w.Write(n.Kind != "VirtualListBox");
		if (control) { w.Write(5); w.Write(0); }
		else if (canvas) { w.Write(0); w.Write(0); }      // a canvas: its group stands where the code moves it
		else if (n.Kind != "VirtualListBox") { w.Write(6); w.Write(0); Flag(w); w.Write(0); w.Write(false); w.Write((byte)(window && n.Centred ? 1 : 0)); Measure(w, 4); Measure(w, 4); }
		w.Write(window && !n.Placed);                      // a template's window clips what it draws (its backdrop) to its own rectangle
		switch (n.Kind)
		{
			case "ListBox":
				w.Write(0);
				Write(w, new N { Kind = "Reference", Name = n.Name + "Item", Ref = n.Ref }, false);
				w.Write("");
				return;
			case "Reference":                              // node reference, design data, clone name, no content
				w.Write(0); Ref(w, n.Ref); w.Write(0); w.Write(0); w.Write(""); w.Write(0);
				return;
			case "VirtualListBox":
				w.Write(0); Ref(w, n.Ref); w.Write(0); w.Write(0); w.Write(1); Flag(w); w.Write(""); Measure(w);
				return;
		}
		// A text box shows its text in a child label (TextBox.LabelName).
		N label = n.Kind == "TextBox" ? n.Children.Find(c => c.Kind == "Label") : null;
		if (n.Kind == "TextBox" && label == null)
			n.Children.Add(label = new N { Kind = "Label", Name = "lblInput" });
		if (n.Kind == "Switch" && n.Children.Count == 0)
			for (int i = 0; i < 4; i++) n.Children.Add(new N { Kind = "Group", Name = "state" + i });
		var children = new List<N>(n.Children);
		// Missing art: a template's window at its start position has a blank backdrop, so it shows over the windows beneath (a canvas shows only its group).
		if (window && !n.Placed && !canvas)
			children.Insert(0, new N { Kind = "Bitmap", Name = "imgBlankBackdrop", Ref = Blank, Backdrop = true });
		if (control)
		{
			// Missing art: the blank rectangle under the content; a button without a label of its own shows its name.
			children.Insert(0, new N { Kind = "Bitmap", Name = "imgBlank", Ref = Blank });
			if ((n.Kind == "Button" || n.Kind == "Choice") && !HasLabel(n))
			{
				children.Add(new N { Kind = "Label", Name = "lblNodeName", Loca = n.Name });
				Shown.Add(n.Name);
			}
			else if (n.Kind == "Button")                    // its own labels start with its name (an achievement's btnCollect keeps an empty one)
				foreach (N l in n.Children.FindAll(c => c.Kind == "Label" && c.Loca == null)) { l.Loca = n.Name; Shown.Add(n.Name); }
		}
		w.Write(children.Count);
		foreach (N c in children)
		{
			// A tab's button (btnTab in the group btnTabGames) shows its group's name, so the tabs can be told apart.
			if (c.Kind == "Button" && c.Name != n.Name && n.Name.StartsWith(c.Name) && !HasLabel(c))
			{
				c.Children.Add(new N { Kind = "Label", Name = "lblNodeName", Loca = n.Name });
				Shown.Add(n.Name);
			}
			Write(w, c, false, n.Kind == "Switch");
		}
		switch (n.Kind)
		{
			// initially open (a window inside another that the code never opens; the code opens the others); start position: TopLeft;
			// Custom (where its translation puts it) for a window the code places and a window inside another (where the flow puts it)
			case "Window": w.Write(0); w.Write(n.Ref == "Open" || n.Row); w.Write(window && !n.Placed ? 0 : 9); w.Write(false); break;
			case "AnimationNode": w.Write(0); w.Write(0); break;
			case "Button": case "Choice": case "TextBox": case "Slider": case "ScrollGroup":
				w.Write(0); w.Write(true);                 // ControlGroup: enabled
				if (n.Kind == "Slider") { w.Write(0); w.Write(""); w.Write(""); w.Write(""); w.Write(0); w.Write(100); w.Write(0); w.Write(1f); break; }
				if (n.Kind == "ScrollGroup") { w.Write(18); w.Write(1); Flag(w); w.Write(0); w.Write(0); w.Write(""); break; }
				w.Write(0);                                // Button
				if (n.Kind == "Choice") { w.Write(0); w.Write(n.Ref ?? ""); }   // Choice: the switch it toggles (its ref in templates.txt)
				if (n.Kind == "TextBox") { w.Write(13); w.Write(label.Name); w.Write(""); w.Write(140); w.Write(0); w.Write(0); w.Write(""); }
				break;
		}
	}

	static bool HasLabel(N n) { return n.Children.Exists(c => c.Kind == "Label" || HasLabel(c)); }

	static void Visual(BinaryWriter w, bool hitTest = true) { w.Write(0); w.Write(hitTest); w.Write(true); } // hit-test visible, visible

	/// <summary>Theme.Deserialize: length, colours, fonts, textures, UI templates, alignments, text alignments, flags, sounds.
	/// The preload theme holds the font "Default" and the texture Blank (GUI/Themes/Blank.raw.texture).</summary>
	public static void WriteTheme(BinaryWriter w, IList<string> templates, bool preload)
	{
		w.Write(0);
		w.Write(0);
		w.Write(preload ? 1 : 0);                         // font "Default": the game's Exo2 TTF, 8 pt, no outline, no fallbacks
		if (preload) { w.Write("Default"); w.Write(0); w.Write(false); w.Write("GUI/Fonts/Exo2-SemiBold.ttf"); w.Write(8f); w.Write(0f); w.Write(0); w.Write(0); }
		w.Write(preload ? 1 : 0);
		if (preload) { w.Write(Blank); w.Write(Blank); }
		w.Write(templates.Count);
		foreach (string t in templates) w.Write(t);
		w.Write(0); w.Write(0); w.Write(0); w.Write(0);
	}

	/// <summary>The windows the code places itself, by template name: a window proxy (Name + "@" in the file
	/// naming the template, or "Template@") whose TranslationX the code sets; true where it is set to a point
	/// of the world on the screen (ConvertWorldToScreen), where the window's rows are centred.</summary>
	public static Dictionary<string, bool> PlacedByCode(string srcDir)
	{
		var result = new Dictionary<string, bool>();
		foreach (string file in Directory.GetFiles(srcDir, "*.cs", SearchOption.AllDirectories))
		{
			string code = File.ReadAllText(file);
			foreach (Match m in Regex.Matches(code, @"(\w+)\s*=\s*\w*\.Create<WindowProxy>\(\s*(?:this\.)?(?:Name\s*\+\s*""@""|string\.Format\(""\{0\}@"",\s*(?:this\.)?Name\)|""(\w+)@"")\s*\)"))
				if (Regex.IsMatch(code, @"\b" + m.Groups[1].Value + @"\.TranslationX\s*="))
				{
					if (m.Groups[2].Success)
						result[m.Groups[2].Value] = code.Contains("ConvertWorldToScreen");
					else
						foreach (Match t in Regex.Matches(code, @"""GUI/(?:[\w/]+/)?(\w+)\.raw\.nui"""))
							result[t.Groups[1].Value] = code.Contains("ConvertWorldToScreen");
				}
		}
		return result;
	}

	/// <summary>Reads templates.txt: a line "path.raw.nui [Kind[=Other] [Opening]]" opens a template (Opening: it opens with an animation), indented "Kind name[=ref]" lines are its nodes.</summary>
	public static Dictionary<string, N> ReadSpec(string file)
	{
		var result = new Dictionary<string, N>();
		var stack = new List<N>();
		foreach (string line in File.ReadAllLines(file))
		{
			if (line.Length == 0 || line[0] == '#')
				continue;
			int depth = 0;
			while (line[depth * 2] == ' ') depth++;
			string[] parts = line.Trim().Split(' ');
			if (depth == 0)
			{
				string name = Path.GetFileName(parts[0]).Replace(".raw.nui", "");
				// "Kind=Other": a template with the nodes of GUI/Themes/Other.raw.nui (an item template under another name)
				string[] kindBase = (parts.Length > 1 ? parts[1] : "Window").Split('=');
				var root = new N { Kind = kindBase[0], Name = name, Row = parts[0].StartsWith("GUI/Themes/") && kindBase[0] == "Window", Opening = parts.Length > 2 && parts[2] == "Opening" };
				if (kindBase.Length > 1)
					root.Children = result["GUI/Themes/" + kindBase[1] + ".raw.nui"].Children;
				result[parts[0]] = root;
				stack.Clear();
				stack.Add(root);
				continue;
			}
			string[] nameRef = parts[1].Split('=');
			var n = new N { Kind = parts[0], Name = nameRef[0], Ref = nameRef.Length > 1 ? nameRef[1] : null };
			stack.RemoveRange(depth, stack.Count - depth);
			stack[depth - 1].Children.Add(n);
			stack.Add(n);
		}
		return result;
	}
}
