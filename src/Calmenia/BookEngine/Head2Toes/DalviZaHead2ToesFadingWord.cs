/*
 * Shows a word image with its spoken clip at a given point and animates it through a fixed
 * sequence: fade in, then grow and untwist together, then fade out. SetLanguage must run first,
 * because it sets the language prefix and fills the clip dictionary through loader callbacks that
 * Play later reads by word. Start builds the animations and Update ticks them every frame.
 * OnBasicAnimEnded chains the steps, since this component registers itself as listener on the
 * fade-in, fade-out and scale animations.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
    [RequireComponent(typeof(AUSprite))]
    [RequireComponent(typeof(AULayer))]
    public class DalviZaHead2ToesFadingWord : MonoBehaviour, AUBasicAnimListener
    {
        /// <summary>
        /// Timings in seconds. One uninterrupted Play runs 0.1 + 1 + 0.8 = 1.9 s.
        /// </summary>
        private const float _FADEIN_DURATION = .1f;
        private const float _SCALE_DURATION = 1;
        private const float _FADEOUT_DURATION = .8f;

        /// <summary>
        /// The word starts tilted by -30 at 0.15 of full size, and ends upright at full size.
        /// </summary>
        private const float _ROTATE_FROM = -30;
        private const float _ROTATE_TO = 0;
        private const float _SCALE_FROM = 0.15f;
        private const float _SCALE_TO = 1;

        private AULayer _layer;
        private AUSprite _sprite;

        private AUBasicAnim<float> _fadeinAnim;
        private AUBasicAnim<float> _fadeoutAnim;
        private AUBasicAnim<float> _rotateAnim;
        private AUBasicAnim<Vector2> _scaleAnim;

        /// <summary>
        /// Holds one clip per word, keyed by the bare word such as "head", not by the prefixed
        /// asset name.
        /// </summary>
        private Dictionary<string, AudioClip> _audioClips;

        private string _currentLanguage = "en";

        private AULayer layer
        {
            get { return _layer ? _layer : _layer = GetComponent<AULayer>(); }
        }

        private AUSprite sprite
        {
            get { return _sprite ? _sprite : _sprite = GetComponent<AUSprite>(); }
        }

        /// <summary>
        /// Start must have run before Play, because the animations are created there. Any sequence
        /// still running is stopped, so a new word restarts from the beginning instead of blending
        /// with the previous one.
        /// </summary>
        public void Play(string word, float x, float y)
        {
            if (_fadeinAnim.isPlaying)
            {
                _fadeinAnim.Stop();
            }

            if (_fadeoutAnim.isPlaying)
            {
                _fadeoutAnim.Stop();
            }

            if (_scaleAnim.isPlaying)
            {
                _scaleAnim.Stop();
            }

            if (_rotateAnim.isPlaying)
            {
                _rotateAnim.Stop();
            }

            // Image and clip share the name built by WordFileName, so with language "fr" the word
            // "nose" uses "fr_nose" for both.
            sprite.SetImage(WordFileName(word));

            // These reset values match the animations' from-values, so the scale and rotation
            // steps start exactly where the layer already is.
            layer.opacity = 0;
            layer.center = new Vector2(x, y);
            layer.scale = new Vector2(_SCALE_FROM, _SCALE_FROM);
            layer.rotation = _ROTATE_FROM;

            // The sequence starts only when a clip is stored for this word. Otherwise the layer
            // stays transparent in its start pose.
            if (_audioClips[word] != null)
            {
                audio.clip = _audioClips[word];
                audio.Play();

                _fadeinAnim.Play(true);
            }
        }

        /// <summary>
        /// Language codes other than "Fre", "Spa" and "Jpn" fall back to English.
        /// </summary>
        public void SetLanguage(CoroutineManager coroutineManager, string language)
        {
            _currentLanguage = "en";
            if (language == "Fre")
            {
                _currentLanguage = "fr";
            }
            else if (language == "Spa")
            {
                _currentLanguage = "es";
            }
            else if (language == "Jpn")
            {
                _currentLanguage = "jp";
            }

            // The dictionary is created once and reused. A later call overwrites each of the eight
            // entries when that entry's loader callback runs.
            if (_audioClips == null)
            {
                _audioClips = new Dictionary<string, AudioClip>(8);
            }

            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("ears"),
                                        delegate (UnityEngine.Object val) { _audioClips["ears"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("eyes"),
                                        delegate (UnityEngine.Object val) { _audioClips["eyes"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("head"),
                                        delegate (UnityEngine.Object val) { _audioClips["head"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("nose"),
                                        delegate (UnityEngine.Object val) { _audioClips["nose"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("mouth"),
                                        delegate (UnityEngine.Object val) { _audioClips["mouth"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("shoulders"),
                                        delegate (UnityEngine.Object val) { _audioClips["shoulders"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("knees"),
                                        delegate (UnityEngine.Object val) { _audioClips["knees"] = val as AudioClip; });
            AUAssetLoader.LoadResources(coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, WordFileName("toes"),
                                        delegate (UnityEngine.Object val) { _audioClips["toes"] = val as AudioClip; });
        }

        /// <summary>
        /// The end of the fade-in starts scale and rotation together. Both use _SCALE_DURATION, so
        /// only the end of the scale is used to start the fade-out. The rotation has no listener
        /// and never triggers a step itself.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _fadeinAnim)
            {
                _scaleAnim.Play(true);
                _rotateAnim.Play(true);
            }
            else if (anim == _scaleAnim)
            {
                _fadeoutAnim.Play(true);
            }
        }

        private void Start()
        {
            layer.opacity = 0;

            _fadeinAnim = new AUBasicAnim<float>();
            _fadeinAnim.AddTarget(delegate (float val) { layer.opacity = val; });
            _fadeinAnim.duration = _FADEIN_DURATION;
            _fadeinAnim.fromValue = 0;
            _fadeinAnim.toValue = 1;
            _fadeinAnim.AddListener(this);

            _fadeoutAnim = new AUBasicAnim<float>();
            _fadeoutAnim.AddTarget(delegate (float val) { layer.opacity = val; });
            _fadeoutAnim.duration = _FADEOUT_DURATION;
            _fadeoutAnim.fromValue = 1;
            _fadeoutAnim.toValue = 0;
            _fadeoutAnim.AddListener(this);

            _scaleAnim = new AUBasicAnim<Vector2>();
            _scaleAnim.AddTarget(delegate (Vector2 val) { layer.scale = val; });
            _scaleAnim.duration = _SCALE_DURATION;
            _scaleAnim.fromValue = new Vector2(_SCALE_FROM, _SCALE_FROM);
            _scaleAnim.toValue = new Vector2(_SCALE_TO, _SCALE_TO);
            _scaleAnim.AddListener(this);

            _rotateAnim = new AUBasicAnim<float>();
            _rotateAnim.AddTarget(delegate (float val) { layer.rotation = val; });
            _rotateAnim.duration = _SCALE_DURATION;
            _rotateAnim.fromValue = _ROTATE_FROM;
            _rotateAnim.toValue = _ROTATE_TO;
        }

        /// <summary>
        /// The animations advance only when ticked here. The null checks cover frames before Start
        /// has built them.
        /// </summary>
        private void Update()
        {
            if (_fadeinAnim != null)
            {
                _fadeinAnim.Update();
            }

            if (_fadeoutAnim != null)
            {
                _fadeoutAnim.Update();
            }

            if (_scaleAnim != null)
            {
                _scaleAnim.Update();
            }

            if (_rotateAnim != null)
            {
                _rotateAnim.Update();
            }
        }

        /// <summary>
        /// Prefixes the current language code, so "es" + "_" + "toes" gives "es_toes".
        /// </summary>
        private string WordFileName(string word)
        {
            return _currentLanguage + "_" + word;
        }
    }
}
