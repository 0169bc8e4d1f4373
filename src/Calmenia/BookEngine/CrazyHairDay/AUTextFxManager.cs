using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Calmenia.BookEngine.CrazyHairDay
{
    /// <summary>
    /// Text Animation and Audio Synchronizer Data
    /// This is stored in AUTextFxManager to add the addintional options available for T.Ae
    /// </summary>
    [Serializable]
    public class TextFxData
    {
        /// <summary>
        /// The effect sync object 
        /// This is the root object of the effect object. 
        /// </summary>
        public EffectManager m_effect_sync;
        /// <summary>
        /// The position offset.
        /// This is applied with the m_force_effects_to_origin defined in AUTextFxManager
        /// </summary>
        public Vector3 m_position_offset;
    }

    public class AUTextFxManager : MonoBehaviour
    {

        public TextFxData[] m_effects;

        /// <summary>
        /// The force effects to origin.
        /// If set to true, then on play, it moves to its origin. 
        /// </summary>
        public bool m_force_effects_to_origin = true;

        /// <summary>
        /// Only the effect currently held is touched by opacity, voice and show/hide calls, and
        /// each new load or play deactivates the previous one.
        /// </summary>
        private int m_effect_index;
        private EffectManager m_current_active_effect; //cached for faster processing on set text opacity
        private bool m_is_textfx_hide = false;
        private float m_opacity = 1f;

        /// <summary>
        /// Plays the effect.
        /// </summary>
        /// <param name="effect_idx">Effect index.</param>
        /// <param name="text_animation_delay">Text animation delay.</param>
        /// <param name="audio_play_delay">Audio play delay.</param>
        public void PlayEffect(int effect_idx, float text_animation_delay, float audio_play_delay)
        {
            if (m_current_active_effect != null)
                m_current_active_effect.gameObject.SetActive(false);

            // The new effect is stored even while text is hidden, so a later ShowText activates
            // it, although it will not have been played or voiced.
            m_current_active_effect = m_effects[effect_idx].m_effect_sync;

            if (m_is_textfx_hide) return;

            m_current_active_effect.gameObject.SetActive(true);
            // The stored opacity is reapplied because opacity may have been set while a different
            // effect was active.
            m_current_active_effect.SetTextOpacity(m_opacity);
            if (m_force_effects_to_origin)
                m_current_active_effect.transform.localPosition = m_effects[effect_idx].m_position_offset;

            m_current_active_effect.PlayAnimation(text_animation_delay);

            // The voice is started only after the animation is triggered, and the two delays are
            // independent, so narration can lead or trail the text.
            StartVoice(audio_play_delay);
        }

        /// <summary>
        /// Shows the effect without its voice: the start action runs after start_delay and the
        /// end action after end_delay (both counted from now).
        /// </summary>
        public void PlayEffectWithoutAudio(int effect_idx, float start_delay, float end_delay, Action on_start, Action on_end)
        {
            if (m_current_active_effect != null)
                m_current_active_effect.gameObject.SetActive(false);

            m_current_active_effect = m_effects[effect_idx].m_effect_sync;
            m_current_active_effect.gameObject.SetActive(!m_is_textfx_hide);
            if (m_force_effects_to_origin)
                m_current_active_effect.transform.localPosition = m_effects[effect_idx].m_position_offset;

            StartCoroutine(RunActionsWithDelay(start_delay, on_start, end_delay, on_end));
        }

        IEnumerator RunActionsWithDelay(float start_delay, Action on_start, float end_delay, Action on_end)
        {
            yield return new WaitForSeconds(start_delay);
            on_start();
            yield return new WaitForSeconds(end_delay - start_delay);
            on_end();
        }

        /// <summary>
        /// Plays the current effect's text animation again at once, e.g. to show changed colours.
        /// </summary>
        public void PlayAnimation()
        {
            m_current_active_effect.PlayAnimation(0f);
        }

        public void StopVoice()
        {
            m_current_active_effect.StopVoice();
        }

        /// <summary>
        /// Starts voice with delay for synchronization purpose.
        /// </summary>
        /// <returns>The voice with delay.</returns>
        /// <param name="delay">Delay.</param>
        IEnumerator StartVoiceWithDelay(float delay)
        {
            yield return new WaitForSeconds (delay);

            // The effect is read when the delay expires, so if another effect was played in the
            // meantime, it is that one which speaks.
            m_current_active_effect.StartVoice ();
        }

        public void StartVoice(float delay)
        {
            StartCoroutine (StartVoiceWithDelay (delay));
        }

        /// <summary>
        /// Hides the text.
        /// </summary>
        public void HideText()
        {
            if (m_current_active_effect != null)
                m_current_active_effect.gameObject.SetActive(false);

            m_is_textfx_hide = true;
        }

        /// <summary>
        /// Shows the text.
        /// </summary>
        public void ShowText()
        {
            if (m_current_active_effect != null)
                m_current_active_effect.gameObject.SetActive(true);

            m_is_textfx_hide = false;
        }

        public void SetTextOpacity(float opacity)
        {
            m_opacity = opacity;

            if (m_current_active_effect != null)
            {
                m_current_active_effect.SetTextOpacity(m_opacity);
            }
        }

        public void LoadAudio(int effect_idx, bool is_loaded_from_file, bool is_customize)
        {
            //this is used for loading the audio clip prior to animation to avoid lag from instantiating a prefab

            if (m_current_active_effect != null)
                m_current_active_effect.gameObject.SetActive(false);

            // Activating the effect and calling Load ahead of PlayEffect moves the loading cost
            // out of the moment the text starts.
            m_current_active_effect = m_effects[effect_idx].m_effect_sync;

            if (m_current_active_effect != null)
            {
                m_current_active_effect.gameObject.SetActive(true);
                m_current_active_effect.Load(is_loaded_from_file, is_customize);
            }
        }
    }

}
