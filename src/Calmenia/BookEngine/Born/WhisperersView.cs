using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// The list of moon whisperers on the whispers page: one folder each under the personalization's
	/// whisperers folder, shown as one audio layer each (its recorded slots set from the folder's
	/// slot_N.wav files). One layer at a time is current; the others are disabled.
	/// </summary>
	public class WhisperersView : MonoBehaviour
	{
		private const float LAYER_HEIGHT = 200f;

		private string _audiosDirPath;
		private List<string> _whispererNames = new List<string>();
		private List<AudioLayer> _audioLayers = new List<AudioLayer>();
		private AudioLayer _currentAudioLayer;
		private UnityEngine.Object _audio_layer_prefab;

		public string AudiosDirPath {
			get { return _audiosDirPath; }
		}

		public AudioLayer CurrentAudioLayer {
			get { return _currentAudioLayer; }
			set { _currentAudioLayer = value; }
		}

		/// <summary>
		/// The folders are read at once, so the page can tell in its Start whether there are any.
		/// </summary>
		void Awake()
		{
			_audiosDirPath = PersonalizationData.Instance.MoonWhisperersPath;
			Directory.CreateDirectory(_audiosDirPath);
			_whispererNames = PersonalizationData.Instance.GetWhisperersList();
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "Audio Layer", delegate(UnityEngine.Object val) {
				_audio_layer_prefab = val;
				foreach (string name in _whispererNames) {
					CreateAudioLayer(name);
				}
			});
		}

		private void CreateAudioLayer(string whisperer_name)
		{
			GameObject go = (GameObject)GameObject.Instantiate(_audio_layer_prefab);
			go.name = "Audio Layer " + whisperer_name;
			AudioLayer audio_layer = go.GetComponent<AudioLayer>();
			audio_layer.SetName(whisperer_name);
			for (int i = 0; i < 16; i++) {
				string path = _audiosDirPath + whisperer_name + "/slot_" + (i + 1) + ".wav";
				if (File.Exists(path)) audio_layer.setSlotAudio(i, path);
			}
			AULayer layer = go.GetComponent<AULayer>();
			GetComponent<AUClippingLayer>().AddLayer(layer);
			layer.parent = GetComponent<AULayer>();
			layer.position = new Vector2(0, GetComponent<AULayer>().size.y - (_audioLayers.Count + 1) * LAYER_HEIGHT);
			_audioLayers.Add(audio_layer);
			// The saved whisperer is current; without one, the first.
			if (_currentAudioLayer == null || whisperer_name == PersonalizationData.Instance.CurrentMoonWhisperer) {
				_currentAudioLayer = audio_layer;
			}
		}

		public bool isWhispererSetsEmpty()
		{
			return _whispererNames.Count == 0;
		}

		public int whisperersCount()
		{
			return _whispererNames.Count;
		}

		public List<AudioLayer> GetWhisperers()
		{
			return _audioLayers;
		}

		/// <summary>
		/// The new whisperer (whose folder the page made) becomes current.
		/// </summary>
		public void AddWhispererSet(string whisperer_name)
		{
			_whispererNames.Add(whisperer_name);
			if (_audio_layer_prefab == null) return;
			CreateAudioLayer(whisperer_name);
			DisableAudioLayers();
			_currentAudioLayer = _audioLayers[_audioLayers.Count - 1];
			_currentAudioLayer.Enable();
		}

		/// <summary>
		/// Removes the whisperer with its layer and its folder of recordings; the first one left
		/// becomes current.
		/// </summary>
		public void DeleteWhispererSet(string whisperer_name)
		{
			_whispererNames.Remove(whisperer_name);
			AudioLayer audio_layer = _audioLayers.Find(layer => layer.Name == whisperer_name);
			if (audio_layer != null) {
				_audioLayers.Remove(audio_layer);
				GetComponent<AUClippingLayer>().RemoveLayer(audio_layer.GetComponent<AULayer>());
				Destroy(audio_layer.gameObject);
			}
			if (Directory.Exists(_audiosDirPath + whisperer_name)) {
				Directory.Delete(_audiosDirPath + whisperer_name, true);
			}
			_currentAudioLayer = _audioLayers.Count > 0 ? _audioLayers[0] : null;
			if (_currentAudioLayer != null) _currentAudioLayer.Enable();
		}

		public void DisableAudioLayers()
		{
			foreach (AudioLayer audio_layer in _audioLayers) {
				audio_layer.Disable();
			}
		}
	}
}
