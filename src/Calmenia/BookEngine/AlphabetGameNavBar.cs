/*
 * Animates the letter keypad between two layouts as a fixed chain of steps, each started from
 * OnBasicAnimEnded. Opening spreads letters B to M apart one at a time, lifts letters N to Z, then
 * slides the backspace key left and tells listeners the open has ended. Closing plays the same
 * steps in reverse order and ends by telling listeners the close has ended. All six anims write
 * into two shared fields, _posX and _posY, which Update copies onto the letters or the backspace
 * key of whichever step is playing.
 */
using UnityEngine;

namespace Calmenia.BookEngine
{
  namespace Abc
  { 
    public class AlphabetGameNavBar : AUListenableMonoBehaviour<AlphabetGameNavBarListener>, AUBasicAnimListener
    {
      private const float _separateDuration = 0.05f;
      private const float _moveDuration = 0.2f;
      /// <summary>
      /// Each separate step adds this gap, so once open, letter k (1 to 12) sits 4k further right.
      /// Closing removes the same amount, so letter 12 moves 48 each way.
      /// </summary>
      private const float _gap = 4f;
      /// <summary>
      /// Pitch Update uses to place each letter after the moving one.
      /// </summary>
      private const float _sizeX = 60f;
      private const float _listPos = 154f;
      private const float _dropPos = 42f;
      /// <summary>
      /// Backspace x when open (881) and when closed (977).
      /// </summary>
      private const float _shiftLeftPos = 881f;
      private const float _shiftRightPos = 977f;
      /// <summary>
      /// Only letters 1 to 12 are spread; letter 0 never moves.
      /// </summary>
      private const int _startMoveIdx = 1;
      private const int _endMoveIdx = 12;

      private float _posX;
      private float _posY;

      /// <summary>
      /// Index of the letter whose gap is animating; every letter from it to _endMoveIdx moves with
      /// it.
      /// </summary>
      private int _moveIdx;

      private AULayer[] _letters;
      private AULayer _backspace;

      private AUBasicAnim<float> _separateAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _mergeAnim = new AUBasicAnim<float>();

      private AUBasicAnim<float> _liftAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _dropAnim = new AUBasicAnim<float>();

      private AUBasicAnim<float> _shiftLeftAnim = new AUBasicAnim<float>();
      private AUBasicAnim<float> _shiftRightAnim = new AUBasicAnim<float>();


      // Use this for initialization
      private void Start()
      {
        _letters = new AULayer[26];
        char letter = 'A';
        for (int i = 0; i < 26; ++i)
        {
          _letters[i] = GameObject.Find("Letter " + letter).GetComponent<AULayer>();
          ++letter;
        }

        _backspace = GameObject.Find("Backspace").GetComponent<AULayer>();

        _separateAnim.duration = _separateDuration;
        _separateAnim.AddTarget((float val) => { _posX = val; });
        _separateAnim.AddListener(this);
        _mergeAnim.duration = _separateDuration;
        _mergeAnim.AddTarget((float val) => { _posX = val; });
        _mergeAnim.AddListener(this);

        _liftAnim.duration = _moveDuration;
        _liftAnim.AddTarget((float val) => { _posY = val; });
        _liftAnim.AddListener(this);
        _liftAnim.fromValue = _dropPos;
        _liftAnim.toValue = _listPos;
        _dropAnim.duration = _moveDuration;
        _dropAnim.AddTarget((float val) => { _posY = val; });
        _dropAnim.AddListener(this);
        _dropAnim.fromValue = _listPos;
        _dropAnim.toValue = _dropPos;

        _shiftLeftAnim.duration = _moveDuration;
        _shiftLeftAnim.AddTarget((float val) => { _posX = val; });
        _shiftLeftAnim.AddListener(this);
        _shiftLeftAnim.fromValue = _shiftRightPos;
        _shiftLeftAnim.toValue = _shiftLeftPos;
        _shiftRightAnim.duration = _moveDuration;
        _shiftRightAnim.AddTarget((float val) => { _posX = val; });
        _shiftRightAnim.AddListener(this);
        _shiftRightAnim.fromValue = _shiftLeftPos;
        _shiftRightAnim.toValue = _shiftRightPos;
      }
	
      // Update is called once per frame
      private void Update()
      {
        if(_separateAnim.isPlaying)
        {
          _separateAnim.Update();
          // update position
          for(int i = _moveIdx; i <= _endMoveIdx; ++i)
          {
            // Letters from _moveIdx on stay 60 apart behind the moving letter. With _moveIdx 1 and
            // _posX 104, letter 2 goes to 164 and letter 12 to 764.
            _letters[i].position = new Vector2(_posX + _sizeX * (i-_moveIdx), _letters[i].position.y);
          }
        }
        if (_liftAnim.isPlaying)
        {
          _liftAnim.Update();

          // _startMoveIdx + 12 is 13, so lift and drop move letters 13 to 25 vertically.
          for (int i = _startMoveIdx + 12; i <= 25; ++i)
          {
            _letters[i].position = new Vector2(_letters[i].position.x, _posY);
          }
        }
        if (_shiftLeftAnim.isPlaying)
        {
          _shiftLeftAnim.Update();
          _backspace.position = new Vector2(_posX, _backspace.position.y);
        }
        if (_mergeAnim.isPlaying)
        {
          _mergeAnim.Update();

          // The layout is written only if the step is still playing after Update; OnBasicAnimEnded
          // writes the finished step's final layout.
          if (_mergeAnim.isPlaying)
          {
            for (int i = _moveIdx; i <= _endMoveIdx; ++i)
            {
              _letters[i].position = new Vector2(_posX + _sizeX * (i - _moveIdx), _letters[i].position.y);
            }
          }
        }
        if (_dropAnim.isPlaying)
        {
          _dropAnim.Update();

          for (int i = _startMoveIdx + 12; i <= 25; ++i)
          {
            _letters[i].position = new Vector2(_letters[i].position.x, _posY);
          }
        }
        if (_shiftRightAnim.isPlaying)
        {
          _shiftRightAnim.Update();
          _backspace.position = new Vector2(_posX, _backspace.position.y);
        }
      }

      public void PlayOpenAnim()
      {
        _moveIdx = _startMoveIdx;
        _separateAnim.fromValue = _letters[_moveIdx].position.x;
        _separateAnim.toValue = _letters[_moveIdx].position.x + _gap;
        _separateAnim.Play(true);
      }

      public void PlayCloseAnim()
      {
        // The merge values for letter 12 are set now, but the merge starts only after shift right
        // and drop. Neither of those changes letter 12's x, so the values stay valid.
        _moveIdx = _endMoveIdx;
        _mergeAnim.fromValue = _letters[_moveIdx].position.x;
        _mergeAnim.toValue = _letters[_moveIdx].position.x - _gap;
        _shiftRightAnim.Play(true);
      }

      public void OnBasicAnimEnded(AUBasicAnim anim)
      {
        if (anim == _separateAnim)
        {
          // last position
          for (int i = _moveIdx; i <= _endMoveIdx; ++i)
          {
            // Writes the finished step's final layout before _moveIdx advances, because the next
            // step reads that letter's new x as its start.
            _letters[i].position = new Vector2(_posX + _sizeX * (i - _moveIdx), _letters[i].position.y);
          }

          ++_moveIdx;
          if (_moveIdx <= _endMoveIdx)
          {
            _separateAnim.fromValue = _letters[_moveIdx].position.x;
            _separateAnim.toValue = _letters[_moveIdx].position.x + _gap;
            _separateAnim.Play(true);
          }
          else
          {
            // After letter 12 the chain goes on: lift, then shift left, then OnNavBarOpenEnded.
            _liftAnim.Play(true);
          }
        }
        else if (anim == _liftAnim)
        {
          _shiftLeftAnim.Play(true);
        }
        else if (anim == _shiftRightAnim)
        {
          _dropAnim.Play(true);
        }
        else if (anim == _dropAnim)
        {
          _mergeAnim.Play(true);
        }
        else if (anim == _mergeAnim)
        {
          // last position
          for (int i = _moveIdx; i <= _endMoveIdx; ++i)
          {
            _letters[i].position = new Vector2(_posX + _sizeX * (i - _moveIdx), _letters[i].position.y);
          }

          // Merge steps run from 12 down to 1, and each pulls the letters from _moveIdx on back by
          // 4. Once the index drops below 1, the close is done.
          --_moveIdx;
          if (_moveIdx >= _startMoveIdx)
          {
            _mergeAnim.fromValue = _letters[_moveIdx].position.x;
            _mergeAnim.toValue = _letters[_moveIdx].position.x - _gap;
            _mergeAnim.Play(true);
          }
          else
          {
            foreach(var l in listeners)
            {
              l.OnNavBarCloseEnded(this);
            }
          }
        }
        else if (anim == _shiftLeftAnim)
        {
          foreach (var l in listeners)
          {
            l.OnNavBarOpenEnded(this);
          }
        }
      }
    }
  }
}
