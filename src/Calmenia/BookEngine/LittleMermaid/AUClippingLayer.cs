/*
 * Clips a set of layers to this layer's rectangle by giving their renderers clipping-shader
 * materials. All listed layers with the same main texture share one such material. AddLayer and
 * RemoveLayer handle a layer's children first and keep _layerList, the texture-to-material table
 * and each layer's previous material in step. The two tables are not serialized, so Start rebuilds
 * the texture table from the serialized list when it is empty. Every Update pushes the clip
 * rectangle and this layer's world-to-local matrix into each listed layer's shared material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
	[ExecuteInEditMode]
	public class AUClippingLayer : AULayer
	{
		[SerializeField]
		// The clipping rect used in all materials of child AULayers
		private Rect _clippedRect;

		[SerializeField]
		private List<AULayer> _layerList = new List<AULayer>();

		[System.NonSerialized]
		// The textures and materials that will received clipped produces
		private Dictionary<Texture2D, Material> _textureToClipMaterialTable = new Dictionary<Texture2D, Material>();

		[System.NonSerialized]
		// The materials the listed layers had before they were given clipping materials
		private Dictionary<AULayer, Material> _layerToOriginalMaterialTable = new Dictionary<AULayer, Material>();

		private void Start()
		{
			// After loading, only _layerList survives. Each listed layer's current shared material
			// is recorded under its main texture, and when several layers share a texture the
			// first one seen wins.
			if (_textureToClipMaterialTable.Count == 0)
			{
				for (int i = 0; i < _layerList.Count; i++)
				{
					if (_layerList[i].renderer != null)
					{
						Material sharedMaterial = _layerList [i].renderer.sharedMaterial;
						// If the material is null, the renderer probably cannot be applyied materials
						// Skip for now (may cause unexpected behavior)
						if (sharedMaterial != null)
						{
							Texture2D mainTexture = sharedMaterial.mainTexture as Texture2D;
							if (mainTexture != null && !_textureToClipMaterialTable.ContainsKey(mainTexture))
							{
								_textureToClipMaterialTable.Add(mainTexture, sharedMaterial);
							}
						}
					}
				}
				CalculateClippedRect();
				ApplyMaterialProperties();
			}
		}

		private void Update()
		{
			// Runs every frame, in the editor too, so moving or rotating this layer updates
			// _ClipMatrix at once. _clippedRect itself is recomputed only in Start and when a new
			// clip material is made.
			ApplyMaterialProperties();
		}

		public void AddLayer(AULayer layer)
		{
			// Children are added first, so they get listed even when this layer is already in the
			// list.
			int childCount = layer.childCount;
			for (int i = 0; i < childCount; i++)
			{
				AddLayer(layer.GetChild(i));
			}

			if (HasLayer(layer))
				return;

			_layerList.Add(layer);

			// A layer without a renderer or material stays listed but gets no clip material. A
			// nested AUClippingLayer is listed but keeps its own material.
			if (layer.renderer == null || layer.renderer.sharedMaterial == null)
				return;

			AUClippingLayer clippingLayer = layer as AUClippingLayer;
			if (clippingLayer != null)
				return;

			ApplyClipMaterial(layer);
		}

		public bool RemoveLayer(AULayer layer)
		{
			// Children are removed first even when this layer turns out not to be listed; in that
			// case the method returns false.
			int childCount = layer.childCount;
			for (int i = 0; i < childCount; i++)
			{
				RemoveLayer(layer.GetChild(i));
			}

			if (HasLayer(layer))
			{
				_layerList.Remove(layer);
			}
			else
				return false;

			if (layer.renderer != null)
			{
				// The flag ends up true when no other listed layer shares this material. Only then
				// is the texture's table entry dropped; otherwise the removed layer gets back the
				// material it had before it was added.
				bool foundSameSharedMaterial = true;
				// Find the same shared materials. Reset the changed if found.
				for (int i = 0; i < _layerList.Count; i++)
				{
					if (_layerList[i].renderer != null && _layerList[i].renderer.sharedMaterial == layer.renderer.sharedMaterial)
					{
						foundSameSharedMaterial = false;
						Material originalMaterial;
						_layerToOriginalMaterialTable.TryGetValue(layer, out originalMaterial);
						layer.renderer.material = originalMaterial;
						break;
					}
				}
				// remove (texture to material) kv if no child layer has ...
				if (foundSameSharedMaterial && layer.renderer.sharedMaterial != null)
				{
					Texture2D mainTexture = layer.renderer.sharedMaterial.mainTexture as Texture2D;
					if (mainTexture != null && _textureToClipMaterialTable.ContainsKey(mainTexture))
					{
						_textureToClipMaterialTable.Remove(mainTexture);
                    }
				}
			}

			return true;
		}

		public AULayer[] ClipLayers()
		{
			// Returns a copy, so changing the returned array does not change the list.
			AULayer[] layers = new AULayer[_layerList.Count];
			for (int i = 0; i < _layerList.Count; i++)
			{
				layers[i] = _layerList[i];
			}
			return layers;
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
			Material[] materials = new Material[_textureToClipMaterialTable.Count];
			int index = 0;
			// The order follows the dictionary's enumeration, not the order in which layers were
			// added.
			foreach (var item in _textureToClipMaterialTable)
			{
				materials[index] = item.Value;
				index++;
			}
			return materials;
		}

		public void Clear()
		{
			// Clears bookkeeping only; renderers keep whatever material they currently have.
			_layerList.Clear();
			_textureToClipMaterialTable.Clear();
			_layerToOriginalMaterialTable.Clear();
		}

		public bool HasLayer(AULayer layer)
		{
			for (int i = 0; i < _layerList.Count; i++)
			{
				// Compares by reference and scans the whole list on each lookup.
				if (_layerList[i] == layer)
					return true;
			}
			return false;
		}

		private void ApplyClipMaterial(AULayer layer)
		{
			Renderer renderer = layer.renderer;
			if (renderer != null && renderer.sharedMaterial != null)
			{
				// The pre-clip material is recorded on every call, overwriting any earlier entry
				// for this layer; RemoveLayer restores it from here.
				_layerToOriginalMaterialTable[layer] = renderer.sharedMaterial;
				Texture2D mainTexture = renderer.material.mainTexture as Texture2D;

				if (mainTexture != null)
				{
					// The first layer with a given texture gets a new clip material, filled with
					// the current rectangle and matrix and registered for reuse.
					if (!_textureToClipMaterialTable.ContainsKey(mainTexture))
					{
						renderer.material = new Material(Shader.Find("ex2D/Alpha Blended (Clipping)"));

						renderer.material.mainTexture = mainTexture;

						CalculateClippedRect();
						Vector4 clippedRectVector = new Vector4(_clippedRect.center.x, _clippedRect.center.y, _clippedRect.width, _clippedRect.height);

						renderer.material.SetVector("_ClipRect", clippedRectVector);
						renderer.material.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);

						_textureToClipMaterialTable.Add(mainTexture, renderer.material);
					}
					else
					{
						// Later layers with the same texture share the registered material, so one
						// SetVector call in Update reaches all of them.
						renderer.material = _textureToClipMaterialTable[mainTexture];
					}
				}
			}
		}

		private void CalculateClippedRect()
		{
			// width and height hold half sizes. Example with size (200,100): Center gives rect
			// (-100,-50,200,100). BottomLeft gives pivot (-100,50) and rect (0,0,200,100). TopLeft
			// gives pivot (-100,-50) and rect (0,-100,200,100). Any other anchor uses the Center
			// layout.
			var width = size.x / 2;
			var height = size.y / 2;

			var pivotX = 0f;
			var pivotY = 0f;

			switch (anchor)
			{
			case AULayer.Anchor.Center:
				pivotX = 0f;
				pivotY = 0f;
				break;
			case AULayer.Anchor.BottomLeft:
				pivotX = -width;
				pivotY = height;
				break;
			case AULayer.Anchor.TopLeft:
				pivotX = -width;
				pivotY = -height;
				break;
			case AULayer.Anchor.BottomCenter:
				pivotX = 0;
				pivotY = height;
				break;
			case AULayer.Anchor.TopCenter:
				pivotX = 0;
				pivotY = -height;
				break;
			default:
				pivotX = 0f;
				pivotY = 0f;
				break;
			}

			_clippedRect = new Rect(-pivotX - width, pivotY - height, size.x, size.y);
		}

		private void ApplyMaterialProperties()
		{
			// The shader receives the rectangle as (center x, center y, width, height), for
			// example (100,50,200,100) for the BottomLeft case above.
			Vector4 clippedRectVector = new Vector4(_clippedRect.center.x, _clippedRect.center.y, _clippedRect.width, _clippedRect.height);

			for (int i = 0; i < _layerList.Count; i++)
			{
				if (_layerList[i].renderer != null && _layerList[i].renderer.sharedMaterial != null)
				{
					Material material = _layerList[i].renderer.sharedMaterial;
					material.SetVector("_ClipRect", clippedRectVector);
					material.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);
				}
			}
		}
	}
}
