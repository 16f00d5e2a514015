// Writes Binary/MasterData.bin the way MDLoader.Load reads it: the loader's own source
// (every part of the partial class MDLoader in 001_Frontend/src) is read to get each
// Load* method's field order, and the records of masterdata.json are written in that order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

/// <summary>
/// All state is static. Init fills s_Bodies, s_Enums and s_Defaults, and Parse, Print, ParseAll and
/// WriteMethod read them, so Init must run before any of those.
/// </summary>
static class MasterData
{
	/// <summary>
	/// Read is a BinaryReader method name or OptString. It is null when the value comes from the
	/// nested loader named in Call; otherwise Call holds the enum type of a cast, or is empty.
	/// Cases maps a $type short name to its loader.
	/// </summary>
	class Part { public string Prop, Read, Call; public Dictionary<string, string> Cases; }
	/// <summary>
	/// Tag marks a loader that starts with a byte switch, and Loop marks one that reads a count and
	/// then the items. Class is the type the loader constructs and is used to find DefaultValue
	/// entries.
	/// </summary>
	class Method { public bool Tag, Loop; public string Class; public List<Part> Parts = new List<Part>(); }

	static Dictionary<string, string> s_Bodies = new Dictionary<string, string>();
	static Dictionary<string, Method> s_Methods = new Dictionary<string, Method>();
	static Dictionary<string, Dictionary<string, long>> s_Enums = new Dictionary<string, Dictionary<string, long>>();
	// [DefaultValue] of the GameStaticData members, by "Class.Member": what a field the JSON leaves out gets.
	static Dictionary<string, JToken> s_Defaults = new Dictionary<string, JToken>();

	/// <summary>Prints a loader's fields (what masterdata.json can give), for writing the JSON.</summary>
	public static void Print(string name, int depth, string indent = "")
	{
		Method m = Parse(name);
		foreach (Part p in m.Parts)
		{
			// For example, Read ReadInt32 with Call Kind prints "ReadInt32 Kind", and a nested
			// part prints its loader name.
			string kind = p.Cases != null ? "one of " + string.Join(",", p.Cases.Keys) : p.Read ?? p.Call;
			if (p.Read != null && p.Call != null && p.Call != "") kind += " " + p.Call;
			Console.WriteLine(indent + (m.Loop ? "[] " : "") + (p.Prop ?? "") + ": " + kind);
			if (p.Read == null && depth > 0) Print(p.Call, depth - 1, indent + "  ");
			if (p.Cases != null && depth > 0) foreach (var c in p.Cases) { Console.WriteLine(indent + "  $type " + c.Key); Print(c.Value, depth - 1, indent + "    "); }
		}
	}

	/// <summary>Parses every loader reachable from MDMain; returns the number of methods.</summary>
	public static int ParseAll(string name, HashSet<string> seen)
	{
		// A name already in seen is not walked again, which also stops recursion between loaders
		// that reach each other.
		if (!seen.Add(name)) return seen.Count;
		Method m = Parse(name);
		foreach (Part p in m.Parts)
		{
			if (p.Read == null) ParseAll(p.Call, seen);
			if (p.Cases != null) foreach (string c in p.Cases.Values) ParseAll(c, seen);
		}
		return seen.Count;
	}

	public static void Write(string srcDir, string jsonFile, string outFile)
	{
		Init(srcDir);
		Write(JObject.Parse(File.ReadAllText(jsonFile)), outFile);
	}

	public static void Init(string srcDir)
	{
		// Files are sorted by path, so the first-wins rule for enums and the last-wins rule for
		// loader bodies do not depend on directory order. Comments are stripped so that
		// commented-out code is not matched.
		var sources = Directory.GetFiles(srcDir, "*.cs", SearchOption.AllDirectories).OrderBy(f => f)
			.Select(f => Strip(File.ReadAllText(f))).ToList();
		foreach (string s in sources.Where(t => t.Contains("class MDLoader")))
		{
			// Only static Load* methods whose first parameter is BinaryReader reader are taken.
			// Block gets the index just past the opening brace and returns the body without its
			// braces.
			foreach (Match m in Regex.Matches(s, @"static\s+[\w.<>, \[\]]+?\s+(Load\w*)\s*\(\s*(?:System\.IO\.)?BinaryReader\s+reader[^)]*\)\s*\{"))
				s_Bodies[m.Groups[1].Value] = Block(s, m.Index + m.Length, '{', '}');
		}
		foreach (string s in sources)
			foreach (Match m in Regex.Matches(s, @"\benum\s+(\w+)\s*(?::\s*\w+\s*)?\{([^}]*)\}"))
			{
				if (s_Enums.ContainsKey(m.Groups[1].Value)) continue;
				var values = new Dictionary<string, long>();
				// Members without a value count on from the last one: enum E { A, B = 4, C } gives
				// A 0, B 4 and C 5.
				long next = 0;
				foreach (string item in m.Groups[2].Value.Split(','))
				{
					string[] kv = Regex.Replace(item, @"\[[^\]]*\]", "").Split('=');
					string key = kv[0].Trim();
					if (key.Length == 0) continue;
					if (kv.Length > 1) next = EnumValue(kv[1].Trim(), values);
					values[key] = next++;
				}
				s_Enums[m.Groups[1].Value] = values;
			}
		foreach (string s in sources)
			foreach (Match m in Regex.Matches(s, @"DefaultValue(?:Attribute)?\((.*?)\)\s*\]\s*(?:\[[^\]]*\]\s*)*public\s+[\w.<>\[\]?]+\s+(\w+)"))
			{
				Match c = Regex.Matches(s.Substring(0, m.Index), @"\bclass\s+(\w+)").Cast<Match>().LastOrDefault();
				// A leading cast is dropped, so (byte)3 is read as 3.
				string v = Regex.Replace(m.Groups[1].Value, @"^\(\w+\)\s*", "").Trim();
				// A true or false literal becomes a bool, and a quoted string loses its quotes. A
				// number loses its f or d suffix, so 1.5f gives 1.5. Kind.Member becomes the
				// string Member, which WritePart later turns back into the enum value. Anything
				// else is not recorded.
				JToken t = v == "true" || v == "false" ? new JValue(v == "true") : v.StartsWith("\"") ? new JValue(v.Trim('"'))
					: Regex.IsMatch(v, @"^-?[\d.]+[fdFD]?$") ? JToken.Parse(v.TrimEnd('f', 'd', 'F', 'D')) : Regex.IsMatch(v, @"^\w+\.\w+$") ? new JValue(v.Split('.')[1]) : null;
				if (c != null && t != null) s_Defaults[c.Groups[1].Value + "." + m.Groups[2].Value] = t;
			}
	}

	static void Write(JObject data, string outFile)
	{
		using (var w = new BinaryWriter(File.Create(outFile)))
		{
			foreach (uint word in new uint[] { 1970031547u, 3733351929u, 2371608299u, 2553942204u, 0, 0, 0, 0 })
				w.Write(word);
			w.Write(0);                                   // shared reference table: empty
			// The whole JSON object is the record that LoadMDMain reads, and every other loader is
			// reached from there.
			WriteMethod(w, "LoadMDMain", data);
			w.Write(2);                                   // preload: blocks Base, Extended ...
			for (int b = 0; b < 2; b++)
			{
				w.Write(5);                               // ... each with the five groups, no entries
				for (int g = 0; g < 5; g++) w.Write(0);
			}
		}
	}

	static long EnumValue(string expr, Dictionary<string, long> values)
	{
		expr = expr.Trim();
		// '|' is split before '<<', so A << 2 | 8 with A = 1 gives 4 | 8 = 12.
		if (expr.Contains("|")) return expr.Split('|').Aggregate(0L, (a, e) => a | EnumValue(e, values));
		if (expr.Contains("<<")) { string[] p = expr.Split(new[] { "<<" }, StringSplitOptions.None); return EnumValue(p[0], values) << (int)EnumValue(p[1], values); }
		expr = expr.Trim('(', ')', ' ');
		if (expr == "Int32.MinValue" || expr == "int.MinValue") return int.MinValue;
		if (expr == "Int32.MaxValue" || expr == "int.MaxValue") return int.MaxValue;
		if (values.TryGetValue(expr, out long v)) return v;
		if (expr.StartsWith("0x")) return Convert.ToInt64(expr.Substring(2), 16);
		// Integer suffixes are trimmed, so 5u gives 5; text that still does not parse yields 0.
		return long.TryParse(expr.TrimEnd('u', 'U', 'L', 'l'), out v) ? v : 0;
	}

	static string Strip(string s)
	{
		s = Regex.Replace(s, @"/\*.*?\*/", "", RegexOptions.Singleline);
		return Regex.Replace(s, @"//[^\n]*", "");
	}

	static string Block(string s, int start, char open, char close)
	{
		// start is just past the opening character, so depth starts at 1. On "{a{b}c}" with start
		// 1, the loop ends with i past the last brace and returns a{b}c. A close that never comes
		// runs the index past the end and throws.
		int depth = 1, i = start;
		for (; depth > 0; i++)
			depth += s[i] == open ? 1 : s[i] == close ? -1 : 0;
		return s.Substring(start, i - 1 - start);
	}

	static Method Parse(string name)
	{
		if (s_Methods.TryGetValue(name, out Method m)) return m;
		if (!s_Bodies.TryGetValue(name, out string body)) throw new Exception("no loader " + name);
		// The old-format branch of a loader is not taken (Version.UseOldVersion is false).
		body = Regex.Replace(body, @"if\s*\(\s*(?:Frontend\.)?Version\.UseOldVersion\s*\)\s*(\{[^{}]*\}|return[^;]*;)", "");
		// The first new X() or new X { after an optional GameStaticData. or Util. prefix gives
		// Class. Without a match Class is empty, and no default can be found.
		m = new Method { Class = Regex.Match(body, @"new\s+(?:GameStaticData\.)?(?:Util\.)?(\w+)\s*(?:\(\s*\))?\s*[{;]").Groups[1].Value };
		var tag = Regex.Match(body, @"^\s*(?:else\s*\{\s*)?(?:byte\s+(\w+)\s*=\s*reader\.ReadByte\s*\(\s*\)\s*;\s*switch\s*\(\s*\1\s*\)|switch\s*\(\s*reader\.ReadByte\s*\(\s*\)\s*\))");
		if (tag.Success)
		{
			m.Tag = true;
			int d = body.IndexOf("default", tag.Index);
			int c1 = body.IndexOf("case 1", tag.Index);
			int end = tag.Index + tag.Length;
			int bodyStart = body.IndexOf('{', end) + 1;
			string sw = Block(body, bodyStart, '{', '}');
			// If a default label lies inside the switch, the text from default to the end of the
			// switch becomes the body. Otherwise the code after the switch's closing brace does.
			body = d >= 0 && d < bodyStart + sw.Length ? sw.Substring(d - bodyStart) : body.Substring(bodyStart + sw.Length + 1);
		}
		var loop = Regex.Match(body, @"for\s*\([^;]*;[^;]*;[^)]*\)\s*\{");
		if (loop.Success)
		{
			m.Loop = true;
			// Only the first for loop is read, and its reads and Load calls, in order, give the
			// parts of one item.
			string inner = Block(body, loop.Index + loop.Length, '{', '}');
			foreach (Match r in Regex.Matches(inner, @"reader\s*\.\s*(Read\w+)\s*\(\s*\)|(Load\w+)\s*\(\s*reader"))
			{
				// A ReadString that a switch tests is the item's type name. Each case "Ns.Kind"
				// maps Kind to the loader it calls, and the loop stops because that single part
				// covers the whole item.
				if (r.Groups[1].Value == "ReadString" && Regex.IsMatch(inner, @"switch\s*\(\s*(\w+|reader\.ReadString\(\s*\))\s*\)"))
				{
					var cases = new Dictionary<string, string>();
					foreach (Match c in Regex.Matches(inner, @"case\s+""([\w.]+)""\s*:[^;]*?(Load\w+)\s*\("))
						cases[c.Groups[1].Value.Split('.').Last()] = c.Groups[2].Value;
					m.Parts.Add(new Part { Cases = cases, Read = "ReadString" });
					break;
				}
				m.Parts.Add(new Part { Read = r.Groups[1].Success ? r.Groups[1].Value : null, Call = r.Groups[2].Success ? r.Groups[2].Value : null });
			}
		}
		else
		{
			// Outside a loop, each assignment whose value uses reader is one field; (?!=) keeps ==
			// comparisons out.
			foreach (Match a in Regex.Matches(body, @"(\w+)\s*=(?!=)\s*"))
			{
				string expr = Expr(body, a.Index + a.Length);
				string e = Unwrap(Regex.Replace(Regex.Replace(expr, @"\s", ""), @"\((?:System\.)?[Ss]tring\)", ""));
				if (!e.Contains("reader")) continue;
				Match p;
				// Both reader.ReadByte()==0?null:reader.ReadString() and the != 0 form become one
				// OptString field.
				if (Regex.IsMatch(e, @"^\(?reader\.ReadByte\(\)(==0\)?\?null:\(?reader\.ReadString\(\)\)?|!=0\)?\?reader\.ReadString\(\):null)$"))
					m.Parts.Add(new Part { Prop = a.Groups[1].Value, Read = "OptString" });
				else if ((p = Regex.Match(e, @"^(?:\(([\w.]+)\))?\(?reader\.(Read\w+)\(\)$")).Success)
					m.Parts.Add(new Part { Prop = a.Groups[1].Value, Read = p.Groups[2].Value, Call = p.Groups[1].Value.Split('.').Last() });
				else if ((p = Regex.Match(e, @"^(?:MDLoader\.)?(Load\w+)\(reader(,references)?\)?$")).Success)
					m.Parts.Add(new Part { Prop = a.Groups[1].Value, Call = p.Groups[1].Value });
				else
					throw new Exception("loader " + name + ": cannot follow " + expr);
			}
		}
		// Guard: every read of the loader's body is one field (an optional string is two reads).
		int reads = Regex.Matches(body, @"\breader\b").Count - (m.Loop ? 0 : m.Parts.Count(p => p.Read == "OptString"));
		// Each OptString holds two reads but counts as one field. Three plain fields and one
		// optional string give 5 - 1 = 4 reads for 4 parts; any other mismatch throws before
		// anything is written.
		if (!m.Loop && reads != m.Parts.Count)
			throw new Exception("loader " + name + ": " + reads + " reads, " + m.Parts.Count + " fields");
		s_Methods[name] = m;
		return m;
	}

	static string Unwrap(string e)
	{
		// Parentheses are removed only while the first one closes at the very end: (a) becomes a,
		// but (a)(b) stays as it is.
		while (e.StartsWith("(") && Block(e, 1, '(', ')').Length == e.Length - 2)
			e = e.Substring(1, e.Length - 2);
		return e;
	}

	static string Expr(string s, int i)
	{
		int depth = 0, start = i;
		// Stops at the first comma or semicolon at depth zero, or at a closing bracket the
		// expression did not open, such as the ) that ends a call argument.
		for (; i < s.Length; i++)
		{
			char c = s[i];
			if (c == '(' || c == '[' || c == '{') depth++;
			else if (c == ')' || c == ']' || c == '}') { if (depth == 0) break; depth--; }
			else if ((c == ',' || c == ';') && depth == 0) break;
		}
		return s.Substring(start, i - start);
	}

	// A record or collection the JSON leaves out is written with default values (collections empty)
	// down to this many levels below the last given object, and as null below that.
	const int c_Fill = 3;

	static void WriteMethod(BinaryWriter w, string name, JToken v, int fill = c_Fill)
	{
		Method m = Parse(name);
		bool none = v == null || v.Type == JTokenType.Null;
		if (m.Tag)
		{
			// A tagged record writes 0 when the JSON gives null, or when it is missing and its
			// fill is used up. Otherwise it writes 2, and its fields follow.
			if (none && (fill <= 0 || (v != null && v.Type == JTokenType.Null))) { w.Write((byte)0); return; }
			w.Write((byte)2);
		}
		// A missing record passes fill down one less, and a given record resets it. A record left
		// out at fill 3 gives 2, 1 and 0 to the levels below, and at 0 tagged records are written
		// as a 0 byte; untagged ones are still written in full.
		fill = none ? fill - 1 : c_Fill;
		if (!m.Loop)
		{
			foreach (Part p in m.Parts)
			{
				JToken value = none ? null : v[p.Prop];
				// A field the JSON leaves out takes the member's DefaultValue. Without one it
				// stays null, and WritePart writes zero, false or an empty string.
				if (value == null) s_Defaults.TryGetValue(m.Class + "." + p.Prop, out value);
				WritePart(w, p, value, name + "." + p.Prop, fill);
			}
			return;
		}
		var items = none ? new JArray() : (JArray)v;
		w.Write(items.Count);
		foreach (JToken item in items)
		{
			if (m.Parts.Count == 1 && m.Parts[0].Cases != null)
			{
				string type = (string)item["$type"];
				// The full name is written as the string the loader switches on. A $type that is
				// not in Cases throws on the lookup.
				w.Write("GameStaticData." + type);
				WriteMethod(w, m.Parts[0].Cases[type], item);
			}
			else if (m.Parts.Count == 1)
				WritePart(w, m.Parts[0], item, name);
			else
				for (int i = 0; i < m.Parts.Count; i++)
					WritePart(w, m.Parts[i], item[i], name);
		}
	}

	static void WritePart(BinaryWriter w, Part p, JToken v, string where, int fill = c_Fill)
	{
		if (p.Read == null) { WriteMethod(w, p.Call, v, fill); return; }
		bool none = v == null || v.Type == JTokenType.Null;
		if (p.Read == "OptString")
		{
			w.Write((byte)(none ? 0 : 1));
			if (!none) w.Write((string)v);
			return;
		}
		// A missing string is written as empty, never as null.
		if (p.Read == "ReadString") { w.Write(none ? "" : (string)v); return; }
		if (p.Read == "ReadBoolean") { w.Write(!none && (bool)v); return; }
		if (p.Read == "ReadSingle" || p.Read == "ReadDouble")
		{
			double d = none ? 0 : (double)v;
			if (p.Read == "ReadSingle") w.Write((float)d); else w.Write(d);
			return;
		}
		long n = 0;
		if (!none && v.Type == JTokenType.String)
		{
			if (p.Call == null || !s_Enums.TryGetValue(p.Call, out var values)) throw new Exception(where + ": no enum for " + v);
			// A string for an integer field holds names from the cast's enum, joined by '|'. "A|B"
			// with A 1 and B 4 gives 5, and an unknown name throws with the field path.
			n = ((string)v).Split('|').Aggregate(0L, (a, e) => a | (values.TryGetValue(e.Trim(), out long x) ? x : throw new Exception(where + ": no " + p.Call + "." + e)));
		}
		else if (!none)
			n = (long)v;
		// The casts keep only the low bits, so 300 for a ReadByte field is written as 44.
		switch (p.Read)
		{
			case "ReadByte": w.Write((byte)n); break;
			case "ReadSByte": w.Write((sbyte)n); break;
			case "ReadInt16": w.Write((short)n); break;
			case "ReadUInt16": w.Write((ushort)n); break;
			case "ReadInt32": w.Write((int)n); break;
			case "ReadUInt32": w.Write((uint)n); break;
			case "ReadInt64": w.Write(n); break;
			case "ReadUInt64": w.Write((ulong)n); break;
			default: throw new Exception(where + ": " + p.Read);
		}
	}
}
