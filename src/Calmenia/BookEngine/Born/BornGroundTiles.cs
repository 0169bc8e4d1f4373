/*
 * In the editor only, outside play mode, builds a WIDTH by DEPTH grid of sprite layers showing
 * tileTexture under this object's layer, adding the AULayer first if it is missing. Existing
 * children are destroyed first, so each edit-mode Start rebuilds the grid from empty. In play mode
 * the saved tiles are left as they are.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;

	using Calmenia.BookEngine.Facade;

	[ExecuteInEditMode]
	public class BornGroundTiles : MonoBehaviour {
		private const int WIDTH = 8;
		private const int DEPTH = 16;
		public Texture tileTexture;

		private AULayer _layer;

		private void Start() {
			_layer = GetComponent<AULayer>();

			if (!_layer) {
				_layer = gameObject.AddComponent<AULayer>();
			}

			_layer.manualZ = true;
			_layer.childrenTouchDisabled = true;

			if (!Application.isPlaying) {
				// The loop runs backwards because detaching a child shifts the indices of the ones
				// after it.
				for (int i = _layer.childCount - 1; i >= 0; i--) {
					AULayer child = _layer.GetChild(i);
					child.parent = null;
					DestroyImmediate(child.gameObject);
				}

				if (tileTexture) {
					for (int i = 0; i < WIDTH; i++) {
						for (int j = 0; j < DEPTH; j++) {
							AULayer layer = AUInstantiator.CreateSpriteLayer();
							layer.name = "Tile";
							layer.manualZ = true;

							layer.GetComponent<AUSprite>().SetImage(tileTexture.name);

							Vector2 sprite_size = layer.size;

							layer.parent = _layer;
							layer.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
							layer.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
							layer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

							// -WIDTH / 2 is integer division giving -4, so the columns run from -4
							// to 3 tile widths. For example, i=0 gives x = -4 * width and i=7
							// gives 3 * width.
							float relative_x = sprite_size.x * (-WIDTH / 2 + i);
							float relative_z = sprite_size.y * j;

							layer.position = new Vector2(relative_x, relative_z);
						}
					}
				}
			}
		}

		private void Update() {
		}
	}
}
