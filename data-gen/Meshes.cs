// Missing art for buildings and units: a blank box mesh of the footprint, written the way
// LoadedMesh (mesh), BufferResource (VBUF vertex buffer) and MaterialResource (material) read it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

static class Meshes
{
	const float Cell = 3;                                  // BaseView's grid resolution

	/// <summary>The footprint (cells wide, cells deep) of each mesh the units' asset sets name: a building's
	/// Shape (Square_2x2: 2 x 2) where the unit is a building's, else the unit's ShapeWidth x ShapeHeight.</summary>
	public static Dictionary<string, int[]> Footprints(JObject md)
	{
		var result = new Dictionary<string, int[]>();
		foreach (JObject unit in md["Units"])
		{
			JToken building = md["Buildings"].FirstOrDefault(b => (string)b["Unit"] == (string)unit["Id"]);
			Match shape = Regex.Match((string)building?["Shape"] ?? "", @"(\d+)x(\d+)$");
			int[] size = shape.Success ? new[] { int.Parse(shape.Groups[1].Value), int.Parse(shape.Groups[2].Value) }
				: new[] { (int?)unit["ShapeWidth"] ?? 1, (int?)unit["ShapeHeight"] ?? 1 };
			foreach (string mesh in unit.Descendants().OfType<JValue>().Select(v => v.Value as string).Where(v => v != null && v.EndsWith(".mesh")))
				result[mesh] = size;
		}
		return result;
	}

	/// <summary>A box centred on the origin, standing on the ground, one cell high: mesh (version 4: one vertex
	/// stream, no index, bounds, one sub-mesh of 36 vertices), its vertex buffer (POSITION, TEXCOORD, NORMAL) and
	/// the blank material (the Base pipeline: a grey diffuse, a ramp from dark to light, no specular or glow).</summary>
	public static void Box(string file, int[] cells, System.Action<string, System.Action<BinaryWriter>> binary, System.Action<string, uint[]> texel)
	{
		float x = cells[0] * Cell / 2, z = cells[1] * Cell / 2, y = Cell;
		string name = Path.GetFileNameWithoutExtension(file), dir = Path.GetDirectoryName(file);
		binary(file, w =>
		{
			w.Write(0); w.Write(4); w.Write(1); w.Write(name + ".vbuf"); w.Write(""); w.Write("");
			foreach (float f in new[] { -x, 0, -z, x, y, z }) w.Write(f);
			w.Write(1); w.Write(0); w.Write(36); w.Write("blank.material");
		});
		var corners = new float[8][];
		for (int i = 0; i < 8; i++) corners[i] = new[] { (i & 1) == 0 ? -x : x, (i & 2) == 0 ? 0 : y, (i & 4) == 0 ? -z : z };
		// Each face: its outward normal and its corners counter-clockwise seen from outside.
		var faces = new[] {
			(new[] { -1f, 0, 0 }, new[] { 0, 4, 6, 2 }), (new[] { 1f, 0, 0 }, new[] { 1, 3, 7, 5 }),
			(new[] { 0f, -1, 0 }, new[] { 0, 1, 5, 4 }), (new[] { 0f, 1, 0 }, new[] { 2, 6, 7, 3 }),
			(new[] { 0f, 0, -1 }, new[] { 0, 2, 3, 1 }), (new[] { 0f, 0, 1 }, new[] { 4, 5, 7, 6 }) };
		binary(Path.Combine(dir, name + ".vbuf"), w =>
		{
			w.Write(0x46554256); w.Write(1); w.Write(3); w.Write(32); w.Write(36);
			w.Write("POSITION"); w.Write(3); w.Write(0); w.Write("TEXCOORD"); w.Write(2); w.Write(12); w.Write("NORMAL"); w.Write(3); w.Write(20);
			foreach (var (normal, quad) in faces)
				foreach (int corner in new[] { quad[0], quad[1], quad[2], quad[0], quad[2], quad[3] })
				{
					foreach (float f in corners[corner]) w.Write(f);
					w.Write(0f); w.Write(0f);
					foreach (float f in normal) w.Write(f);
				}
		});
		binary(Path.Combine(dir, "blank.material"), w =>
		{
			w.Write("Base"); w.Write(3);
			w.Write(3342671013u); w.Write("blank_diffuse"); w.Write(391993683u); w.Write("blank_ramp"); w.Write(2848336197u); w.Write("blank_parameter");
			w.Write(0);
		});
		texel(Path.Combine(dir, "blank_diffuse.raw.texture"), new[] { 0xFF906050u });   // a dark blue grey (ABGR)
		texel(Path.Combine(dir, "blank_ramp.raw.texture"), new[] { 0xFF404040u, 0xFFFFFFFFu }); // faces turned from the light darker
		texel(Path.Combine(dir, "blank_parameter.raw.texture"), new[] { 0xFF000000u });  // no specular, no glow
	}
}
