using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Packs shapes into a region for the particle pages to place their leaves, stars and lanterns
	/// on: into the letters of a text (the child's name, drawn in a 5x7 block letter, one shape per
	/// lit cell, centred on x = 0 and standing on y = 0), or over a texture (one shape per grid cell,
	/// at its pixel position, where the texture is opaque or everywhere). Each shape gets a small
	/// random size and turn so the pattern looks hand-placed.
	/// </summary>
	public class ParticlePack : MonoBehaviour
	{
		public class shape
		{
			public Vector3 m_position;
			public Vector3 m_init_position;
			public float m_rotate_angle;
			public float m_width;
			public float m_height;
			public float m_lifetime;
			public float m_startlifetime;
			public Color m_color = Color.white;
			public Color m_start_color = Color.white;
		}

		private const int GLYPH_WIDTH = 5;
		private const int GLYPH_HEIGHT = 7;
		// 5x7 bitmaps of A to Z, row by row from the top.
		private static readonly string[] GLYPHS = {
			"01110100011000111111100011000110001", "11110100011000111110100011000111110",
			"01110100011000010000100001000101110", "11110100011000110001100011000111110",
			"11111100001000011110100001000011111", "11111100001000011110100001000010000",
			"01110100011000010111100011000101111", "10001100011000111111100011000110001",
			"01110001000010000100001000010001110", "00111000100001000010000101001001100",
			"10001100101010011000101001001010001", "10000100001000010000100001000011111",
			"10001110111010110101100011000110001", "10001100011100110101100111000110001",
			"01110100011000110001100011000101110", "11110100011000111110100001000010000",
			"01110100011000110001101011001001101", "11110100011000111110101001001010001",
			"01111100001000001110000010000111110", "11111001000010000100001000010000100",
			"10001100011000110001100011000101110", "10001100011000110001100010101000100",
			"10001100011000110101101011010101010", "10001100010101000100010101000110001",
			"10001100010101000100001000010000100", "11111000010001000100010001000011111",
		};

		public string text = string.Empty;
		/// <summary>
		/// Height of a letter in the page's units.
		/// </summary>
		public float m_letter_height = 210f;
		/// <summary>
		/// Pixels between two shapes when packing a texture.
		/// </summary>
		public int m_texture_step = 12;

		private List<shape> m_pack_shapes = new List<shape>();

		public List<shape> PackShapes {
			get { return m_pack_shapes; }
		}

		/// <summary>
		/// Packs the letters of text; characters other than letters leave a gap.
		/// </summary>
		public void StartParticlePacking()
		{
			m_pack_shapes = new List<shape>();
			float cell = m_letter_height / GLYPH_HEIGHT;
			string letters = text.ToUpperInvariant();
			float left = -(letters.Length * (GLYPH_WIDTH + 1) - 1) * cell / 2f;
			for (int i = 0; i < letters.Length; i++) {
				int glyph = letters[i] - 'A';
				if (glyph < 0 || glyph >= GLYPHS.Length) continue;
				for (int row = 0; row < GLYPH_HEIGHT; row++) {
					for (int col = 0; col < GLYPH_WIDTH; col++) {
						if (GLYPHS[glyph][row * GLYPH_WIDTH + col] == '1') {
							float x = left + (i * (GLYPH_WIDTH + 1) + col + 0.5f) * cell;
							float y = (GLYPH_HEIGHT - row - 0.5f) * cell;
							AddShape(new Vector3(x, y, 0f), cell);
						}
					}
				}
			}
		}

		/// <summary>
		/// Packs the texture in a grid of m_texture_step pixels: everywhere with fill_whole_texture,
		/// else only where the texture is more opaque than not.
		/// </summary>
		public void StartParticlePackingFromTexture(Texture2D texture, bool fill_whole_texture)
		{
			m_pack_shapes = new List<shape>();
			for (int y = m_texture_step / 2; y < texture.height; y += m_texture_step) {
				for (int x = m_texture_step / 2; x < texture.width; x += m_texture_step) {
					if (fill_whole_texture || texture.GetPixel(x, y).a > 0.5f) {
						AddShape(new Vector3(x, y, 0f), m_texture_step);
					}
				}
			}
		}

		private void AddShape(Vector3 position, float size)
		{
			shape one_shape = new shape();
			one_shape.m_position = position;
			one_shape.m_init_position = position;
			one_shape.m_width = one_shape.m_height = size * Random.Range(0.8f, 1.2f);
			one_shape.m_rotate_angle = Random.Range(0f, 360f);
			m_pack_shapes.Add(one_shape);
		}
	}
}
