/*
 * Runs the name-spelling part of the alphabet game. Taps on the 26 keypad letters fill up to 13
 * text boxes from left to right, backspace empties the last one, and the name layer slides so the
 * typed name stays in place. Each typed box also holds a hidden large-animal letter. Dragging a
 * matching animal letter onto the box switches the box to an empty image and fades that hidden
 * letter in. When every typed box has been matched, touch on the background and keypad is turned
 * off and particles and a sound play for a fixed time; then touch comes back and the picking frame
 * overlay shows the spelled name. _boxCount is the state every handler shares: boxes below it are
 * in use and boxes at or above it are free.
 */
using UnityEngine;

namespace Calmenia.BookEngine
{
  namespace Abc
  { 
    /// <summary>
    /// Start must run before any listener callback, because it fills the layer arrays that every
    /// handler indexes.
    /// </summary>
    public class AlphabetGameNameLayer : MonoBehaviour, AlphabetGameAnimalLetterMoveListener, AUBasicAnimListener, AUButtonListener, AUTouchListener
    {
      private const float _textMoveDuration = 0.5f;
      private const float _textFadeDuration = 0.5f;
      private const float _hintFadeDuration = 0.5f;
      /// <summary>
      /// With n boxes typed, the name layer's target x is 468 - 38.5 * (n - 1). One letter targets
      /// 468 and three letters target 391.
      /// </summary>
      private const float _nameBeginPos = 468f;
      private const float _dx = 38.5f;
      /// <summary>
      /// Caps typing and sets how many boxes and letter slots Start looks up, so the scene must
      /// contain TextBox01 to TextBox13 and Letter01 to Letter13.
      /// </summary>
      private const int _maxNumBoxes = 13;
      private const float _particlesDuration = 5f;
      /// <summary>
      /// An emptied, matched box is switched to this image, and the completion checks compare
      /// against exactly this name.
      /// </summary>
      private const string _emptyBoxImgName = "AlphabetGame_TextBox";
      /// <summary>
      /// Typed and animal image names end in the capital letter itself, and the matching and
      /// name-building code reads only that last character.
      /// </summary>
      private const string _boxImgNameInitial = "AlphabetGame_TypeLetter_";
      private const string _animalImgNameInitial = "AlphabetGame_LargeAnimal_";
      public GameObject allParticles;
      public AlphabetGamePickingFrameOverlay pickingFrameOverlay;
      public AULayer gameBg;
      public AULayer gameKeyPad;

      private float _posx;
      private int _boxCount;
      private float _boxSpace;
      /// <summary>
      /// _moveAnim writes only _posx; while it plays, Update copies that value onto the name
      /// layer's x each frame.
      /// </summary>
      private AUBasicAnim<float> _moveAnim = new AUBasicAnim<float>();
      /// <summary>
      /// Every box shares one fade-in anim and one fade-out anim, and fadein and fadeout retarget
      /// them on each call.
      /// </summary>
      private AUBasicAnim<float> _fadeinAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _typeHintFadeAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _pullHintFadeAnim = new AUBasicAnim<float>();
      /// <summary>
      /// Times the celebration; when it ends, OnBasicAnimEnded turns touch back on and shows the
      /// overlay.
      /// </summary>
      private AUBasicAnim<float> _particlesTimer = new AUBasicAnim<float>();

      private AULayer _nameLayer;

      /// <summary>
      /// _textBoxes shows the typed letter of each slot, _textBoxLetters holds the animal letter
      /// revealed in the same slot once it is matched, and _letters holds the keypad keys A to Z by
      /// index.
      /// </summary>
      private AULayer[] _textBoxes;
      private AULayer[] _textBoxLetters;
      private AULayer[] _letters;

      private AULayer _backspace;

      private AULayer _spellYourNameDesc;
      private AULayer _pullTheAnimalDesc;

      private AUButton _shareButton;

      // Use this for initialization
      private void Start()
      {
        _boxCount = 0;

        _nameLayer = GetComponent<AULayer>();
        _textBoxes = new AULayer[_maxNumBoxes];
        _textBoxLetters = new AULayer[_maxNumBoxes];
        for (int i = 0; i < _maxNumBoxes; ++i)
        {
          // Names use a two-digit index, so i = 0 looks up TextBox01 and Letter01. GameObject.Find
          // returns null for a missing object, so a missing one fails here with a null reference.
          _textBoxes[i] = GameObject.Find("TextBox" + (i + 1).ToString("00")).GetComponent<AULayer>();
          _textBoxLetters[i] = GameObject.Find("Letter" + (i + 1).ToString("00")).GetComponent<AULayer>();
        }

        _letters = new AULayer[26];
        char letter = 'A';
        for (int i = 0; i < 26; ++i)
        {
          // Keys are found as "Letter A" to "Letter Z", so _letters[i] is the key for the i-th
          // letter of the alphabet.
          _letters[i] = GameObject.Find("Letter " + letter).GetComponent<AULayer>();
          ++letter;
        }

        _backspace = GameObject.Find("Backspace").GetComponent<AULayer>();

        _spellYourNameDesc = GameObject.Find("Spell Your Name").GetComponent<AULayer>();
        _pullTheAnimalDesc = GameObject.Find("Pull Animals").GetComponent<AULayer>();

        _shareButton = GameObject.Find("Name Share Button").GetComponent<AUButton>();

        // The box pitch is measured from the scene, not taken from _dx, and only the drop hit test
        // uses it.
        _boxSpace = _textBoxes[1].position.x - _textBoxes[0].position.x;

        _moveAnim.duration = _textMoveDuration;
        _moveAnim.AddTarget((float val)=>{ _posx = val; });
        _fadeinAnim.duration = _textFadeDuration;
        _fadeinAnim.fromValue = 0;
        _fadeinAnim.toValue = 1;
        _fadeoutAnim.duration = _textFadeDuration;
        _fadeoutAnim.fromValue = 1;
        _fadeoutAnim.toValue = 0;
        _typeHintFadeAnim.duration = _hintFadeDuration;
        _typeHintFadeAnim.AddTarget( (float val) => { _spellYourNameDesc.opacity = val; } );
        _pullHintFadeAnim.duration = _hintFadeDuration;
        _pullHintFadeAnim.AddTarget( (float val) => { _pullTheAnimalDesc.opacity = val; } );
        _particlesTimer.duration = _particlesDuration;
        _particlesTimer.AddListener(this);
      }
	
      // Update is called once per frame
      private void Update()
      {
        // Only the move anim needs extra work each frame; the fades write opacity through their
        // own targets.
        if (_moveAnim.isPlaying)
        {
          _moveAnim.Update();
          _nameLayer.position = new Vector2(_posx, _nameLayer.position.y);
        }
        if (_fadeinAnim.isPlaying)
        {
          _fadeinAnim.Update();
        }
        if (_fadeoutAnim.isPlaying)
        {
          _fadeoutAnim.Update();
        }
        if(_typeHintFadeAnim.isPlaying)
        {
          _typeHintFadeAnim.Update();
        }
        if(_pullHintFadeAnim.isPlaying)
        {
          _pullHintFadeAnim.Update();
        }
        _particlesTimer.Update();
      }

      #region AUTouchListener

      public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
      {
        return false;
      }

      public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
      {
        return false;
      }

      /// <summary>
      /// Handles both keypad taps and backspace. A letter tap does nothing once all 13 boxes are
      /// full, and backspace does nothing when there are no boxes. Every path returns false.
      /// </summary>
      public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
      {
        // touch letter
        if (_boxCount < _maxNumBoxes)
        {
          for (int i = 0; i < 26; ++i)
          {
            if (layer == _letters[i])
            {
              // change image
              char letter = 'A';
              // Adding i to 'A' gives the i-th capital letter. For example, i = 3 gives 'D', so
              // the box shows AlphabetGame_TypeLetter_D and the hidden slot gets
              // AlphabetGame_LargeAnimal_D.
              letter += (char) i;
              _textBoxes[_boxCount].GetComponent<AUSprite>().SetImage(_boxImgNameInitial + letter);
              _textBoxLetters[_boxCount].GetComponent<AUSprite>().SetImage(_animalImgNameInitial + letter);
              // The animal letter stays invisible until a matching animal is dropped on this box.
              _textBoxLetters[_boxCount].opacity = 0;
              // fadein
              _textBoxes[_boxCount].GetComponent<AlphabetGameLetterBox>().Fadein();

              // The first letter leaves the layer where it is. From the second letter on, the
              // target uses the count before the increment: _boxCount 1 gives 468 - 38.5 = 429.5.
              if (_boxCount > 0)
              {
                // move name
                _moveAnim.fromValue = _nameLayer.position.x;
                _moveAnim.toValue = _nameBeginPos - _dx * _boxCount;
                _moveAnim.Play(true);
              }

              ++_boxCount;

              // hide share
              _shareButton.GetComponent<AULayer>().opacity = 0;

              // hide type hint
              _typeHintFadeAnim.fromValue = _spellYourNameDesc.opacity;
              _typeHintFadeAnim.toValue = 0;
              _typeHintFadeAnim.Play(true);

              // Returning as soon as the key is found keeps a letter tap from falling through to
              // the backspace check.
              return false;
            }
          }
        }

        // touch backspace
        if (_boxCount > 0 && layer == _backspace)
        {
          // Decrementing first makes _boxCount the index of the box being cleared.
          --_boxCount;
          _textBoxes[_boxCount].GetComponent<AlphabetGameLetterBox>().Fadeout();
          // move name if not zero
          if (_boxCount > 0)
          {
            // move name
            _moveAnim.fromValue = _nameLayer.position.x;
            // Uses the new count minus one, the same as the typing formula: going from 3 boxes to
            // 2 targets 468 - 38.5 = 429.5.
            _moveAnim.toValue = _nameBeginPos - _dx * (_boxCount - 1);
            _moveAnim.Play(true);
          }
          else if (_boxCount == 0)
          {
            // restore hints
            _typeHintFadeAnim.fromValue = _spellYourNameDesc.opacity;
            _typeHintFadeAnim.toValue = 1;
            _typeHintFadeAnim.Play(true);
            _pullHintFadeAnim.fromValue = _pullTheAnimalDesc.opacity;
            _pullHintFadeAnim.toValue = 1;
            _pullHintFadeAnim.Play(true);
            // hide share
            _shareButton.GetComponent<AULayer>().opacity = 0;
          }
        }

        return false;
      }

      public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
      {
      }

      #endregion

      #region AlphabetGameAnimalLetterMoveListener

      /// <summary>
      /// Called when a dragged animal letter is released. A drop that doesn't land on a typed box
      /// with the same letter sends the animal back with Snapin. A matching drop clears that box
      /// and may complete the name.
      /// </summary>
      public void OnAnimalLetterMoveEnded(AULayer layer)
      {
        // empty textboxes
        if (_boxCount == 0)
        {
          layer.GetComponent<AlphabetGameAnimalLetter>().Snapin();
          return;
        }

        // has text box
        // check overlapping
        float miny = _nameLayer.position.y;
        float maxy = miny + _textBoxes[0].size.y; // size y
        float minx = _nameLayer.position.x;
        float maxx = minx + _boxSpace * _boxCount;

        Vector2 pos = layer.center;
        if (pos.y <= maxy && pos.y >= miny && pos.x <= maxx && pos.x >= minx)
        {
          // With minx 300 and _boxSpace 40, a center at x 385 gives floor(85 / 40) = 2, the third
          // box. A center exactly on maxx gives idx equal to _boxCount, which the next check
          // rejects.
          int idx = Mathf.FloorToInt((pos.x - minx) / _boxSpace);
          if (idx < 0 || idx >= _boxCount)
          {
            layer.GetComponent<AlphabetGameAnimalLetter>().Snapin();
            return;
          }

          // remove spell text
          string currLetter = _textBoxes[idx].GetComponent<AUSprite>().imageName;
          string animalLetter = layer.GetComponent<AUSprite>().imageName;

          // Only the last character of each image name is compared, so the box and the animal
          // match when they name the same letter.
          if(currLetter[currLetter.Length-1] == animalLetter[animalLetter.Length-1])
          {
            // Switching to the empty image hides the typed letter and also marks the box as
            // matched for the completion check below.
            _textBoxes[idx].GetComponent<AUSprite>().SetImage(_emptyBoxImgName);
            fadein(_textBoxLetters[idx]);
            // hide animal
            layer.GetComponent<AlphabetGameAnimalLetter>().Fadeout();
            // hide hints
            _pullHintFadeAnim.fromValue = _pullTheAnimalDesc.opacity;
            _pullHintFadeAnim.toValue = 0;
            _pullHintFadeAnim.Play(true);

            // check completion
            bool completed = true;
            string currName = string.Empty;
            // The name counts as complete only if every typed box shows the empty image. The loop
            // also gathers the last character of each revealed animal image.
            for (int i = 0; i < _boxCount; ++i )
            {
              if(_textBoxes[i].GetComponent<AUSprite>().imageName != _emptyBoxImgName)
              {
                completed = false;
                break;
              }
              else
              {
                string letter = _textBoxLetters[i].GetComponent<AUSprite>().imageName;
                currName += letter[letter.Length - 1];
              }
            }

            if(completed)
            {
              // Keypad and background input stay off for the 5 second particle timer;
              // OnBasicAnimEnded turns them back on.
              gameBg.childrenTouchDisabled = true;
              gameKeyPad.childrenTouchDisabled = true;
              PlayParticles();
            }
          }
          else
          {
            layer.GetComponent<AlphabetGameAnimalLetter>().Snapin();
          }
        }
        else
        {
          // snap animal
          layer.GetComponent<AlphabetGameAnimalLetter>().Snapin();
        }
      }

      #endregion

      #region AUButtonListener

      public void OnButtonDown(AUButton button)
      {

      }

      /// <summary>
      /// Shows the overlay only when every typed box is matched. With no boxes the loop never runs,
      /// so completed stays true and Show receives an empty string.
      /// </summary>
      public void OnButtonUp(AUButton button)
      {
        if (button == _shareButton)
        {
          // check completion
          bool completed = true;
          string currName = string.Empty;
          for (int i = 0; i < _boxCount; ++i)
          {
            if (_textBoxes[i].GetComponent<AUSprite>().imageName != _emptyBoxImgName)
            {
              completed = false;
              break;
            }
            else
            {
              string letter = _textBoxLetters[i].GetComponent<AUSprite>().imageName;
              currName += letter[letter.Length - 1];
            }
          }

          if (completed)
          {
            pickingFrameOverlay.Show(currName);
          }
        }
      }

      #endregion

      #region AUBasicAnimListener

      /// <summary>
      /// Only the particles timer reports here. The completion check runs again before the overlay
      /// is shown, and the particles stop afterwards.
      /// </summary>
      public void OnBasicAnimEnded(AUBasicAnim anim)
      {
        if (anim == _particlesTimer)
        {
          gameBg.childrenTouchDisabled = false;
          gameKeyPad.childrenTouchDisabled = false;
          // check completion
          bool completed = true;
          string currName = string.Empty;
          for (int i = 0; i < _boxCount; ++i)
          {
            if (_textBoxes[i].GetComponent<AUSprite>().imageName != _emptyBoxImgName)
            {
              completed = false;
              break;
            }
            else
            {
              string letter = _textBoxLetters[i].GetComponent<AUSprite>().imageName;
              currName += letter[letter.Length - 1];
            }
          }

          if(completed)
          {
            pickingFrameOverlay.Show(currName);
          }
          StopParticles();
        }
      }

      #endregion

      /// <summary>
      /// Sets both hints to full opacity at once. If a hint fade is still playing, it keeps writing
      /// its own opacity over this value.
      /// </summary>
      public void RestoreDiscriptions()
      {
        _pullTheAnimalDesc.opacity = 1;
        _spellYourNameDesc.opacity = 1;
      }

      /// <summary>
      /// Uses the single shared fade-in anim. If it is already running for another layer, this
      /// layer goes straight to full opacity so the earlier fade isn't cut off. Otherwise the old
      /// target is removed so that only this layer is driven.
      /// </summary>
      private void fadein(AULayer layer)
      {
        if (_fadeinAnim.isPlaying)
        {
          layer.opacity = 1;
          return;
        }

        _fadeinAnim.RemoveAllTargets();
        _fadeinAnim.AddTarget((float val) => { layer.opacity = val; });
        _fadeinAnim.Play(true);
      }

      /// <summary>
      /// Works like fadein, but with the shared fade-out anim and a jump to zero opacity.
      /// </summary>
      private void fadeout(AULayer layer)
      {
        if (_fadeoutAnim.isPlaying)
        {
          layer.opacity = 0;
          return;
        }

        _fadeoutAnim.RemoveAllTargets();
        _fadeoutAnim.AddTarget((float val) => { layer.opacity = val; });
        _fadeoutAnim.Play(true);
      }

      /// <summary>
      /// Starts the 5 second timer that ends the celebration, then every particle system under
      /// allParticles and this object's AudioSource.
      /// </summary>
      private void PlayParticles()
      {
        _particlesTimer.Play(true);
        var particles = allParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particles)
        {
          ps.Play();
        }
        GetComponent<AudioSource>().Play();
      }

      /// <summary>
      /// Stops only the particle systems; the AudioSource isn't stopped here.
      /// </summary>
      private void StopParticles()
      {
        var particles = allParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particles)
        {
          ps.Stop();
        }
      }
    }
  }
}
