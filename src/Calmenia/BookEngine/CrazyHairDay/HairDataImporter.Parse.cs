using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public partial class HairDataImporter
	{
		/// <summary>
		/// Reads one line of hair data. A strand starts with a header line naming its hair style
		/// (the first of the given style names that the line contains gives the material id, and
		/// that material's margin is the strand's width); each following line is a point "x y" or
		/// "x y z". False for a blank line, a header of no given style, or a bad point.
		/// </summary>
		private static bool ParseHairInfo(string line, List<string> hair_style_names, List<float> material_margin_w, out bool is_header, out int material_id, out Vector3 pos, out float w)
		{
			is_header = false;
			material_id = 0;
			pos = Vector3.zero;
			w = 0;
			string[] fields = line.Split(new char[] { ' ', ',', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length == 0) return false;

			float x, y, z = 0;
			if (!float.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)) {
				material_id = hair_style_names.FindIndex(name => line.Contains(name));
				if (material_id < 0 || material_id >= material_margin_w.Count) return false;
				is_header = true;
				w = material_margin_w[material_id];
				return true;
			}
			if (fields.Length < 2 || !float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return false;
			if (fields.Length > 2 && !float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)) return false;
			pos = new Vector3(x, y, z);
			return true;
		}
	}
}
