/*
 * Makes one layer's rectangle clip a list of other layers. In play mode each listed layer with a
 * textured renderer gets a material on a clipping shader, and layers with the same texture share
 * it. The layer's previous material is remembered. Start builds these materials once, records
 * materials by texture and computes the clip rectangle. Update then writes that rectangle and this
 * transform's world-to-local matrix into every listed layer's material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay {
	[ExecuteInEditMode]
	public class AUClippingLayer : AULayer {
		/// <summary>
		/// Clip area in this layer's local space, recomputed only in Start and ApplyClipMaterial.
		/// </summary>
		[SerializeField] private Rect _clippedRect = new Rect();
		[SerializeField] private List<AULayer> _layerList = new List<AULayer>();
		/// <summary>
		/// One clip material per texture. It is not serialized, so it is empty after every load and
		/// Start rebuilds it.
		/// </summary>
		[System.NonSerialized] private Dictionary<Texture2D, Material> _textureToClipMaterialTable = new Dictionary<Texture2D, Material>();
		/// <summary>
		/// The materials the listed layers had before they were given clip materials.
		/// </summary>
		[System.NonSerialized] private Dictionary<AULayer, Material> _layerToOriginalMaterialTable = new Dictionary<AULayer, Material>();
		
		void Start () {
			this.touchInRectOnly = true;
			
			
			if(this._textureToClipMaterialTable.Count == 0) {
				for(int index = 0; index < this._layerList.Count; index++) {
					this.ApplyClipMaterial(this._layerList[index]);
				} //for index
				
				// Registers each listed layer's current material under its texture if that texture
				// has no entry yet. In edit mode, where ApplyClipMaterial does nothing, this
				// records the layers' own materials.
				for(int index = 0; index < this._layerList.Count; index++) {
					if(this._layerList[index].renderer != null) {
						Material material = this._layerList[index].renderer.sharedMaterial;
						if(material != null) {
							Texture2D texture = material.mainTexture as Texture2D;
							if(texture != null && !this._textureToClipMaterialTable.ContainsKey(texture)) {
								this._textureToClipMaterialTable.Add(texture, material);
							}
						}
					}
				} //for index
				
				this.CalculateClippedRect();
				this.ApplyMaterialProperties();
			}
		}
  
  
		/// <summary>
		/// Pushes the stored rectangle and the current world-to-local matrix every frame, so the
		/// clip area follows this layer's transform while the rectangle itself stays as last
		/// computed.
		/// </summary>
		void Update () {
			this.ApplyMaterialProperties();
		}
		  
		
		/// <summary>
		/// Children are added before the duplicate check, so a layer already listed still has its
		/// descendants added. Layers without a renderer or shared material, and nested clipping
		/// layers, are listed but keep their materials.
		/// </summary>
		public void AddLayer(AULayer layer) {
			//---------------------------------
			// 子孫
			for(int index = 0; index < layer.childCount; index++) {
				this.AddLayer(layer.GetChild(index));
			}
			
			//---------------------------------
			if(this.HasLayer(layer)) { return; }
			
			//---------------------------------
			// 追加
			this._layerList.Add(layer);
			
			//---------------------------------
			if(layer.renderer == null || layer.renderer.sharedMaterial == null) { return; }
			
			//---------------------------------
			// レイヤーがクリッピングレイヤーの場合には、マテリアルの適用は行わない
			AUClippingLayer clippingLayer = layer as AUClippingLayer;
			if(clippingLayer != null) { return; }
			
			//---------------------------------
			// クリップマテリアルの適用
			this.ApplyClipMaterial(layer);
		}
		
		/// <summary>
		/// Returns false when the layer itself was not listed, even though its descendants are
		/// removed first. A removed layer whose material no other listed layer uses keeps its
		/// current material; only the texture entry is dropped.
		/// </summary>
		public bool RemoveLayer(AULayer layer) {
			//---------------------------------
			// 子孫
			for(int index = 0; index < layer.childCount; index++) {
				this.RemoveLayer(layer.GetChild(index));
			}
			
			//---------------------------------
			if(this.HasLayer(layer)) {
				// リストから削除を行う
				this._layerList.Remove(layer);
			} 
			else {
				// リストに登録されているレイヤーではない
				return false;
			} //if
			
			//---------------------------------
			// レイヤーがテクスチャだった場合の、テクスチャからマテリアルへの情報を削除する
			if(layer.renderer != null) {
				// 同じマテリアルをもつ他のレイヤーが無いかどうかを調べる
				bool isUniqueMaterial = true;
				// If another layer still shares the material, this layer gets back the material it
				// had before it was added and the table entry is kept.
				for(int index = 0; index < this._layerList.Count; index++) {
					if(this._layerList[index].renderer != null && this._layerList[index].renderer.sharedMaterial == layer.renderer.sharedMaterial) {
						isUniqueMaterial = false;
						// With no recorded original, TryGetValue leaves null, and null is what the
						// renderer receives.
						Material originalMaterial;
						this._layerToOriginalMaterialTable.TryGetValue(layer, out originalMaterial);
						layer.renderer.material = originalMaterial;
						break;
					}
				} //for index
				
				if(isUniqueMaterial && layer.renderer.sharedMaterial != null) {
					Texture2D texture = layer.renderer.sharedMaterial.mainTexture as Texture2D;
					if(texture != null && this._textureToClipMaterialTable.ContainsKey(texture)) {
						this._textureToClipMaterialTable.Remove(texture);
					} 
				}
			}
			
			return true;
		}
		public AULayer[] ClipLayers () {
			AULayer[] results = new AULayer[this._layerList.Count];
			for(int index = 0; index < this._layerList.Count; index++) {
				results[index] = this._layerList[index];
			}
			return results;
		}
		public int ClipLayerCount () {
			return  this._layerList.Count;
		}
		public int ClipMaterialCount () {
			return this._textureToClipMaterialTable.Count;
		}
		
		
		public Material[] ClipMaterials () {
			Material[] results = new Material[this._textureToClipMaterialTable.Count];
			int index = 0;
			foreach(KeyValuePair<Texture2D, Material> pair in this._textureToClipMaterialTable) {
				results[index] = pair.Value;
				index++;
			}
			return results;
		}
		/// <summary>
		/// Empties the bookkeeping only; renderers keep whatever materials they currently have.
		/// </summary>
		public void Clear () {
			this._layerList.Clear();
			this._textureToClipMaterialTable.Clear();
			this._layerToOriginalMaterialTable.Clear();
		}
		
		//------------------
		public bool HasLayer (AULayer layer) {
			for(int index = 0; index < this._layerList.Count; index++) {
				if(this._layerList[index] == layer) { return true; }
			} //for index
			return false;
		}
		
		//------------------
		private void ApplyClipMaterial(AULayer layer) {
			// Runs only in play mode. The original shared material is recorded first. The first
			// layer seen with a given texture gets a new clip material, and later layers with that
			// texture reuse it, so layers A and B drawing texture T end up sharing one material.
			if(Application.isPlaying) {
				// テクスチャ状況の調査
				Renderer render = layer.renderer;
				if(render != null && render.sharedMaterial != null) {
					this._layerToOriginalMaterialTable[layer] = render.sharedMaterial;
					Texture2D texture = render.material.mainTexture as Texture2D;
					if(texture != null) {
						if(!this._textureToClipMaterialTable.ContainsKey(texture)) {
							// テクスチャがクリックマテリアル未登録ならば、クリックマテリアルとして登録
							render.material = new Material (Shader.Find ("ex2D/Alpha Blended (Clipping layer)"));
							render.material.mainTexture = texture;
							
							this.CalculateClippedRect();
							Vector4 clipRect = new Vector4(this._clippedRect.center.x, this._clippedRect.center.y, this._clippedRect.width, this._clippedRect.height);
							
							render.material.SetVector ("_ClipRect", clipRect);
							render.material.SetMatrix ("_ClipMatrix", this.transform.worldToLocalMatrix);
							
							this._textureToClipMaterialTable.Add(texture, render.material);
						}
						else {
							// テクスチャがクリックマテリアル登録済ならば、その情報を利用
							render.material = this._textureToClipMaterialTable[texture];
						} //if
					}
					else {
						// テクスチャが未設定ならば、何もしない
					} //if
				}
			} //if
		}
		
		/// <summary>
		/// Places a size.x by size.y rectangle over the layer's own area for its anchor. With size
		/// (200, 100): Center gives x -100..100, y -50..50; TopLeft gives x 0..200, y -100..0;
		/// BottomLeft gives x 0..200, y 0..100. Anchors not listed are treated as Center.
		/// </summary>
		private void CalculateClippedRect () {
			float width = this.size.x * 0.5f;
			float height = this.size.y * 0.5f;

			float adjustX = 0.0f;
			float adjustY = 0.0f;
			
			switch (this.anchor) {
			case AULayer.Anchor.Center:
				adjustX = 0.0f;
				adjustY = 0.0f;
				break;
				
			case AULayer.Anchor.BottomLeft:
				adjustX = -width;
				adjustY = height;
				break;
				
			case AULayer.Anchor.TopLeft:
				adjustX = -width;
				adjustY = -height;
				break;
			case AULayer.Anchor.BottomCenter:
				adjustX = 0.0f;
				adjustY = height;
				break;
				
			case AULayer.Anchor.TopCenter:
				adjustX = 0.0f;
				adjustY = -height;
				break;
				
			default:
				adjustX = 0.0f;
				adjustY = 0.0f;
				break;
			}

			
			this._clippedRect = new Rect(-adjustX - width, adjustY - height, this.size.x, this.size.y);
		}
		
		/// <summary>
		/// Packs the rectangle as (centre x, centre y, width, height) and writes it, with the
		/// matrix, into each listed layer's shared material. Layers that share a material receive
		/// the same values.
		/// </summary>
		private void ApplyMaterialProperties () {
			Vector4 clipRect = new Vector4(this._clippedRect.center.x, this._clippedRect.center.y, this._clippedRect.width, this._clippedRect.height);
			for(int index = 0; index < this._layerList.Count; index++) {
				if(this._layerList[index].renderer != null && this._layerList[index].renderer.sharedMaterial != null) {
					Material material = this._layerList[index].renderer.sharedMaterial;
					material.SetVector ("_ClipRect", clipRect);
					material.SetMatrix ("_ClipMatrix", this.transform.worldToLocalMatrix);
				}
			} //for index
		}
	}
}
