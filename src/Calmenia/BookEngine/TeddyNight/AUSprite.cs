using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// The image a layer shows: an element of its atlas, picked by name or index, or a whole
	/// texture. Building the quad for it is the renderer's part and is not done here.
	/// </summary>
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Sprite")]
	public class AUSprite : MonoBehaviour
	{
		[SerializeField]
		string _imageName = string.Empty;
		[SerializeField]
		exAtlas _atlas;
		Texture _texture;

		public string imageName
		{
			get { return _imageName; }
		}

		/// <summary>
		/// A plain texture replaces the atlas; the image takes the texture's name.
		/// </summary>
		public Texture texture
		{
			get { return _texture; }
			set {
				_texture = value;
				_atlas = null;
				_imageName = value ? value.name : string.Empty;
			}
		}

		/// <summary>
		/// Setting the current name again does nothing and still reports success.
		/// </summary>
		public bool SetImage(string targetImageName)
		{
			if (targetImageName == _imageName) return true;
			int index = _atlas ? _atlas.GetIndexByName(targetImageName) : -1;
			if (index == -1) {
				Debug.LogError("Can not set image to " + targetImageName + " because it is not on the current atlas");
				return false;
			}
			return SetImageAtAtlasIndex(index);
		}

		public bool SetImageAtAtlasIndex(int atlasIndex)
		{
			if (!_atlas || atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
				Debug.LogError("Can not set image at atlas index " + atlasIndex);
				return false;
			}
			_imageName = _atlas.elements[atlasIndex].name;
			return true;
		}

		/// <summary>
		/// The quad follows the layer's anchor in the renderer; nothing is kept here for it.
		/// </summary>
		public void OnAnchorChanged()
		{
		}
	}
}
