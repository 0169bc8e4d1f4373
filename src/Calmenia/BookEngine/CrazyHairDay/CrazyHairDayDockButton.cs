/*
 * Arrow button of the dock whose normal and pressed images are named from templates, where a run
 * of '#' is replaced by the current page number.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace Calmenia.BookEngine.CrazyHairDay {
	public class CrazyHairDayDockButton : AUButton {
		[SerializeField] private string _defaultImageNameTemplate;
		[SerializeField] private string _pressedImageNameTemplate;
		
		#region Properties
		public string defaultImageNameTemplate 
		{
			get {return _defaultImageNameTemplate;}
			set {_defaultImageNameTemplate = value;}
		}
		
		public string pressedImageNameTemplate 
		{
			get {return _pressedImageNameTemplate;}
			set {_pressedImageNameTemplate = value;}
		}
		#endregion
		
		public void SetPageIndex(int pageIdx)
		{
			base.defaultImageName = GetIndexImageName(_defaultImageNameTemplate, pageIdx);
			base.pressedImageName = GetIndexImageName(_pressedImageNameTemplate, pageIdx);
		}
		
		private string GetIndexImageName(string template, int pageIdx)
		{
			// The pad width is the count of every '#' in the template. Example: "arrow_##" with
			// page 3 becomes "arrow_03".
			int numOfZero = Regex.Matches(template, "#").Count;
			string format = string.Empty;
			for (int i = 0; i < numOfZero; i++){
				format += "0";
			}
			return Regex.Replace(template,"#+",pageIdx.ToString(format));
		}		
	}
}
