/*
 * Runs a scrolling game of five tracks, three horizontal rows and two vertical columns, each built
 * from a primary and a secondary layer made from loaded prefabs. Awake loads both prefabs
 * asynchronously and builds the tracks once the sprite prefab arrives. Sprites are only placed on
 * primary layers, and StartLayers sets only primaries moving. When a layer reports it is fully on
 * screen, OnLayerFullIn places its partner just behind it and starts it, so each track keeps
 * scrolling. Sprites report closing through OnTSpriteClosed, which drives the remaining-count
 * label and the win check; layers are found by their generated names throughout.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;
using Object = UnityEngine.Object;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class TLayersManager : MonoBehaviour
	{
		/// <summary>
		/// Total sprites across all tracks; ConfigLayer divides it by the five tracks, giving 13
		/// sprites per track, so 13 * 5 gives back exactly 65 and the win check can be reached.
		/// </summary>
		int _totalTSpritesCount = 65;

		int _numRows = 3;
		int _numCols = 2;

		/// <summary>
		/// Indexed by the 1-based layer index minus one, so row 1 sits at y 21 and column 2 at x
		/// 890.
		/// </summary>
		float[] _rowYPositions = new float[]{21f, 283f, 525f};
		float[] _colXPositions = new float[]{368f, 890f};

		/// <summary>
		/// Initial speeds per track, indexed from zero; UpdateLayerSpeed overwrites entries and
		/// pushes the value to both layers of the track.
		/// </summary>
		float[] _rowLayerSpeeds = new float[3]{334f, 334f, 334f};
		float[] _colLayerSpeeds = new float[2]{334f, 334f};

		/// <summary>
		/// Gap placed before each sprite and after the last one, along the track's direction of
		/// travel.
		/// </summary>
		float _tRowSpritesPadding = 470f;
		float _tColSpritesPadding = 334f;

		int _minSpriteCount = 8;
		int _maxSpriteCount = 12;

		/// <summary>
		/// Sprite slot size; rows space sprites by its width (99), columns by its height (235).
		/// </summary>
		Vector2 _maxSpriteSize = new Vector2(99f, 235f);

		/// <summary>
		/// Every layer created by ConfigLayer, primary and secondary, in creation order; pause,
		/// resume and reset loop over it.
		/// </summary>
		List<TLayer> _tLayers = new List<TLayer>();

		FlushGame _thisGame;
		exSpriteFont _tLeftSpriteFont;
		/// <summary>
		/// Sprites closed so far; Update shows the total minus this number, and Reset sets it back
		/// to zero.
		/// </summary>
		int _tSpritesClosedCount;

		Object _tlayer_prefab;
		Object _tsprite_prefab;
		CoroutineManager _coroutine_manager;

		public float GetSpritesPadding(bool isRow)
		{
			if (isRow)
				return _tRowSpritesPadding;
			else
				return _tColSpritesPadding;
		}

		// Use this for initialization
		void Awake()
		{
			_thisGame = (FlushGame) GameObject.Find ("FlushGameScene").GetComponent (typeof(FlushGame));
			_tLeftSpriteFont = GameObject.Find ("TLeft").GetComponent<exSpriteFont> ();
			_tLeftSpriteFont.text = _totalTSpritesCount.ToString ();
			
			_coroutine_manager = new CoroutineManager (this);
			
			// Both prefabs load through callbacks; InitializeLayers is only called from the
			// TSprite callback, so it needs the TLayer prefab to be set by then.
			AUAssetLoader.LoadResources (_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "TLayer", delegate(Object val) {
				_tlayer_prefab = val;
			});

			AUAssetLoader.LoadResources (_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "TSprite", delegate(Object val) {
				_tsprite_prefab = val;
				InitializeLayers();
			});

		}

		// Use this for initialization
		void Start()
		{
        }



		// Update is called once per frame
		void Update()
		{
			// Refreshed every frame, so the label follows _tSpritesClosedCount without any
			// explicit notification.
			if (_tLeftSpriteFont != null) {
				_tLeftSpriteFont.text = (_totalTSpritesCount - _tSpritesClosedCount).ToString ();
			}
		}

		/// <summary>
		/// Rows 1 and 3 move right and row 2 left; column 1 moves up and column 2 down. Layer
		/// indices here are 1-based.
		/// </summary>
		public void InitializeLayers()
		{
            Debug.Log("--Creating layers");
			// row layers
			ConfigLayer (true, 1, true, false, _rowLayerSpeeds[0]);
			ConfigLayer (true, 2, false, false, _rowLayerSpeeds[1]);
			ConfigLayer (true, 3, true, false, _rowLayerSpeeds[2]);
			
			// col layers
			ConfigLayer (false, 1, false, true, _colLayerSpeeds[0]);
			ConfigLayer (false, 2, false, false, _colLayerSpeeds[1]);
		}

		/// <summary>
		/// Builds one track: two layers parented under "Layers Holder" with the same size, speed
		/// and direction, placed off screen at the side they enter from, then fills only the
		/// primary with sprites. The names set here are later parsed by fixed character offsets, so
		/// they must keep the "TLayer_row1_primary" pattern.
		/// </summary>
		public void ConfigLayer(bool isRow, int layerIndex, bool isMovingRight, bool isMovingUp, float speed) 
		{
			GameObject layer_primary = (GameObject)Instantiate (_tlayer_prefab);
			GameObject layer_secondary = (GameObject)Instantiate (_tlayer_prefab);
			layer_primary.transform.parent = GameObject.Find ("Layers Holder").transform;
			layer_secondary.transform.parent = GameObject.Find ("Layers Holder").transform;
			
			AULayer layer_template_primary = layer_primary.GetComponent<AULayer> ();
			layer_template_primary.parent = GameObject.Find ("Layers Holder").GetComponent<AULayer>();
			AULayer layer_template_secondary = layer_secondary.GetComponent<AULayer> ();
			layer_template_secondary.parent = GameObject.Find ("Layers Holder").GetComponent<AULayer>();

			TLayer tlayer_script_primary = (TLayer)layer_primary.GetComponent (typeof(TLayer));
			TLayer tlayer_script_secondary = (TLayer)layer_secondary.GetComponent (typeof(TLayer));
			
			_tLayers.Add(tlayer_script_primary);
			_tLayers.Add(tlayer_script_secondary);

			tlayer_script_primary.IsRow = isRow;
			tlayer_script_secondary.IsRow = isRow;
			
			string spriteName;
			// Integer division: 65 / 5 = 13 sprites per layer.
			int numSprites = _totalTSpritesCount / (_numCols + _numRows);
			tlayer_script_primary.Speed = speed;
			tlayer_script_secondary.Speed = speed;

			float screenXEnd = 100f;
			float screenYEnd = 40f;
			// layer width for new layer positioning when it is coming into the scene.
			float layerWidth = 200f;
			
			if (isRow) 
			{
                layer_primary.name = "TLayer_row" + layerIndex + "_primary";
                layer_secondary.name = "TLayer_row" + layerIndex + "_secondary";

				tlayer_script_primary.Padding = _tRowSpritesPadding;
				tlayer_script_secondary.Padding = _tRowSpritesPadding;

				// Holds 13 sprites plus 14 paddings: 13 * 99 + 14 * 470 = 7867 units wide.
				float layerWidthActual = numSprites * _maxSpriteSize.x + (numSprites + 1.0f) * _tRowSpritesPadding;
				layer_template_primary.size = new Vector2 (layerWidthActual,  _maxSpriteSize.y);
				layer_template_secondary.size = layer_template_primary.size;

				// NOTE: screen size within the flush game is coming out to be 2048x1536.  It doesn't match with the other games (1920x1152).
				if (isMovingRight) 
				{
					// Starts fully left of the screen edge, with a further 100 of margin, so the
					// layer slides in from the left.
					layer_template_primary.position = new Vector2(_thisGame.ScreenBoundLeftX - layerWidthActual - screenXEnd, _rowYPositions[layerIndex-1]);
					layer_template_secondary.position = new Vector2(_thisGame.ScreenBoundLeftX - layerWidthActual - screenXEnd, _rowYPositions[layerIndex-1]);

					tlayer_script_primary.Direction = TLayer.MoveDirection.MoveDirectionRight;
					tlayer_script_secondary.Direction = TLayer.MoveDirection.MoveDirectionRight;
				} 
				else 
				{
					// Leftward rows start near the right screen bound, 200 short of it.
					layer_template_primary.position = new Vector2(_thisGame.ScreenBoundRightX - layerWidth, _rowYPositions[layerIndex-1]);
					layer_template_secondary.position = new Vector2(_thisGame.ScreenBoundRightX- layerWidth, _rowYPositions[layerIndex-1]);

					tlayer_script_primary.Direction = TLayer.MoveDirection.MoveDirectionLeft;
					tlayer_script_secondary.Direction = TLayer.MoveDirection.MoveDirectionLeft;
					tlayer_script_primary.Padding = _tRowSpritesPadding;
					tlayer_script_secondary.Padding = _tRowSpritesPadding;
				}

				spriteName = "tsprite_row";
			} 
			else 
			{
                layer_primary.name = "TLayer_col" + layerIndex + "_primary";
                layer_secondary.name = "TLayer_col" + layerIndex + "_secondary";
				tlayer_script_primary.Padding = _tColSpritesPadding;

				float layerHeightActual = numSprites * _maxSpriteSize.y + (numSprites + 1.0f) * _tColSpritesPadding;
				layer_template_primary.size = new Vector2 (_maxSpriteSize.x, layerHeightActual);
				layer_template_secondary.size = layer_template_primary.size;
				
				if (isMovingUp) 
				{
					// Upward columns start with their whole height below the bottom bound; height
					// is 13 * 235 + 14 * 334 = 7731.
					layer_template_primary.position = new Vector2(_colXPositions[layerIndex-1], _thisGame.ScreenBoundBottomY - layerHeightActual);
					layer_template_secondary.position = new Vector2(_colXPositions[layerIndex-1], _thisGame.ScreenBoundBottomY - layerHeightActual);

					tlayer_script_primary.Direction = TLayer.MoveDirection.MoveDirectionUp;
					tlayer_script_secondary.Direction = TLayer.MoveDirection.MoveDirectionUp;
				} 
				else 
				{
					layer_template_primary.transform.position = new Vector3(_colXPositions[layerIndex-1], _thisGame.ScreenBoundTopY - screenYEnd, -4);
					layer_template_secondary.transform.position = new Vector3(_colXPositions[layerIndex-1], _thisGame.ScreenBoundTopY - screenYEnd, -4);

					tlayer_script_primary.Direction = TLayer.MoveDirection.MoveDirectionDown;
					tlayer_script_secondary.Direction = TLayer.MoveDirection.MoveDirectionDown;
				}

				spriteName = "tsprite_col";
			}

			// position of a sprite
			float posX = 0f;
			float posY = 0f;

			// add sprites to these layers
			for (int sprite_index = 1; sprite_index <= numSprites; sprite_index++) 
			{
				// Sprites are created only for the primary layer; the secondary starts empty and
				// only gains sprites through MoveSpriteToAlternateLayer.
				GameObject tsprite = (GameObject)Instantiate (_tsprite_prefab);
				// make the sprite a child of the primary layer so that initially at least the sprites acquire the layer's position.
				tsprite.transform.parent = layer_primary.transform;

				AULayer layer_tsprite = tsprite.GetComponent<AULayer> ();
				layer_tsprite.parent = layer_template_primary;

				tsprite.name = string.Format("{0}_{1}_{2}", spriteName, layerIndex, sprite_index);
				if (isRow) 
				{
					// Slot offset inside the layer: sprite 1 at 470, sprite 13 at 13 * 470 + 12 *
					// 99 = 7298, leaving one padding after the last sprite.
					posX = (sprite_index) * _tRowSpritesPadding + (sprite_index - 1) * _maxSpriteSize.x;
				} 
				else 
				{
					posY = (sprite_index) * _tColSpritesPadding + (sprite_index - 1) * _maxSpriteSize.y;
				}

				tsprite.GetComponent<AULayer>().position = new Vector2(posX, posY);
			}
		}

		public void MoveSpriteToAlternateLayer(string layer_name, string sprite_name)
		{
			string alternateLayerName = string.Empty;
			if (layer_name.Contains ("primary"))
			{
				// The first 12 characters keep the track prefix, e.g. "TLayer_row1_" from
				// "TLayer_row1_primary"; this holds only for single-digit layer indices.
				alternateLayerName = layer_name.Substring(0, 12) + "secondary";
			}
			else
			{
				alternateLayerName = layer_name.Substring(0, 12) + "primary";
			}
			GameObject layer = GameObject.Find (layer_name);
			GameObject alternateLayer = GameObject.Find (alternateLayerName);

			GameObject tsprite = GameObject.Find (sprite_name);
			tsprite.transform.parent = alternateLayer.transform;
			tsprite.GetComponent<AULayer> ().parent = alternateLayer.GetComponent<AULayer>(); // NOTE: This is very crucial, else the sprite's local space won't be correctly calculated (tell from experience)

			// sprites are named as tsprite_#type_#layerindex_#spriteindex
			string spriteIndex = sprite_name.Substring (14);
			int spriteNumber = Convert.ToInt32 (spriteIndex);
			float posX = 0f;
			float posY = 0f;
			if (layer_name.Contains ("row")) 
			{
				// Places the sprite in the same slot it had on the other layer, using the same
				// formula as ConfigLayer.
				posX = (spriteNumber) * _tRowSpritesPadding + (spriteNumber - 1) * _maxSpriteSize.x;
			} 
			else 
			{
				posY = (spriteNumber) * _tColSpritesPadding + (spriteNumber - 1) * _maxSpriteSize.y;
			}
			
			tsprite.GetComponent<AULayer>().position = new Vector2(posX, posY);
		}

		// layer sent was fully into the screen, so we need to move the other layer on the track. With proper offset.
		public void OnLayerFullIn(string layer_name)
		{
			string alternateLayerName = string.Empty;
			if (layer_name.Contains ("primary"))
			{
				alternateLayerName = layer_name.Substring(0, 12) + "secondary";
			}
			else
			{
				alternateLayerName = layer_name.Substring(0, 12) + "primary";
			}

			GameObject layer = GameObject.Find (layer_name);
			GameObject alternateLayer = GameObject.Find (alternateLayerName);

			TLayer alternateTLayerScript = (TLayer)alternateLayer.GetComponent (typeof(TLayer));
			
			// Only an idle partner is repositioned and started; if it is already moving, the call
			// does nothing.
			if (!alternateTLayerScript.IsMoving())
			{
				AULayer layerMain = layer.GetComponent<AULayer>();
				AULayer layerAlternate = alternateLayer.GetComponent<AULayer>();

				if (alternateTLayerScript.IsRow)
				{
					if (alternateTLayerScript.Direction == TLayer.MoveDirection.MoveDirectionRight) 
					{
						// The partner is placed behind the main layer with one padding of overlap.
						// Each layer carries padding at both ends, so across the seam the gap
						// between sprites is still one padding: with main at x 0, the partner goes
						// to 0 - 7867 + 470 = -7397.
						layerAlternate.position = new Vector2((layer.GetComponent<AULayer>().position.x - layerAlternate.size.x + _tRowSpritesPadding), layerAlternate.position.y);
					} 
					else 
					{
						layerAlternate.position = new Vector2((layer.GetComponent<AULayer>().position.x + layerMain.size.x - _tRowSpritesPadding), layerAlternate.position.y);
					}
				} 
				else 
				{
					if (alternateTLayerScript.Direction == TLayer.MoveDirection.MoveDirectionUp) 
					{
						layerAlternate.position = new Vector2(layerAlternate.position.x, layer.GetComponent<AULayer>().position.y - layerAlternate.size.y + _tColSpritesPadding);
					} 
					else 
					{
						layerAlternate.position = new Vector2(layerAlternate.position.x, layer.GetComponent<AULayer>().position.y + layerMain.size.y - _tColSpritesPadding);
					}
				}

				alternateTLayerScript.StartMoving();
			}
        }

		#region Custom game specific behavior
		// called from sprite when it closes
		public void OnTSpriteClosed(string sprite_name)
		{
			_tSpritesClosedCount++;

			// The win fires only when the count exactly equals the total, so each sprite must
			// report once.
			if (_tSpritesClosedCount == _totalTSpritesCount) {
				Debug.Log("Game over - Win!");
				OnGameOver();
				_thisGame.OnGameOver(true);
			}
		}

		// Immediately close the game. Also stop the layers.
		public void OnGameOver()
		{
			// Stops both layers of every column and row track by their generated names.
			for (int index=1; index<=_numCols; ++index)
			{
				StopLayer("col", index);
			}

			for (int index=1; index<=_numRows; ++index)
			{
				StopLayer("row", index);
			}
		}

		public void StopLayer(string layer_type, int index)
		{
			// Built from the type and 1-based index, e.g. "TLayer_col2_primary"; GameObject.Find
			// needs ConfigLayer's naming to match.
			string layer_name_1 = string.Format("TLayer_{0}{1}_primary", layer_type, index.ToString());
			string layer_name_2 = string.Format("TLayer_{0}{1}_secondary", layer_type, index.ToString());
			TLayer layerScript1 = (TLayer)GameObject.Find(layer_name_1).GetComponent(typeof(TLayer));
			layerScript1.StopMoving();
			TLayer layerScript2 = (TLayer)GameObject.Find(layer_name_2).GetComponent(typeof(TLayer));
			layerScript2.StopMoving();
			
			layerScript1.ResetLayerPosition();
			layerScript2.ResetLayerPosition();
		}
		#endregion

		public void Reset()
		{
			// After each layer resets, the closed count is cleared and only primary layers
			// restart; secondaries restart through OnLayerFullIn.
			foreach (TLayer layer in _tLayers)
			{
				layer.Reset();
			}

			_tSpritesClosedCount = 0;
			
			// restart the moving of the layers.
			StartLayers();
		}
		
		public void StartLayers()
		{
			foreach (TLayer layer in _tLayers)
			{
				if (layer.name.Contains("primary"))
					layer.StartMoving();
			}
		}

		/// <summary>
		/// Here index is zero-based: index 0 updates the speed array's first entry and the layers
		/// named with 1.
		/// </summary>
		public void UpdateLayerSpeed(int index, float speed, string layerType)
		{
			string layer_name_1, layer_name_2;
			if (layerType.Contains("row"))
			{
				_rowLayerSpeeds[index] = speed;
				layer_name_1 = "TLayer_row" + (index + 1) + "_primary";
				layer_name_2 = "TLayer_row" + (index + 1) + "_secondary";
			}
			else
			{
				_colLayerSpeeds[index] = speed;
				layer_name_1 = "TLayer_col" + (index + 1) + "_primary";
				layer_name_2 = "TLayer_col" + (index + 1) + "_secondary";
			}
			
			TLayer layerScript1 = (TLayer)GameObject.Find(layer_name_1).GetComponent(typeof(TLayer));
			TLayer layerScript2 = (TLayer)GameObject.Find(layer_name_2).GetComponent(typeof(TLayer));
			layerScript1.UpdateSpeed(speed);
			layerScript2.UpdateSpeed(speed);
		}
		
		public void OnPauseGame()
		{
			foreach (TLayer layer in _tLayers)
			{
				layer.Pause();
			}
		}
		
		public void OnResumeGame()
		{
			foreach (TLayer layer in _tLayers)
			{
				layer.Resume();
			}
		}

		/// <summary>
		/// Drops references to the game, label, prefabs, layer list and coroutine manager when the
		/// object is destroyed.
		/// </summary>
		void OnDestroy()
		{
			_thisGame = null;
			_tLeftSpriteFont = null;
			_tlayer_prefab = null;
			_tsprite_prefab = null;
			for (int i=0;i<_tLayers.Count;++i){
				_tLayers[i] = null;
			}
			_tLayers = null;
			_coroutine_manager = null;
		}
	}
}
