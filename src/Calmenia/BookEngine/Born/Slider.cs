/*
 * Holds one adjustable parameter. The default, range and step are fixed at construction, the
 * current value is mutable and starts at the default, and a list of labels for discrete values is
 * filled by callers.
 */
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	public class Slider
	{
		private List<string> discreteValueText;

		public Slider(float defaultValue, float minimum, float maximum, float increment, string description)
		{
			this.Default = defaultValue;
			this.Value = defaultValue;
			this.Minimum = minimum;
			this.Maximum = maximum;
			this.Increment = increment;
			this.Description = description;
			this.discreteValueText = new List<string>();
		}


		public string Description
		{
			get;
			set;
		}

		public float Default
		{
			get;
			private set;
		}

		public float Minimum
		{
			get;
			private set;
		}

		public float Maximum
		{
			get;
			private set;
		}

		public float Increment
		{
			get;
			private set;
		}

		public float Value
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the live list rather than a copy, so labels that callers add are kept here.
		/// </summary>
		public IList<string> DiscreteValueText
		{
			get
			{
				return this.discreteValueText;
			}
		}
	}
}
