/*
 * Scrolls one layer of sprites along a single axis with a position tween whose duration is the
 * distance divided by a speed. Each frame while the tween plays, Update reports to the
 * TLayersManager on the "BG" object when the layer's trailing edge has come onto the screen. It
 * moves the layer back to its start position once the whole layer has left the screen, and hands
 * each "tsprite" child that has fully left to the manager. Start must run before any Move,
 * StartMoving or UpdateSpeed call, because it sets the travel limits and binds the tween to the
 * layer position. Pause, Resume and UpdateSpeed stop and restart the same tween, picking it up
 * from the layer's current position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class TLayer : MonoBehaviour, AUBasicAnimListener, AUTouchListener 
    {
        public enum MoveDirection 
        {
            MoveDirectionLeft,
            MoveDirectionRight,
            MoveDirectionUp,
            MoveDirectionDown
        }
        
        public MoveDirection Direction
        {
            get { return _moveDirection; }
            set { _moveDirection = value;}
        }
        
        /// <summary>
        /// Write-only: sets the speed that the next MoveLeft/Right/Up/Down call uses. Unlike
        /// UpdateSpeed, it leaves a tween that is already running unchanged.
        /// </summary>
        public float Speed
        {
            set {_layerSpeed = value;}
        }
        
        /// <summary>
        /// True gives horizontal travel and false gives vertical travel; StartMoving,
        /// ResetLayerPosition, IfLastSpriteIn and UpdateSpeed all branch on it.
        /// </summary>
        public bool IsRow
        {
            get { return _isRow; }
            set {_isRow = value;}
        }
        
        /// <summary>
        /// How far outside the screen bound the trailing edge can still be when IfLastSpriteIn
        /// already counts the layer as fully in.
        /// </summary>
        public float Padding
        {
            get { return _padding; }
            set {_padding = value;}
        }
        
        MoveDirection _moveDirection;
        
        AULayer _layer;
        AUBasicAnim<Vector2> _moveAnim = new AUBasicAnim<Vector2>();
        TLayersManager _layerManager;
        AULayer _bgLayer;
    
        float _layerSpeed = 300.0f;
        int _tCount;
        float _pauseTime = 2.0f;
        float _padding;
        /// <summary>
        /// Tween end points set in Start. The left and bottom limits subtract the layer's size, so
        /// moving left or down ends with the far edge on the screen bound.
        /// </summary>
        float _layerLeftX;
        float _layerRightX;
        float _layerTopY;
        float _layerBottomY;
        List<string> _tList;
        FlushGame _thisGame;
        bool _isRow = true;
        /// <summary>
        /// Set by UpdateSpeed and cleared in OnBasicAnimEnded after the duration is worked out
        /// again.
        /// </summary>
        bool _speedChanged = false;
        /// <summary>
        /// Records in Pause whether the tween was running, so Resume restarts movement only in that
        /// case.
        /// </summary>
        bool _pauseStateWasMoving = false;
    
        void Start()
        {
            // Both "FlushGameScene" and "BG" must exist with these components; if either is
            // missing, Find returns null and this line throws.
            _thisGame = (FlushGame) GameObject.Find("FlushGameScene").GetComponent(typeof(FlushGame));
            _layerManager = (TLayersManager) GameObject.Find("BG").GetComponent(typeof(TLayersManager));
        
            _layer = gameObject.GetComponent<AULayer>();
            _bgLayer = GameObject.Find("BG").GetComponent<AULayer>();
        
            // Example: with a left bound of 0 and a layer width of 800, _layerLeftX is -800, so a
            // left move stops with the right edge at the screen's left bound.
            _layerLeftX   = _thisGame.ScreenBoundLeftX       - _layer.size.x;
            _layerRightX  = _thisGame.ScreenBoundRightX;
            _layerTopY    = _thisGame.ScreenBoundTopY;
            _layerBottomY = _thisGame.ScreenBoundBottomY     - _layer.size.y;
        
            // Every tween step writes straight into the layer position; registering as listener
            // routes the end of the tween to OnBasicAnimEnded.
            _moveAnim.AddTarget(delegate(Vector2 val) { _layer.position = val; } );
            _moveAnim.AddListener(this);
            _moveAnim.duration = 4;
            _moveAnim.easingFunc = AUBasicAnim.EaseNone;
        }
    
        /// <summary>
        /// Nothing is checked while the tween is stopped, so a paused layer neither wraps nor hands
        /// off sprites.
        /// </summary>
        void Update()
        {
            if (_moveAnim.isPlaying)
            {
                _moveAnim.Update();
            
                // There is no latch, so OnLayerFullIn is called on every frame for as long as the
                // condition holds.
                if (IfLastSpriteIn()) 
                {
                    _layerManager.OnLayerFullIn(name);
                }
            
                if (IfLayerOut()) 
                {
                    ResetLayerPosition();
                }
            
                // The array is a snapshot, so sprites moved to another layer inside the loop do
                // not change this iteration.
                Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();

                foreach (Transform child_transform in transforms) 
                {
                    if (child_transform.name.Contains("tsprite") && IfSpriteOut(child_transform)) 
                    {
                        _layerManager.MoveSpriteToAlternateLayer(name, child_transform.name);
                    }
                }
            }
        }
    
        /// <summary>
        /// Checks the trailing edge only. Moving right, the left edge is the trailing edge; with a
        /// left bound of 0 and a padding of 20, this returns true once position.x &gt;= -20. A
        /// direction that does not match the axis gives false.
        /// </summary>
        bool IfLastSpriteIn()
        {
            if (_isRow)
            {
                if ((_moveDirection == MoveDirection.MoveDirectionRight && (_layer.position.x >= (_thisGame.ScreenBoundLeftX - _padding))) ||
                    (_moveDirection == MoveDirection.MoveDirectionLeft  && (_layer.position.x + _layer.size.x <= (_thisGame.ScreenBoundRightX + _padding)))) 
                {
                    return true;
                }
            }
            else
            {
                if ((_moveDirection == MoveDirection.MoveDirectionUp   && (_layer.position.y >= (_thisGame.ScreenBoundBottomY - _padding))) ||
                    (_moveDirection == MoveDirection.MoveDirectionDown && (_layer.position.y + _layer.size.y <= (_thisGame.ScreenBoundTopY + _padding)))) 
                {
                    return true;
                }
            }
        
            return false;
        }
    
        /// <summary>
        /// True once the whole layer is past the far bound in the direction of travel, for example
        /// the left edge beyond the right bound when moving right.
        /// </summary>
        bool IfLayerOut()
        {
            Vector2 pos = _layer.position;
            Vector2 size = _layer.size;
        
            return ((_moveDirection == MoveDirection.MoveDirectionRight && (pos.x >= _thisGame.ScreenBoundRightX))  ||
                (_moveDirection == MoveDirection.MoveDirectionLeft  && (pos.x + size.x <= _thisGame.ScreenBoundLeftX)) ||
                (_moveDirection == MoveDirection.MoveDirectionUp    && (pos.y >= _thisGame.ScreenBoundTopY))     ||
                (_moveDirection == MoveDirection.MoveDirectionDown  && (pos.y + size.y <= _thisGame.ScreenBoundBottomY)));
        }
    
        /// <summary>
        /// A child's position is relative to the layer, so it is added to the layer position before
        /// the same far-bound test as IfLayerOut.
        /// </summary>
        bool IfSpriteOut(Transform sprite_transform)
        {
            AULayer sprite = sprite_transform.GetComponent<AULayer>();
        
            Vector2 pos   = _layer.position;
        
            Vector2 child_pos = pos + sprite.position;
            Vector2 child_size = sprite.size;
        
            return ((_moveDirection == MoveDirection.MoveDirectionRight && (child_pos.x >= _thisGame.ScreenBoundRightX))  ||
                (_moveDirection == MoveDirection.MoveDirectionLeft  && (child_pos.x + child_size.x <= _thisGame.ScreenBoundLeftX)) ||
                (_moveDirection == MoveDirection.MoveDirectionUp    && (child_pos.y >= _thisGame.ScreenBoundTopY))     ||
                (_moveDirection == MoveDirection.MoveDirectionDown  && (child_pos.y + child_size.y <= _thisGame.ScreenBoundBottomY)));
        }
    
        /// <summary>
        /// For rows, any direction other than Right moves left. For columns, any direction other
        /// than Up moves down.
        /// </summary>
        public void StartMoving() 
        {
            if (_isRow)
            {
                if (_moveDirection == MoveDirection.MoveDirectionRight) 
                {
                    MoveRight();
                } 
                else 
                {
                    MoveLeft();
                }
            }
            else
            {
                if (_moveDirection == MoveDirection.MoveDirectionUp) 
                {
                    MoveUp();
                }
                else
                {
                    MoveDown();
                }
            }
        }
    
        public void StopMoving() 
        {
            _moveAnim.Stop();
        }
    
        public bool IsMoving()
        {
            return _moveAnim.isPlaying;
        }
    
        /// <summary>
        /// Unlike StartMoving, this ignores IsRow, so a row layer can be sent up or down.
        /// </summary>
        public void Move(MoveDirection direction) 
        {
            if (direction == MoveDirection.MoveDirectionLeft) 
            {
                MoveLeft();
            }
        
            if (direction == MoveDirection.MoveDirectionRight) 
            {
                MoveRight();
            }
        
            if (direction == MoveDirection.MoveDirectionUp) 
            {
                MoveUp();
            }
        
            if (direction == MoveDirection.MoveDirectionDown) 
            {
                MoveDown();
            }
        }
    
        /// <summary>
        /// Duration = distance / speed. Example: from x=500 to -800 at 300 gives 1300/300 ≈ 4.33 s,
        /// so the speed on screen is fixed whatever the start point.
        /// </summary>
        void MoveLeft() 
        {
            _moveAnim.fromValue = _layer.position;
            _moveAnim.toValue = new Vector2(_layerLeftX, _layer.position.y);
            float length = Mathf.Abs(_moveAnim.toValue.x - _moveAnim.fromValue.x);
            _moveAnim.duration = length / _layerSpeed;
        
            _moveAnim.Play(true);
        }
    
        void MoveRight() 
        {
            _moveAnim.fromValue = _layer.position;
            _moveAnim.toValue = new Vector2(_layerRightX, _layer.position.y);
            float length = Mathf.Abs(_moveAnim.toValue.x - _moveAnim.fromValue.x);
            _moveAnim.duration = length / _layerSpeed;
        
            _moveAnim.Play(true);
        }
    
        void MoveUp() 
        {
            _moveAnim.fromValue = _layer.position;
            _moveAnim.toValue = new Vector2(_layer.position.x, _layerTopY);
            float length = Mathf.Abs(_moveAnim.toValue.y - _moveAnim.fromValue.y);
            _moveAnim.duration = length / _layerSpeed;
        
            _moveAnim.Play(true);
        }
    
        void MoveDown() 
        {
            _moveAnim.fromValue = _layer.position;
            _moveAnim.toValue = new Vector2(_layer.position.x, _layerBottomY);
            float length = Mathf.Abs(_moveAnim.toValue.y - _moveAnim.fromValue.y);
            _moveAnim.duration = length / _layerSpeed;
        
            _moveAnim.Play(true);
        }
    
        // AUTouchListener
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            return true;
        }
    
        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return true;
        }
    
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            return true;
        }
    
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
    
        }
    
        // AUBasicAnimListener
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            // After a speed change, the end point stays the same but the start point moves to the
            // current position, so the duration is worked out from the distance still left.
            if (anim == _moveAnim && _speedChanged)
            {
                _moveAnim.fromValue = _layer.position;
            
                if (_isRow)
                {
                    _moveAnim.duration = (_moveAnim.toValue.x - _moveAnim.fromValue.x) / _layerSpeed;
                }
                else
                {
                    _moveAnim.duration = (_moveAnim.toValue.y - _moveAnim.fromValue.y) / _layerSpeed;
                }
            
                _speedChanged = false;
            }
        }
    
        /// <summary>
        /// A coroutine: the move happens only when it is run through StartCoroutine, after
        /// waitSeconds.
        /// </summary>
        public IEnumerator PauseAndPlay(float waitSeconds, MoveDirection direction)
        {
            yield return new WaitForSeconds(waitSeconds);
            Move(direction);
        }

        /// <summary>
        /// The tween is stopped before repositioning, so the next frame does not overwrite the
        /// reset position.
        /// </summary>
        public void Reset()
        {
            _moveAnim.Stop();
            ResetLayerPosition();
        
            // Only layers whose name contains "secondary" give their sprites back to the manager;
            // every tsprite child is reset on both kinds of layer.
            Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();
        
            foreach (Transform child_transform in transforms) 
            {
                if (child_transform.name.Contains("tsprite")) 
                {
                    if (name.Contains("secondary"))
                    {
                        _layerManager.MoveSpriteToAlternateLayer(name, child_transform.name);
                    }
                    ((TSprite) child_transform.GetComponent(typeof(TSprite))).Reset();
                }
            }
        }
    
        /// <summary>
        /// Places the layer at its entry position for the current direction. Example moving right
        /// with a left bound of 0 and a width of 800: x = 0 - 800 - 100 = -900. Moving left, it
        /// starts 200 units inside the right bound; moving down, 40 units below the top.
        /// </summary>
        public void ResetLayerPosition()
        {
            float xRightTop = 200f;
            float xLeftAdj = 100.0f;
        
            float yAdj = 40.0f;
        
            if (_isRow)
            {
                if (_moveDirection == MoveDirection.MoveDirectionRight) 
                {
                    _layer.position = new Vector2(_thisGame.ScreenBoundLeftX - _layer.size.x - xLeftAdj, _layer.position.y);
                }
                else 
                {
                    _layer.position = new Vector2(_thisGame.ScreenBoundRightX - xRightTop, _layer.position.y);
                }
            }
            else
            {
                if (_moveDirection == MoveDirection.MoveDirectionUp) 
                {
                    _layer.position = new Vector2(_layer.position.x, _thisGame.ScreenBoundBottomY - _layer.size.y);
                }
                else
                {
                    _layer.position = new Vector2(_layer.position.x, _thisGame.ScreenBoundTopY - yAdj);
                }
            }
        }
    
        /// <summary>
        /// Keeps the existing end point and retimes from the current position. Example: 600 units
        /// left at 300 gives 2 s; a new speed of 600 gives 1 s. The tween restarts only if it was
        /// playing.
        /// </summary>
        public void UpdateSpeed(float newSpeed) 
        {
            bool isPlaying = _moveAnim.isPlaying;
            _moveAnim.Stop();
        
            _layerSpeed = newSpeed;
            _speedChanged = true;
        
            _moveAnim.fromValue = _layer.position;

            float distance;
            if (_isRow)
            {
                distance = Mathf.Abs(_moveAnim.toValue.x - _moveAnim.fromValue.x);
            }
            else
            {
                distance = Mathf.Abs(_moveAnim.toValue.y - _moveAnim.fromValue.y);
            }
            _moveAnim.duration = distance / _layerSpeed;
        
            if (isPlaying) 
            {
                _moveAnim.Play(true);
            }
        }
    
        /// <summary>
        /// Also disables touch on child layers until Resume.
        /// </summary>
        public void Pause() 
        {
            if (_moveAnim.isPlaying) 
            {
                _pauseStateWasMoving = true;
                _moveAnim.Stop();
            }
            else 
            {
                _pauseStateWasMoving = false;
            }
        
            _layer.childrenTouchDisabled = true;
        }
    
        /// <summary>
        /// Restarts through StartMoving, so the direction comes from IsRow and Direction and the
        /// duration from the current position.
        /// </summary>
        public void Resume() 
        {
            if (_pauseStateWasMoving) 
            {
                StartMoving();
            }
        
            _layer.childrenTouchDisabled = false;
        }

        void OnDestroy()
        {
            _layer = null;
            _layerManager = null;
            _bgLayer = null;
            _moveAnim = null;
            _thisGame = null;
        }
    }
}
