using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Builds the sprite and plane layers a scene transition draws with.
	/// </summary>
	public static class AUInstantiator
	{
		public static AULayer CreateSpriteLayer()
		{
			GameObject go = new GameObject();
			go.AddComponent(typeof(AULayer));
			go.AddComponent(typeof(AUSprite));
			go.name = "Sprite";
			return go.GetComponent<AULayer>();
		}

		public static AULayer CreatePlaneLayer()
		{
			GameObject go = new GameObject();
			go.AddComponent(typeof(AULayer));
			go.AddComponent(typeof(AUPlane));
			go.name = "Plane";
			return go.GetComponent<AULayer>();
		}
	}
}
