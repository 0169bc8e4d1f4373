/*
 * Parsers that turn configuration strings into colors, one- or two-value dimensions and
 * PageManager.LanguageVersion values. Each constructor parses at once into public fields.
 * Malformed input is not caught, so any Parse, Substring or token-index exception reaches the
 * caller.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	public class ColorRGBA
	{
		public float[] rgba;
		public Color colorVector;

		/// <summary>
		/// Removes "rgba" and the parentheses, then splits on commas: "rgba(1, 0.5, 0, 1)" gives 1,
		/// 0.5, 0, 1. InvariantCulture keeps '.' as the decimal point under any locale.
		/// </summary>
		public ColorRGBA(string color)
		{
			color = color.Replace("rgba", string.Empty);
			color = color.Replace("(", string.Empty);
			color = color.Replace(")", string.Empty);
			rgba = new float[4];
			string[] tokens = color.Split(new Char[] { ',' });
			
			rgba[0] = float.Parse(tokens[0].Trim(), CultureInfo.InvariantCulture);
			rgba[1] = float.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
			rgba[2] = float.Parse(tokens[2].Trim(), CultureInfo.InvariantCulture);
			rgba[3] = float.Parse(tokens[3].Trim(), CultureInfo.InvariantCulture);
			colorVector = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
		}
	}
	
	public class Dimension
	{
		public string coordspase;
		public int size;

		/// <summary>
		/// The text before '(' becomes coordspase and the text inside the parentheses becomes the
		/// size. "object(50%)" gives "object" and 50; any other space has "px" stripped, so
		/// "x(120px)" gives 120.
		/// </summary>
		public Dimension(string position)
		{
			position = position.Trim();
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			if (coordspase == "object") 
			{
				size = int.Parse(position.Replace("%", string.Empty).Trim());
			}
			else 
			{
				size = int.Parse(position.Replace("px", string.Empty).Trim());
			}
		}
	}

	public class Dimension2d
	{
		public string coordspase;
		public int x;
		public int y;
		/// <summary>
		/// Same split as Dimension, but the inside is split on a comma: "object(10%, 20%)" gives x
		/// 10 and y 20.
		/// </summary>
		public Dimension2d(string position)
		{
			position = position.Trim();
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			string[] tokens = position.Split(new Char[] { ',' });
			if (coordspase == "object") 
			{
				x = int.Parse(tokens[0].Replace("%", string.Empty).Trim());
				y = int.Parse(tokens[1].Replace("%", string.Empty).Trim());
			}
			else 
			{
				x = int.Parse(tokens[0].Replace("px", string.Empty).Trim());
				y = int.Parse(tokens[1].Replace("px", string.Empty).Trim());
			}
		}
	}

	public class Language
	{
		public PageManager.LanguageVersion val;
		/// <summary>
		/// Only these four exact lowercase names match. Any other string leaves val at the enum's
		/// default zero value.
		/// </summary>
		public Language(string language_string)
		{
			if (language_string == "english")
				val = PageManager.LanguageVersion.ENGLISH;
			else if (language_string == "chinese")
				val = PageManager.LanguageVersion.CHINESE;
			else if (language_string == "german")
				val = PageManager.LanguageVersion.GERMAN;
			else if (language_string == "thai")
				val = PageManager.LanguageVersion.THAI;
		}
	}
}
