/*
 * Button that shows its default image while enabled and the named gray image while disabled,
 * recording the default image name on its first enable or disable.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {
	[AddComponentMenu("Calmenia/AU Gray Button")]
	public class AUGrayButton : AUButton {

		string _defaultImage;

		[SerializeField]
		string _grayImageName;

		public string grayImageName {
			get 	{ return _grayImageName; }
			set 	{ _grayImageName = value; }
		}

		void OnEnable() {
			if (_defaultImage == null) {
				_defaultImage = defaultImageName;
			}
			sprite.SetImage(_defaultImage);
		}

		void OnDisable() {
			if (isHeld) { //to cover prefab instantiation case
				_fingerId = -1;
			}
			if (_defaultImage == null) {
				_defaultImage = defaultImageName;
			}
			sprite.SetImage(_grayImageName);
		}

	}


}
