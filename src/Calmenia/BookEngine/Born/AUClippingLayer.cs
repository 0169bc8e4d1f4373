/*
 * Clips a set of other layers to this layer's rectangle. Each listed layer gets a clipping-shader
 * material carrying the rectangle (_ClipRect) and this layer's world-to-local matrix
 * (_ClipMatrix). Layers with the same main texture share one clip material, indexed by texture,
 * and each layer's prior material is recorded so removal can restore it. Start rebuilds the
 * texture index from the serialized list when it is empty. Update then pushes the rectangle and
 * matrix into every listed layer's material each frame, so moving this layer moves the clip
 * region. It also runs in edit mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	[ExecuteInEditMode]
	public class AUClippingLayer : AULayer
	{
		/// <summary>
		/// Rectangle in this layer's local space, derived from size and anchor by
		/// CalculateClippedRect.
		/// </summary>
		[SerializeField]private Rect _clippedRect = new Rect();
		/// <summary>
		/// Only the list is serialized. After a reload, Start rebuilds the texture table from it,
		/// and nothing refills the original-material table.
		/// </summary>
		[SerializeField]private List<AULayer> _layerList = new List<AULayer>();
		[NonSerialized]private Dictionary<Texture2D, Material> _textureToClipMaterialTable = new Dictionary<Texture2D, Material>();
		/// <summary>
		/// The materials the listed layers had before they were given clip materials.
		/// </summary>
		[NonSerialized]private Dictionary<AULayer, Material> _layerToOriginalMaterialTable = new Dictionary<AULayer, Material>();
		
		private void Start()
		{
			// After loading, each listed layer's current shared material is taken as its clip
			// material, indexed by main texture. When several layers share a texture, the first
			// one in list order wins.
			if(_textureToClipMaterialTable.Count == 0)
			{
				for(int i = 0 ; i < _layerList.Count ; i++)
				{
					if(_layerList[i].renderer != null)
					{						
						var clipMaterial = _layerList[i].renderer.sharedMaterial;
						if(clipMaterial != null)
						{
							var clipTexture = clipMaterial.mainTexture as Texture2D;
							if(clipTexture != null && !_textureToClipMaterialTable.ContainsKey(clipTexture))
							{
								_textureToClipMaterialTable.Add(clipTexture, clipMaterial);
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
			ApplyMaterialProperties();
		}
		
		public void AddLayer(AULayer layer)
		{
			// Children are added first, recursively, so a whole subtree is clipped. A layer
			// already listed is skipped, but its children are still visited.
			for(int i = 0 ; i < layer.childCount ; i++)
			{
				AddLayer(layer.GetChild(i));
			}
			
			if(HasLayer(layer)) { return; }
			
			_layerList.Add(layer);
			
			// Layers without a renderer or material, and nested clipping layers, are listed but
			// keep their own material.
			if(layer.renderer == null || layer.renderer.sharedMaterial == null) { return; }
			
			var clippingLayer = layer as AUClippingLayer;
			if(clippingLayer != null) { return; }
			
			ApplyClipMaterial(layer);
		}
		
		public bool RemoveLayer(AULayer layer)
		{
			// Removes the subtree first. It returns false when the layer itself was not listed,
			// after its children have already been processed.
			for (int i = 0; i < layer.childCount; i++) 
			{
				RemoveLayer(layer.GetChild(i));
			}
			
			if(HasLayer(layer))
			{
				_layerList.Remove(layer);
				
			}
			else { return false; }
			
			if(layer.renderer != null)
			{
				bool noMoreReference = true;
				for (int i = 0; i < _layerList.Count; i++) 
				{
					if(_layerList[i].renderer != null && 
					    _layerList[i].renderer.sharedMaterial == layer.renderer.sharedMaterial)
					{
						noMoreReference = false;				
						Material originalMaterial;
						// TryGetValue leaves originalMaterial null for a layer that never received
						// a clip material, and that null is what gets assigned.
						_layerToOriginalMaterialTable.TryGetValue(layer, out originalMaterial);
						layer.renderer.material = originalMaterial;
						break;
					}
				}
				
				// The texture's entry is dropped only when no remaining listed layer shares this
				// renderer's material; otherwise the layer gets back the material it had before it
				// was added.
				if(noMoreReference && layer.renderer.sharedMaterial != null)
				{
					var texture = layer.renderer.sharedMaterial.mainTexture as Texture2D;
					if(texture != null && _textureToClipMaterialTable.ContainsKey(texture))
					{
						_textureToClipMaterialTable.Remove(texture);
					}
				}
			}
			
			return true;
		}
		
		public AULayer[] ClipLayers()
		{
			// Returns a copy, so callers cannot change the list through it.
			var layers = new AULayer[_layerList.Count];
			for(int i = 0 ; i < _layerList.Count ; i++)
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
			var materials = new Material[_textureToClipMaterialTable.Count];
			int index = 0;
			// Order follows the dictionary's enumeration order.
			foreach(var pair in _textureToClipMaterialTable)
			{
				materials[index] = pair.Value;
				index++;
			}
			
			return materials;
		}

		public void Clear()
		{
			// Only the bookkeeping is emptied; renderers keep whatever material they currently
			// use.
			_layerList.Clear();
			_textureToClipMaterialTable.Clear();
			_layerToOriginalMaterialTable.Clear();
		}
		
		public bool HasLayer(AULayer layer)
		{
			for (int i = 0; i < _layerList.Count; i++) 
			{
				if(_layerList[i] == layer)
				{
					return true;
				}
			}
			
			return false;
		}
		
		private void ApplyClipMaterial(AULayer layer)
		{
			var renderer = layer.renderer;
			if(renderer != null && renderer.sharedMaterial != null)
			{
				
				_layerToOriginalMaterialTable[layer] = renderer.sharedMaterial;
				// Reading renderer.material gives the renderer its own material instance in Unity.
				// The shared material was recorded just above, before that happens.
				var texture = renderer.material.mainTexture as Texture2D;
				if(texture != null)
				{
					// The first layer with a given texture gets a new clip material seeded with
					// the current rectangle and matrix. Later layers with that texture are pointed
					// at the same instance, so each per-frame update reaches all of them.
					if(!_textureToClipMaterialTable.ContainsKey(texture))
					{
						renderer.material = new Material(Shader.Find("BrimeNia/Alpha Blended (Clipping)"));
						renderer.material.mainTexture = texture;
						
						CalculateClippedRect();
						var clipRect = new Vector4(_clippedRect.center.x, _clippedRect.center.y, _clippedRect.width, _clippedRect.height);
						renderer.material.SetVector("_ClipRect", clipRect);			
						renderer.material.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);
						
						this._textureToClipMaterialTable.Add(texture, renderer.material);
					}
					else
					{
						renderer.material = _textureToClipMaterialTable[texture];
					}
				}
			}
		}
		
		/// <summary>
		/// Turns the anchor into the rectangle's origin. Example, size 200x100: BottomLeft gives
		/// tempX -100 and tempY 50, so the rect is (0, 0, 200, 100). Center gives (-100, -50, 200,
		/// 100). Unlisted anchors fall back to Center.
		/// </summary>
		private void CalculateClippedRect()
		{
			float halfWidth = this.size.x * 0.5f;
			float halfHeight = this.size.y * 0.5f;
			
			float tempX = 0.0f;
			float tempY = 0.0f;
			switch(this.anchor)
			{
				case AULayer.Anchor.Center :
					tempX = 0.0f;
					tempY = 0.0f;
					break;				
				case AULayer.Anchor.BottomLeft :
					tempX = -halfWidth;
					tempY = halfHeight;
					break;				
				case AULayer.Anchor.TopLeft :
					tempX = -halfWidth;
					tempY = -halfHeight;
					break;				
				case AULayer.Anchor.BottomCenter :
					tempX = 0.0f;
					tempY = halfHeight;
					break;				
				case AULayer.Anchor.TopCenter :
					tempX = 0.0f;
					tempY = -halfHeight;
					break;
				default :
					tempX = 0.0f;
					tempY = 0.0f;
					break;
			}
			
			this._clippedRect = new Rect(-tempX - halfWidth, 
			                             tempY - halfHeight, 
			                             this.size.x, 
			                             this.size.y);		
		}
		
		/// <summary>
		/// The matrix is re-read every frame. _clippedRect, however, is only recomputed in Start
		/// and when a new clip material is created, so size or anchor changes take effect only
		/// then.
		/// </summary>
		private void ApplyMaterialProperties()
		{
			var clipRect = new Vector4(this._clippedRect.center.x, 
				                           this._clippedRect.center.y, 
				                           this._clippedRect.width, 
				                           this._clippedRect.height);
			
			for(int i = 0 ; i < _layerList.Count ; i++)
			{
				if(_layerList[i].renderer != null && _layerList[i].renderer.sharedMaterial != null)
				{				
					var clipMaterial = _layerList[i].renderer.sharedMaterial;
					
					clipMaterial.SetVector("_ClipRect", clipRect);			
					clipMaterial.SetMatrix("_ClipMatrix", transform.worldToLocalMatrix);
				}
			}
		}
		
	}
}
