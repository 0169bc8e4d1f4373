/*
 * Clips a set of layers to this layer's rectangle by giving them materials that carry a clip
 * rectangle and this layer's world-to-local matrix. AddLayer walks a layer's children first,
 * records the layer, and gives each layer that is not itself a clipping layer a clipping material,
 * with one material per texture. RemoveLayer walks the children the same way and either restores a
 * layer's material or drops its texture entry. Start seeds the texture table from the serialized
 * layer list, and Update pushes the rectangle and matrix into every listed layer's shared material
 * each frame, so the clip follows this layer's transform.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
	[ExecuteInEditMode]
	public class AUClippingLayer : AULayer
	{
		/// <summary>
		/// Local-space clip rectangle, recomputed from size and anchor by CalculateClippedRect.
		/// </summary>
		[SerializeField]
		private Rect					_clippedRect;
		[SerializeField]
		private List<AULayer>			_layerList = new List<AULayer>();

		/// <summary>
		/// One clip material per texture, so layers drawing the same texture share one material.
		/// Like the next table, it is not serialized and is rebuilt in Start.
		/// </summary>
		[System.NonSerialized]
		private Dictionary<Texture2D, Material>	_textureToClipMaterialTable = new Dictionary<Texture2D, Material>();
		/// <summary>
		/// Each layer's material from before ApplyClipMaterial swapped it, read back by
		/// RemoveLayer.
		/// </summary>
		[System.NonSerialized]
		private Dictionary<AULayer, Material>	_layerToOriginalMaterialTable = new Dictionary<AULayer, Material>();

		void Start ()
		{
			// Runs only on an empty table. Each listed layer's current shared material becomes the
			// clip material for its texture, and the first layer wins when two share a texture.
			if (_textureToClipMaterialTable.Count == 0) {
				for (int i = 0; i < _layerList.Count; i++) {
					if (_layerList [i].renderer != null) {
						Material mat = _layerList [i].renderer.sharedMaterial;
						if (mat != null) {
							Texture2D tex = mat.mainTexture as Texture2D;
							if (tex != null && !_textureToClipMaterialTable.ContainsKey (tex)) {
								_textureToClipMaterialTable.Add (tex, mat);
							}
						}
					}
				}

				CalculateClippedRect ();
				ApplyMaterialProperties ();
			}
		}

		void Update ()
		{
			ApplyMaterialProperties ();
		}

		public void AddLayer(AULayer layer)
		{

			// add children layers
			for (int i = 0; i < layer.childCount; i++) {
				// Children are added before the parent, so a whole subtree is clipped.
				// Already-listed children are skipped by the HasLayer check.
				AddLayer (layer.GetChild (i));
			}

			if (HasLayer (layer)) {
				return;
			}
			
			_layerList.Add (layer);
			
			if	(layer.renderer == null || layer.renderer.sharedMaterial == null) {
				return;
			}
			
			AUClippingLayer clippingLayer	= layer as AUClippingLayer;
			
			// Nested clipping layers are listed but keep their own material.
			if	(clippingLayer != null) {
				return;
			}

			ApplyClipMaterial (layer);
		}

		public bool RemoveLayer (AULayer layer)
		{
			// remove children layers
			for (int i = 0; i < layer.childCount; i++) {
				RemoveLayer (layer.GetChild (i));
			}

			// Returns false for a layer that is not listed, even though its children have already
			// been processed above.
			if (HasLayer (layer)) {
				_layerList.Remove (layer);
			} else {
				return false;
			}
			
			if	(layer.renderer != null) {
				// The texture entry is dropped only when no remaining layer still uses the same
				// material; otherwise the layer gets back the material it had before it was added.
				bool needToRemoveMaterial = true;
				for (int i = 0; i < _layerList.Count; i++) {
					if (_layerList [i].renderer != null && _layerList [i].renderer.sharedMaterial == layer.renderer.sharedMaterial) {
						needToRemoveMaterial	= false;
						Material originalMaterial;
						_layerToOriginalMaterialTable.TryGetValue (layer, out originalMaterial);
						layer.renderer.material	= originalMaterial;
						break;
					}
				}
				
				if	(needToRemoveMaterial && layer.renderer.sharedMaterial != null) {
					Texture2D tex = layer.renderer.sharedMaterial.mainTexture as Texture2D;
					if (tex != null && _textureToClipMaterialTable.ContainsKey(tex)) {
						_textureToClipMaterialTable.Remove (tex);
					}
				}
			}
			return true;
		}

		public AULayer[] ClipLayers()
		{
			// Returns a copy, so callers cannot change the internal list.
			AULayer[] clipLayers = new AULayer[_layerList.Count];
			for (int i = 0; i < _layerList.Count; i++) {
				clipLayers[i] = _layerList[i];
			}
			return clipLayers;
		}

		public int ClipLayerCount()
		{
			return _layerList.Count;
		}

		public int ClipMaterialCount()
		{
			return _textureToClipMaterialTable.Count;
		}

		public Material[] ClipMaterials()
		{
			Material[] clipMaterials = new Material[_textureToClipMaterialTable.Count];
			int i = 0;
			foreach (KeyValuePair<Texture2D, Material> pair in _textureToClipMaterialTable) {
				clipMaterials[i] = pair.Value;
				i++;
			}
			return clipMaterials;
		}

		public void Clear()
		{
			_layerList.Clear();
			_textureToClipMaterialTable.Clear();
			_layerToOriginalMaterialTable.Clear();
		}

		public bool HasLayer (AULayer layer)
		{
			for (int i = 0; i < _layerList.Count; i++) {
				if (_layerList [i] == layer) {
					return true;
				}
			}
			return false;
		}

		private void ApplyClipMaterial (AULayer layer)
		{
			Renderer	renderer = layer.renderer;
			
			if (renderer != null && renderer.sharedMaterial != null) {
				// Records the original before the swap, so RemoveLayer can restore it.
				_layerToOriginalMaterialTable [layer] = renderer.sharedMaterial;
				Texture2D tex	= renderer.material.mainTexture as Texture2D;
				
				if (tex != null) {
					// The first layer with a given texture gets a new clipping material seeded
					// with the current rectangle and matrix. Later layers with that texture reuse
					// the same material.
					if (!_textureToClipMaterialTable.ContainsKey (tex)) {
						renderer.material = new Material(Shader.Find("ex2D/Alpha Blended (Clipping)"));
						renderer.material.mainTexture = tex;
						CalculateClippedRect ();
						// Packs center x, center y, width and height, the same layout
						// ApplyMaterialProperties writes.
						Vector4 clippedRect = new Vector4(_clippedRect.center.x, _clippedRect.center.y, _clippedRect.width, _clippedRect.height);
						renderer.material.SetVector("_ClipRect", clippedRect);
						renderer.material.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);
						
						_textureToClipMaterialTable.Add (tex, renderer.material);
					} else {
						renderer.material = _textureToClipMaterialTable [tex];
					}
				}
			}
		}

		/// <summary>
		/// For a 200 by 100 size: Center gives (-100,-50,200,100), BottomLeft gives posX -100 and
		/// posY 50, so (0,0,200,100), and TopLeft gives (0,-100,200,100). Anchors not handled fall
		/// back to Center.
		/// </summary>
		private void CalculateClippedRect()
		{
			float	halfWidth	= size.x * 0.5f;
			float	halfHeight	= size.y * 0.5f;
			
			float	posX		= 0.0f;
			float	posY		= 0.0f;
			
			switch (anchor) {
			case Anchor.Center:
				posX		= 0.0f;
				posY		= 0.0f;
				break;
			case Anchor.BottomLeft:
				posX		= -halfWidth;
				posY		= halfHeight;
				break;
			case Anchor.TopLeft:
				posX		= -halfWidth;
				posY		= -halfHeight;
				break;
			case Anchor.BottomCenter:
				posX		= 0.0f;
				posY		= halfHeight;
				break;
			case Anchor.TopCenter:
				posX		= 0.0f;
				posY		= -halfHeight;
				break;
			default:
				posX		= 0.0f;
				posY		= 0.0f;
				break;
			}
			
			_clippedRect	= new Rect(-posX-halfWidth, posY-halfHeight, size.x, size.y);
		}

		private void ApplyMaterialProperties()
		{
			// Writes to shared materials, so a material shared by several layers is set once per
			// layer that uses it. The matrix is re-read each call, so moving this layer moves the
			// clip.
			Vector4	clippedRect = new Vector4(_clippedRect.center.x, _clippedRect.center.y, _clippedRect.width, _clippedRect.height);

			for (int i = 0; i < _layerList.Count; i++) {
				if (_layerList [i].renderer != null && _layerList [i].renderer.sharedMaterial != null) {
					Material sharedMaterial	= _layerList [i].renderer.sharedMaterial;
					
					sharedMaterial.SetVector("_ClipRect", clippedRect);
					sharedMaterial.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);
				}
			}
		}
	}
}
