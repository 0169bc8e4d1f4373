/*
 * Tweens the game background between a cover pose and a game pose. MoveToGamePos and
 * MoveToCoverPos read the current local position and Z angle as start values and play two eased
 * animations of equal length, which Awake binds to the transform and Update ticks every frame.
 * Starting from the current values lets a move reverse midway without a jump.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    public class AbcGameBg : MonoBehaviour
    {
        private const float design_height = 768;
        private const float design_width = 1024;
        private const float GAME_BG_DURATION = 1.2f;
        private const float coverAngle = 4;
        private const float gameAngle = 0;
        /// <summary>
        /// Local x and y targets of the two poses, paired with coverAngle and gameAngle.
        /// </summary>
        private Vector2 coverPos = new Vector2(561, -393);
        private Vector2 gamePos = new Vector2(504, 271);

        private AUBasicAnim<Vector2> posAnim = new AUBasicAnim<Vector2>();
        private AUBasicAnim<float> angleAnim = new AUBasicAnim<float>();

        public void MoveToGamePos()
        {
            posAnim.fromValue = transform.localPosition;
            posAnim.toValue = gamePos;
            // Reads the current tilt as the start, e.g. a background at 4 degrees animates from 4
            // to 0.
            angleAnim.fromValue = transform.localEulerAngles.z;
            angleAnim.toValue = gameAngle;
            posAnim.Play(true);
            angleAnim.Play(true);
        }

        public void MoveToCoverPos()
        {
            posAnim.fromValue = transform.localPosition;
            posAnim.toValue = coverPos;
            angleAnim.fromValue = transform.localEulerAngles.z;
            angleAnim.toValue = coverAngle;
            posAnim.Play(true);
            angleAnim.Play(true);
        }
        void Awake()
        {
            // The position setter keeps the existing local z, so the background's depth stays as
            // placed.
            posAnim.AddTarget(
                (Vector2 val) => {
                    transform.localPosition = new Vector3(val.x,
                                                          val.y,
                                                          transform.localPosition.z);
                }
            );
            posAnim.duration = GAME_BG_DURATION;
            posAnim.easingFunc = AUBasicAnim.EaseInOut;

            angleAnim.AddTarget(
                (float val) => {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                          transform.localEulerAngles.y,
                                                          val);
                }
            );
            angleAnim.duration = GAME_BG_DURATION;
            angleAnim.easingFunc = AUBasicAnim.EaseInOut;
        }

        /// <summary>
        /// Both animations only move when ticked here.
        /// </summary>
        void Update()
        {
            posAnim.Update();
            angleAnim.Update();
        }
    }
}
