/*
 * Renders this layer's subtree through its own orthographic camera into a texture, then shows that
 * texture on a sprite child of the same layer. Awake moves every descendant onto layer 8, which is
 * the only layer the new camera draws. It creates a render texture sized to the layer and places
 * the camera at the layer's centre, so the camera's view covers the layer exactly.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	using Calmenia.BookEngine.Facade;

	public class BornOrthographicBaseLayer : MonoBehaviour {
		private const int ORTHOGRAPHIC_LAYER = 8;

		private AULayer _baseLayer;
		private AULayer _orthoRenderTexLayer;
		private RenderTexture _orthoRenderTex;

		private AULayer _orthoCamLayer;
		private Camera _orthoCam;

		private void Awake() {
			_baseLayer = GetComponent<AULayer>();
			_baseLayer.manualZ = true;

			// This runs before the sprite and camera children are created, so those two keep their
			// default layer and the camera does not draw its own output.
			SetLayerRecursively(ORTHOGRAPHIC_LAYER);
			_orthoRenderTexLayer = new GameObject("Orthographic Render Texture").AddComponent<AULayer>();
			_orthoRenderTexLayer.manualZ = true;
			_orthoRenderTexLayer.parent = _baseLayer;
			_orthoRenderTexLayer.transform.localPosition = Vector3.zero;
			_orthoRenderTexLayer.transform.localEulerAngles = Vector3.zero;
			_orthoRenderTexLayer.transform.localScale = Vector3.one;

			_orthoRenderTex = new RenderTexture((int)_baseLayer.size.x, (int)_baseLayer.size.y, 24, RenderTextureFormat.ARGB32);

			AUSprite sprite = _orthoRenderTexLayer.gameObject.AddComponent<AUSprite>();
			sprite.texture = _orthoRenderTex;
			sprite.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended");

			_orthoCamLayer = new GameObject("Orthographic Camera").AddComponent<AULayer>();
			_orthoCamLayer.parent = _baseLayer;
			_orthoCamLayer.transform.localEulerAngles = Vector3.zero;
			_orthoCamLayer.position = _baseLayer.size / 2.0f;
			_orthoCamLayer.scale = Vector2.one;

			_orthoCam = _orthoCamLayer.gameObject.AddComponent<Camera>();
			_orthoCam.orthographic = true;
			// This is half the layer height converted to world units. For example, a layer 768
			// high at unit scale gives a size of 384.
			_orthoCam.orthographicSize = _baseLayer.size.y / 2.0f * _orthoCam.transform.lossyScale.y;
			_orthoCam.aspect = _baseLayer.size.x / _baseLayer.size.y;
			_orthoCam.near = 0.0f;
			_orthoCam.far = -_orthoCamLayer.transform.localPosition.z;
			_orthoCam.cullingMask = (1 << ORTHOGRAPHIC_LAYER);
			_orthoCam.depth = -10.0f;
			_orthoCam.targetTexture = _orthoRenderTex;
			_orthoCam.clearFlags = CameraClearFlags.SolidColor;
			// The clear colour is fully transparent, so areas the content does not cover stay
			// see-through in the alpha-blended sprite.
			_orthoCam.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		private void Start() {

		}

		private void Update() {

		}

		private void SetLayerRecursively(int targetLayer) {
			Queue<GameObject> q = new Queue<GameObject>();
			q.Enqueue(gameObject);
			
			while (q.Count != 0) {
				GameObject go = q.Dequeue();
				go.layer = targetLayer;
				
				foreach (Transform child in go.transform) {
					q.Enqueue(child.gameObject);
				}
			}
		}
	}
}
