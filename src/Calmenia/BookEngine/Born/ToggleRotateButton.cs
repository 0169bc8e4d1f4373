/*
 * Implements a touch toggle whose on state flips on each accepted touch and animates its layer's
 * rotation to -90 when on or to 360 when off, over 0.3 seconds. Start routes animation values to
 * the layer, sets the initial angle from the serialized state and subscribes to touches. Update
 * advances the animation only while it plays. Listeners are told after the new state is set.
 */
using System.Collections.Generic;using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    [AddComponentMenu("Calmenia/AU ToggleRotateButton")]
    [RequireComponent(typeof(AUSprite))]
    [RequireComponent(typeof(AULayer))]
    public class ToggleRotateButton : AUListenableMonoBehaviour<ToggleRotateButtonListener>,
                                                          AUTouchListener
    {
        /// <summary>
        /// Length in seconds of the animation in both directions.
        /// </summary>
        private const float _duration = 0.3f;

#pragma warning disable 0649
        [SerializeField] private bool _isOn;
#pragma warning restore 0649

        private AULayer _layer;
        /// <summary>
        /// A value of -1 means no finger is tracked. A touch sets it when it begins, and it is
        /// cleared when the touch ends or is canceled.
        /// </summary>
        private int _fingerId = -1;
        private AUBasicAnim<float> _rotateAnim = new AUBasicAnim<float>();

   	    public bool isOn
        {
            get { return _isOn; }
            set {
                // Assigning the current value returns early, so the animation is not restarted.
                if(_isOn == value) return;

                _isOn = value;

                if(isOn)
                {
                    // Starting from the layer's present angle lets a toggle made mid-animation
                    // continue from where the layer is, without a jump.
                    _rotateAnim.fromValue = layer.rotation;
                    _rotateAnim.toValue = -90.0f;
                    _rotateAnim.Play(true);
                }
                else
                {
                    _rotateAnim.fromValue = layer.rotation;
                    _rotateAnim.toValue = 360.0f;
                    _rotateAnim.Play(true);
                }
            }
        }

        AULayer  layer
        {
            get
            {
                if(_layer) { return _layer; }
                return _layer = GetComponent<AULayer>();
            }
        }

        public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
        {
            if(!enabled) { return false; }
            // While one finger is held down, any other touch is ignored.
            if(_fingerId != -1) { return false; }
            _fingerId = evt.fingerId;

            isOn = !isOn;

            foreach (ToggleRotateButtonListener listener in listeners)
            {
                listener.OnRotateButtonToggled(this);
            }

            return false;
        }

        public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
        {
            _fingerId = -1;
            return false;
        }

        public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
        {
            // Cancel clears only its own finger, while ended clears unconditionally.
            if(evt.fingerId != _fingerId) { return; }
            _fingerId = -1;
        }


        void Start ()
        {
            _rotateAnim.AddTarget(val => {
                layer.rotation = val;
            });
            _rotateAnim.duration = _duration;
            
            // The initial angle is set without animating. Here 0 is used for off, which is the
            // same orientation as the 360 that the setter targets.
            if(_isOn)
            {
                layer.rotation = -90.0f;
            }
            else
            {
                layer.rotation = 0.0f;
            }

            layer.AddListener(this);
        }

        void OnDisable ()
        {
            // do nothing
        }

        private void Update()
        {
            if(_rotateAnim.isPlaying)
            {
                _rotateAnim.Update();
            }
        }

    }
}
