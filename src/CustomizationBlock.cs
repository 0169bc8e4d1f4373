/*
 * Runs one customization block: a panel of child objects (backgrounds, text edit and reset
 * buttons, audio record, stop, play, pause and reset buttons, a volume meter and a progress
 * slider) plus an on-screen text box drawn with immediate-mode GUI. Start finds the shared
 * CustomizationManager on the "Background" object, reads this block's text by the number in its
 * object name, places and textures the children, and decides whether the block starts active. Each
 * frame, Update sends taps to onTouchReceived, drives the meter and slider from a small state
 * machine, and starts SetBlockActive when the flag for it is set. OnGUI draws the text and handles
 * keyboard editing. Recordings are saved through the manager to a WAV path built from the page,
 * phase and block indexes, and several static fields carry state across scene loads.
 */
using UnityEngine;
using System.Collections;
using System;

public class CustomizationBlock : MonoBehaviour
{
    /// <summary>
    /// Describes one child object of the block: the child's transform name, the slot it fills, and
    /// the local depth it gets after placement.
    /// </summary>
    private struct ChildPrefabs
    {
        public string name;

        /// <summary>
        /// Used as the index into CustomizationGameObjects and also into the manager's element
        /// texture and position arrays, so all three must agree on the numbering.
        /// </summary>
        public CBUI_TYPE type;
        /// <summary>
        /// Overrides the z coordinate that placement sets, so the children layer by this value
        /// rather than by placement order.
        /// </summary>
        public float zPos;
    }

    /// <summary>
    /// Sets the object renderer.
    /// </summary>
    /// <param name='type'>
    /// Type.
    /// </param>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    private void SetObjectRenderer(CBUI_TYPE type, bool flag)
    {
        // Every element helper indexes CustomizationGameObjects by the enum's integer value, so
        // InitCustomizationGameObjects must already have filled the array; before that the array
        // is null and the call throws.
        CustomizationGameObjects[(int)type].renderer.enabled = flag;
    }
    /// <summary>
    /// Sets the object collider.
    /// </summary>
    /// <param name='type'>
    /// Type.
    /// </param>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    private void SetObjectCollider(CBUI_TYPE type, bool flag)
    {
        CustomizationGameObjects[(int)type].collider.enabled = flag;
    }
    /// <summary>
    /// Sets the object renderer and collider.
    /// </summary>
    /// <param name='type'>
    /// Type.
    /// </param>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    private void SetObjectRendererAndCollider(CBUI_TYPE type, bool flag)
    {
        // Hiding a button also turns off its collider, so the raycasts in onTouchReceived cannot
        // hit an invisible button.
        SetObjectRenderer(type, flag);
        SetObjectCollider(type, flag);
    }
    /// <summary>
    /// Gets the game object from type.
    /// </summary>
    /// <returns>
    /// The game object from type.
    /// </returns>
    /// <param name='type'>
    /// Type.
    /// </param>
    private GameObject GetGameObjectFromType(CBUI_TYPE type)
    {
        return CustomizationGameObjects[(int)type];
    }

    /// <summary>
    /// Inits the customization game objects.
    /// </summary>
    private void InitCustomizationGameObjects()
    {
        // One entry per child object; the table's length also sizes CustomizationGameObjects, so
        // every type used here must cast to an index below that length. The first entry sets no
        // type, so it takes the enum's default zero value.
        ChildPrefabs[] ChildNames = {
            new ChildPrefabs{name = "viewBGActive",     zPos = -3.0f },
            new ChildPrefabs{name = "viewBGInactive",   type = CBUI_TYPE.BG_IMAGE_INACTIVE, zPos = -3.5f },
            new ChildPrefabs{name = "textEditButton",   type = CBUI_TYPE.TEXT_EDIT_BUTTON, zPos = -4.0f },
            new ChildPrefabs{name = "textResetButton",  type = CBUI_TYPE.TEXT_RESET_BUTTON, zPos = -4.0f },
            new ChildPrefabs{name = "meterBG",          type = CBUI_TYPE.METER_BG, zPos = -4.0f},
            new ChildPrefabs{name = "meter",            type = CBUI_TYPE.METER_METER, zPos = -4.5f},
            new ChildPrefabs{name = "meterCover",       type = CBUI_TYPE.METER_COVER, zPos = -4.7f},
            new ChildPrefabs{name = "sliderBG",         type = CBUI_TYPE.SLIDER_BG, zPos = -4.5f},
            new ChildPrefabs{name = "slider",           type = CBUI_TYPE.SLIDER_BUTTON, zPos = -4.7f},
            new ChildPrefabs{name = "resetButton",      type = CBUI_TYPE.AUDIO_RESET_BUTTON, zPos = -4.0f},
            new ChildPrefabs{name = "stopButton",       type = CBUI_TYPE.AUDIO_STOP_BUTTON, zPos = -4.0f},
            new ChildPrefabs{name = "pauseButton",      type = CBUI_TYPE.AUDIO_PAUSE_BUTTON, zPos = -4.0f},
            new ChildPrefabs{name = "recordButton",     type = CBUI_TYPE.AUDIO_RECORD_BUTTON, zPos = -4.0f},
            new ChildPrefabs{name = "playButton",       type = CBUI_TYPE.AUDIO_PLAY_BUTTON, zPos = -4.0f},
            new ChildPrefabs{name = "textViewBGActive",     type = CBUI_TYPE.TEXT_VIEW_BG_ACTIVE, zPos = -3.7f},
            new ChildPrefabs{name = "textViewBGInactive",   type = CBUI_TYPE.TEXT_VIEW_BG_INACTIVE, zPos = -3.7f},
        };

        CustomizationGameObjects = new GameObject[ChildNames.Length];
        int arrayLen = ChildNames.Length;

        Vector2 childPos;

        for (int i = 0; i < arrayLen; i++)
        {
            // Transform.Find returns null for a missing child name, so a misnamed child makes this
            // line throw a NullReferenceException.
            GameObject ObjGO = gameObject.transform.Find(ChildNames[i].name).gameObject;

            int type = (int)ChildNames[i].type;
            ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[type];
            // Wrap mode is set on the texture itself, not on this material, so it applies wherever
            // that texture is used.
            ObjGO.renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;

            // The position comes from the manager's per-element position entry for this type; x
            // and y are read from two separate Position objects built from the same value.
            childPos  =  new Vector2(new Position(manager.elementPosition[type]).x, new Position(manager.elementPosition[type]).y);
            ObjGO.Posi(new Vector3(childPos.x, childPos.y, -2.5f),
                       new Vector2(manager.custBlockElementsTexture[type].width, manager.custBlockElementsTexture[type].height),manager.bookOrientation);

            // Replaces the placement depth of -2.5 with the table's zPos while keeping the x and y
            // that placement produced.
            ObjGO.transform.localPosition = new Vector3(ObjGO.transform.localPosition.x, ObjGO.transform.localPosition.y, ChildNames[i].zPos);

            // Stored by type rather than by loop index, so the table's order does not matter; two
            // entries with the same type would overwrite each other and leave another slot null.
            CustomizationGameObjects[(int)ChildNames[i].type] = ObjGO;
        }

        // The mask edit button sits under the thumbnail child and starts hidden, with its box
        // collider off.
        mGoMaskButton = gameObject.transform.Find("thumbnail").Find("maskEditButton").gameObject;

        mGoMaskButton.renderer.enabled = false;
        mGoMaskButton.GetComponent<BoxCollider>().enabled = false;

        // thumbnail is static and shared by every block, so each block that runs this picks the
        // next thumbnail texture in turn.
        Customization_Thumbnail.renderer.material.mainTexture = manager.custBlockThumbnailTexture[thumbnail];
        Customization_Thumbnail.renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;

        childPos   =  new Vector2(new Position(manager.thumbnailPosition).x, new Position(manager.thumbnailPosition).y);
        Customization_Thumbnail.Posi(new Vector3(childPos.x, childPos.y, -2.5f),
        new Vector2(manager.custBlockThumbnailTexture[thumbnail].width, manager.custBlockThumbnailTexture[thumbnail].height), manager.bookOrientation);

        // The counter stops advancing once it equals noCustBlocks. With noCustBlocks of 3,
        // successive blocks read indexes 0, 1, 2, and then 3 for every later block.
        if (thumbnail != CustomizationManager.noCustBlocks)
            thumbnail++;

        // Raises the thumbnail to the same depth as the meter cover and slider button.
        Customization_Thumbnail.transform.localPosition = new Vector3(Customization_Thumbnail.transform.localPosition.x, Customization_Thumbnail.transform.localPosition.y, -4.7f);
    }

    // Use this for initialization
    void Start()
    {
        TextResetHit = false;
        TextEditHit = false;
        AudioResetHit = false;
        thumbnailHit = false;
        // The buffer must exist before GetVolume runs, and its length has to match qSamples
        // because GetVolume reads qSamples entries.
        samples = new float[qSamples];

        // Throws if no object named "Background" exists or it has no CustomizationManager, since
        // the next lines use the result directly.
        customizationManager = GameObject.Find("Background");
        manager = customizationManager.GetComponent<CustomizationManager>();
        // Drops the first two characters of the object name and parses the rest, so "cb3" gives
        // index 3. OnGUI later looks the block up again as "cb" plus this index. A name whose
        // remainder is not a number throws FormatException here.
        text_Block_index = Convert.ToInt32(this.gameObject.name.Substring(2));
        block_DisplayText = manager.DisplayText[text_Block_index];
        block_DefaultText = manager.TextInput[text_Block_index];

        InitCustomizationGameObjects();

        GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.SLIDER_BG);
        // Width of the slider track in world units. It sets where the slider finishes
        // (fAudioSliderFinalPos) and how fast it moves in Update.
        fAudioSliderBGWidth = ObjGO.renderer.bounds.max.x - ObjGO.renderer.bounds.min.x;
        ObjGO = GetGameObjectFromType(CBUI_TYPE.SLIDER_BUTTON);
        // World x where the slider starts; resetAudioAnimation returns the slider to this value.
        m_slider_original_pos = ObjGO.transform.position.x;
        fAudioSliderWidth = ObjGO.renderer.bounds.max.x - ObjGO.renderer.bounds.min.x;
        fAudioSliderFinalPos = m_slider_original_pos + fAudioSliderBGWidth;

        // At rest only the record and play buttons are shown; stop and pause appear when recording
        // or playback begins.
        SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_STOP_BUTTON, false);
        SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);

        GameObject goMeterCover = GetGameObjectFromType(CBUI_TYPE.METER_COVER);
        GameObject goMeterMeter = GetGameObjectFromType(CBUI_TYPE.METER_METER);
        // Minus min.y plus max.y is the cover's height in world units.
        float fMeterHeight = goMeterCover.renderer.bounds.min.y* -1.0f + goMeterCover.renderer.bounds.max.y;
        // Moves the needle below the cover's position by half the cover's height less 0.1, keeping
        // the needle's own depth.
        goMeterMeter.transform.localPosition = new Vector3(goMeterCover.transform.localPosition.x, goMeterCover.transform.localPosition.y - fMeterHeight / 2.0f + 0.1f, goMeterMeter.transform.localPosition.z);
        // A fixed 5-degree starting tilt. Later rotations are relative and resetAudioAnimation
        // only undoes lastAngle, so this tilt stays.
        goMeterMeter.transform.Rotate(Vector3.back, 05.0f);

        scrollPosition             = Vector2.zero;

        // Block 0 becomes active at startup only when no block has been remembered as last active;
        // activation happens in Update through m_set_Block_Active. Every other block starts
        // inactive.
        if (text_Block_index == 0 && CustomizationManager.m_last_active_block == null)
        {
            m_set_Block_Active = true;
        }
        else
        {
            SetBlockInactive();
        }

        if (Microphone.devices.Length > 0)
        {
            micConnected = true;
            // Passing null queries the default device. When both values come back 0 the device
            // accepts any rate, so 44100 Hz is used as the recording rate.
            Microphone.GetDeviceCaps(null, out minFreq, out maxFreq);
            if (minFreq == 0 && maxFreq == 0)
                maxFreq = 44100;

            // goAudioSource is assigned only when a microphone exists; without one it stays null,
            // which the guard in StopRecordingAndSaveFile checks.
            goAudioSource = GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Gets the file path for current text block.
    /// </summary>
    /// <returns>
    /// The file path for current text block.
    /// </returns>
    private string GetFilePathForCurrentTextBlock()
    {
        // For pageIndex 2, phaseIndex 1 and tbIndex 0 this gives the data path plus
        // "/Audio/pg2ph1tb0.wav". Callers pass it through UrlUtils.GetLocalPathFromLocalFileUrl
        // before file operations, but give it unchanged to LoadAudioClip.
        return PageFlipScript.personalizationDataPath +
               @"/Audio/pg" + this.pageIndex + "ph" + this.phaseIndex + "tb" + this.tbIndex + ".wav";
    }

    /// <summary>
    /// Handles one tap at a screen position. Every block's Update calls this with the same tap, and
    /// each block acts only when the ray hits one of its own objects. The else-if chain means a
    /// single tap runs at most one action.
    /// </summary>
    private void onTouchReceived(Vector2 inputPos)
    {
        // Construct a ray from the current touch coordinates
        Ray ray = Camera.main.ScreenPointToRay(inputPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            // thumbnailHit is static and shared by every block, so once any thumbnail is tapped,
            // further thumbnail taps are ignored until a block's Start clears the flag.
            if ( !thumbnailHit && hit.collider.gameObject == Customization_Thumbnail)
            {
                // Remembers which block and manager position were in use; Start checks
                // m_last_active_block before making block 0 active by default.
                CustomizationManager.m_last_active_block = this.transform.name;
                CustomizationManager.m_last_manager_position = GameObject.Find("CustomizationBlockManager").transform.position;
                thumbnailHit = true;
                indexHit = this.pageIndex;
                phaseIndexHit = this.phaseIndex;
                // Turns off the Done button and the tapped collider so nothing else reacts while
                // the scene changes. Texts and the recording are saved before the load is
                // requested, and the lines after LoadLevel still run in this call.
                GameObject.Find("DoneButton").collider.enabled = false;
                hit.collider.gameObject.collider.enabled = false;
                manager.CreateTextFiles();
                this.StopRecordingAndSaveFile();
                PageFlipScript.isLoadedFromUI = false;
                Application.LoadLevel("Phase01");
                CustomizationManager.noCustBlocks = 0;
                thumbnail = 0;
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.TEXT_RESET_BUTTON))
            {
                this.StopRecordingAndSaveFile();

                // Restores the default text and removes the saved file, the edited flag, and the
                // two PlayerPrefs keys. For book title "Tales", page 1, phase 0 and block 2 the
                // keys are "Talespg1ph0tb2xpos" and "Talespg1ph0tb2ypos".
                manager.DeleteFile(this.pageIndex, this.phaseIndex, tbIndex);
                block_DisplayText = block_DefaultText;
                manager.TextEditedForBlock[text_Block_index] = false;

                PlayerPrefs.DeleteKey(manager.bookConfig.book.title + "pg" + this.pageIndex + "ph" + this.phaseIndex + "tb" + tbIndex + "xpos");
                PlayerPrefs.DeleteKey(manager.bookConfig.book.title + "pg" + this.pageIndex + "ph" + this.phaseIndex + "tb" + tbIndex + "ypos");
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_RECORD_BUTTON))
            {
                //Start Record
                m_slider_anim_state = Slider_Animstate.stopAnim;
                // Swaps record for stop and stops any playback first, so the meter reads only the
                // live recording.
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_RECORD_BUTTON, false);
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_STOP_BUTTON, true);

                if (GetComponent<AudioSource>().isPlaying)
                {
                    this.audio.Stop();
                    SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PLAY_BUTTON, true);
                    SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);
                }

                if (micConnected)
                {
                    // Records from the default microphone into a 40-second clip that does not
                    // loop, at maxFreq. Without a microphone the stop button still appears, but no
                    // clip is created.
                    goAudioSource.clip = Microphone.Start(null, false, 40, maxFreq);
                }
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_STOP_BUTTON))
            {
                //Stop Recording
                StopRecordingAndSaveFile();
                resetAudioAnimation();
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_PLAY_BUTTON))
            {
                string file_path = string.Empty;
                // The play button is swapped for pause right away. If nothing ends up playing (for
                // example a clip of 0.25 s or less), Update puts the play button back on the next
                // frame because the source is not playing.
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PLAY_BUTTON, false);
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, true);
                audio.mute = false;
                audio.loop = false;

                // A tap on play during a recording first ends and saves it, then plays the
                // recording with silence trimmed.
                if (Microphone.IsRecording(null))
                {
                    this.StopRecordingAndSaveFile();

                    AudioClip recClip       = CustomizationManager.TrimSilence(goAudioSource.clip, 0f);
                    audio.clip              = recClip;
                    audioLength             = audio.clip.length;

                    if (audioLength > 0.25)
                    {
                        audio.Play();
                        ShowAudioSliderAnimation();

                        m_slider_anim_state = Slider_Animstate.slideAnim;
                    }
                }
                else
                {
                    // When not recording, the block's saved recording takes priority; the default
                    // clip is used only when no recording file exists on disk.
                    file_path = UrlUtils.GetLocalPathFromLocalFileUrl(GetFilePathForCurrentTextBlock());

                    if (System.IO.File.Exists(file_path))
                    {
                        // block_recordedaudios is filled by SetBlockActive, by Update copying from
                        // the manager, or by StopRecordingAndSaveFile; if it is still null here,
                        // reading its length throws.
                        audio.clip = block_recordedaudios;
                        audioLength = audio.clip.length;

                        if (audioLength > 0.25)
                        {
                            audio.Play();
                            ShowAudioSliderAnimation();

                            m_slider_anim_state = Slider_Animstate.slideAnim;
                        }

                    }
                    else if(block_defaultaudios != null)
                    {
                        audio.clip = block_defaultaudios;
                        audioLength = audio.clip.length;

                        if (audioLength > 0.25)
                        {
                            audio.Play();
                            ShowAudioSliderAnimation();

                            m_slider_anim_state = Slider_Animstate.slideAnim;
                        }
                    }
                }
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_PAUSE_BUTTON))
            {
                //pause
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);
                // Pause keeps the playback position. Setting pauseAnim makes Update switch to none
                // on the next frame, which leaves the slider where it stopped.
                SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PLAY_BUTTON, true);

                if (GetComponent<AudioSource>().isPlaying)
                {
                    audio.Pause();
                }

                PauseAudioSliderAnimation();

                m_slider_anim_state = Slider_Animstate.pauseAnim;
            }
            else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_RESET_BUTTON))
            {
                //Reset
                m_slider_anim_state = Slider_Animstate.stopAnim;

                // Reset ends an ongoing recording without saving it, then stops playback and
                // deletes this block's recording file.
                if (Microphone.IsRecording(null))
                {
                    SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_STOP_BUTTON, false);
                    SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_RECORD_BUTTON, true);
                    Microphone.End(null);
                }

                audio.Stop();
                System.IO.File.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(GetFilePathForCurrentTextBlock()));
            }
            else if (hit.collider.gameObject == mGoMaskButton )
            {
                // Works like the thumbnail tap but sets customMaskHit instead, and does not write
                // the text files or remember the last active block.
                StopRecordingAndSaveFile();

                customMaskHit = true;
                indexHit = this.pageIndex;
                phaseIndexHit = this.phaseIndex;
                GameObject.Find("DoneButton").collider.enabled = false;
                hit.collider.gameObject.collider.enabled = false;
                Debug.Log("Loading Phase01 for custom mask");
                Application.LoadLevel("Phase01");
                CustomizationManager.noCustBlocks = 0;
                thumbnail = 0;

            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The manager's flick detector reports a completed tap; its start position is used as the
        // tap point.
        if (manager.objFlick.GetFlick() == FlickControl.FlickType.Touchd)
        {
            onTouchReceived(manager.objFlick.touchStartPos);
        }

        // Raw touches are polled separately from the tap, for the pressed look of the buttons and
        // for scrolling the text while a finger is down.
        if (Input.touchCount > 0)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.touches[0].position);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                GameObject ObjGO;
                // While a finger is on a reset or edit button, its texture is swapped for another
                // one from the manager's element textures; the release branch below swaps a
                // texture back.
                if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.TEXT_RESET_BUTTON))
                {
                    TextResetHit = true;
                    ObjGO = GetGameObjectFromType(CBUI_TYPE.TEXT_RESET_BUTTON);
                    ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[17];
                }
                else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.AUDIO_RESET_BUTTON))
                {
                    AudioResetHit = true;
                    ObjGO = GetGameObjectFromType(CBUI_TYPE.AUDIO_RESET_BUTTON);
                    ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[18];
                }
                else if (hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.TEXT_EDIT_BUTTON))
                {
                    TextEditHit = true;
                    ObjGO = GetGameObjectFromType(CBUI_TYPE.TEXT_EDIT_BUTTON);
                    ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[16];
                }

                if ( m_block_is_Active )
                {
                    // Scrolling starts only when the touch lands on this active block's text
                    // background. text_scrolling is static, so it is shared with every other
                    // block.
                    if ( hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.TEXT_VIEW_BG_ACTIVE) ||
                        hit.collider.gameObject == GetGameObjectFromType(CBUI_TYPE.TEXT_VIEW_BG_INACTIVE) )
                    {
                        text_scrolling = true;
                    }
                }
            }

            if( m_block_is_Active && text_scrolling )
            {
                Touch touch = Input.touches[0];
                // The finger's movement in this frame is added straight to the scroll view's
                // vertical offset, which OnGUI passes to the scroll view.
                scrollPosition.y += touch.deltaPosition.y;
            }
        }
        else
        {
            // Runs on frames with no touches. The else-if chain restores one button per frame, so
            // if several flags were set, the rest are restored on later touch-free frames.
            if (TextResetHit)
            {
                TextResetHit = false;
                GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.TEXT_RESET_BUTTON);
                ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[3];
            } else if (AudioResetHit)
            {
                AudioResetHit = false;
                GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.AUDIO_RESET_BUTTON);
                ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[9];
            } else if (TextEditHit)
            {
                TextEditHit = false;
                GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.TEXT_EDIT_BUTTON);
                ObjGO.renderer.material.mainTexture = manager.custBlockElementsTexture[2];
            }

            text_scrolling = false;
        }

        // On an active block, the play button is shown and pause hidden on every frame when
        // nothing is playing, including after a clip ends on its own.
        if( !audio.isPlaying && m_block_is_Active)
        {
            SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);
            SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PLAY_BUTTON, true);
        }

        // GetPosition above zero means microphone samples have arrived. The recording clip is
        // played muted and looping so that GetVolume has output samples to read for the meter.
        if (Microphone.IsRecording(null) && Microphone.GetPosition(null) > 0 && m_block_is_Active)
        {
            if (!goAudioSource.isPlaying)
            {
                goAudioSource.mute = true;
                goAudioSource.loop = true;
                goAudioSource.Play();
            }

            GetVolume();

            // With volume 4 and degrees 180 the angle is 720 times the RMS value: an RMS of 0.1
            // gives 72 degrees, and 0.25 or more is clamped to 170.
            angle = volume * rmsValue * degrees;
            if(angle < 0f)
            {
                angle = 0f;
            }
            else if( angle > 170f)
            {
                angle = 170f;
            }

            GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.METER_METER);
            // Rotating by the difference from lastAngle leaves the needle at the new angle past
            // its starting tilt.
            ObjGO.transform.Rotate(Vector3.back, angle - lastAngle);
            lastAngle = angle;
        }


        // While playback is sliding, the meter follows the output volume and the slider moves
        // across the track.
        if(m_slider_anim_state == Slider_Animstate.slideAnim)
        {
            GetVolume();

            angle = volume * rmsValue * degrees;
            if(angle < 0f)
            {
                angle = 0f;
            }
            else if( angle > 170f)
            {
                angle = 170f;
            }

            GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.METER_METER);
            ObjGO.transform.Rotate(Vector3.back, angle- lastAngle);
            lastAngle = angle;

            ObjGO = GetGameObjectFromType(CBUI_TYPE.SLIDER_BUTTON);

            // Speed is (track width minus half the slider width) divided by the clip length, per
            // second. A track width of 4, slider width of 1 and clip length of 7 s give 0.5 units
            // per second.
            ObjGO.transform.Translate(-(Time.deltaTime*(fAudioSliderBGWidth-fAudioSliderWidth/2)/(audioLength)),0f,0f);

            // Playback ends when the slider's right edge reaches the track's end x. Stopping sets
            // stopAnim, so the next frame resets the slider and meter.
            if(ObjGO.transform.position.x +(fAudioSliderWidth/2.0f) >= fAudioSliderFinalPos)
            {
                this.audio.Stop();
                m_slider_anim_state = Slider_Animstate.stopAnim;
                GetGameObjectFromType(CBUI_TYPE.AUDIO_PLAY_BUTTON).collider.enabled = true;
            }
        }
        else if (m_slider_anim_state == Slider_Animstate.pauseAnim)
        {
            // pauseAnim lasts only one frame and then becomes none, leaving the slider and meter
            // where they are.
            m_slider_anim_state = Slider_Animstate.none;
        }
        else if (m_slider_anim_state == Slider_Animstate.stopAnim)
        {
            // resetAudioAnimation sets the state to none, so this reset runs once per stop
            // request.
            resetAudioAnimation();
        }

        if ( m_set_Block_Active )
        {
            // SetBlockActive clears m_set_Block_Active before its first yield, so the coroutine
            // starts only once per request.
            StartCoroutine(SetBlockActive());
        }

        // The manager's clips are shared by every block. A block copies them only while its own
        // field is null, and SetBlockInactive clears the fields.
        if (block_recordedaudios == null && manager.recordedaudios != null )
        {
            block_recordedaudios = manager.recordedaudios;
        }

        if (block_defaultaudios == null && manager.defaultaudios != null )
        {
            block_defaultaudios = manager.defaultaudios;
        }
    }

    /// <summary>
    /// Resets the audio animation.
    /// </summary>
    public void resetAudioAnimation()
    {
        // Puts the slider back at the x recorded in Start and undoes only the volume rotation of
        // the needle, keeping its starting tilt.
        m_slider_anim_state = Slider_Animstate.none;
        angle = 0;
        GameObject ObjGO = GetGameObjectFromType(CBUI_TYPE.SLIDER_BUTTON);
        ObjGO.transform.position = new Vector3(m_slider_original_pos, ObjGO.transform.position.y, ObjGO.transform.position.z);
        ObjGO = GetGameObjectFromType(CBUI_TYPE.METER_METER);
        ObjGO.transform.Rotate(Vector3.back, -lastAngle);
        lastAngle = 0f;
    }

    void OnGUI()
    {
        // Nothing is drawn until the block has display text, and nothing is drawn while no object
        // named "cb" plus the index exists.
        if (this.block_DisplayText != null)
        {
            GameObject ObjGO = GameObject.Find("cb" + text_Block_index);
            if (ObjGO != null)
            {
                Camera myCam = GameObject.FindWithTag("MainCamera").camera;
                Vector3 tViewPoint;
                Vector3 tButtonPoint;

                // Screen points for the text background and edit button. Their y grows upward,
                // while GUI rectangles measure y from the top, which is why Screen.height minus y
                // appears below.
                tViewPoint   = myCam.WorldToScreenPoint(GetGameObjectFromType(CBUI_TYPE.TEXT_VIEW_BG_INACTIVE).transform.position);
                tButtonPoint = myCam.WorldToScreenPoint(GetGameObjectFromType(CBUI_TYPE.TEXT_EDIT_BUTTON).transform.position);

                string tViewPos, tViewBGPos, tViewSize;
                Vector2 tViewOffs, tViewBGOffs, tViewSize2;

                tViewPos       = manager.bookConfig.book.customization_ui.customization_block_ui.text_view.position;
                tViewBGPos     = manager.bookConfig.book.customization_ui.customization_block_ui.text_view_background.position;
                tViewSize      = manager.bookConfig.book.customization_ui.customization_block_ui.text_view.size;

                tViewOffs   = new Vector2(new Position(tViewPos).x, new Position(tViewPos).y);
                tViewBGOffs = new Vector2(new Position(tViewBGPos).x, new Position(tViewBGPos).y);
                tViewSize2  = new Vector2(new Position(tViewSize).x, new Position(tViewSize).y);

                // The left edge is the background centre minus half the background texture width,
                // shifted by the gap between the text view and background offsets, all scaled by
                // lratio. A centre x of 500, texture width 400, offsets 20 and 0 and lratio 1 give
                // 320.
                Vector2 tBoxPoint = new Vector2(
                    (tViewPoint.x - manager.HP_texture_Customization_Text_View_BG.width / 2 * manager.lratio + (tViewOffs.x - tViewBGOffs.x) * manager.lratio ),
                    // y flip!!
                    Screen.height - (tViewPoint.y + manager.HP_texture_Customization_Text_View_BG.height / 2 * manager.lratio + (tViewBGOffs.y - tViewOffs.y) * manager.lratio));

                /*
                 Display Text Block
                 */
                if (((-(tViewPoint.y) + Screen.height) - manager.HP_texture_Customization_Text_View_BG.height / 2 * manager.lratio) > manager.m_scroll_pos_y &&
                     (tViewPoint.y + manager.HP_texture_Customization_Text_View_BG.height / 2 * manager.lratio) > 0)
                {
                    // The text is drawn only when the background's top lies below
                    // manager.m_scroll_pos_y and its bottom is above the bottom of the screen. The
                    // style is rebuilt on every OnGUI call.
                    GUIStyle OTG_wordWrap = new GUIStyle();
                    OTG_wordWrap.wordWrap = true;

                    // The ratio is the screen's long side over 1024: a landscape screen 2048 wide
                    // gives 2.0, which is above 1.5 and selects the retina font.
                    float tRatio = 1.0f;
                    if (manager.bookOrientation == "landscape")
                    {
                        tRatio = Screen.width / 1024f;
                    }
                    else
                    {
                        tRatio = Screen.height / 1024f;
                    }

                    Debug.Log("ratio = " + tRatio);
                    if (tRatio > 1.5f)
                    {
                        OTG_wordWrap.font = Resources.Load("common/fnt/times_20_retina.ttf") as Font;
                    }
                    else
                    {
                        OTG_wordWrap.font = Resources.Load("common/fnt/times_20_normal.ttf") as Font;
                    }

                    GUILayout.BeginArea(new Rect(tBoxPoint.x, tBoxPoint.y, tViewSize2.x * manager.lratio, tViewSize2.y * manager.lratio));

                    // Only the active block gets a scroll view, and the Begin and End calls are
                    // guarded by the same flag so they always pair.
                    if( m_block_is_Active )
                    {
                        scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(tViewSize2.x * manager.lratio), GUILayout.Height(tViewSize2.y * manager.lratio));
                    }

                    GUILayout.Label(this.block_DisplayText, OTG_wordWrap);

                    if( m_block_is_Active )
                    {
                        GUILayout.EndScrollView();
                    }
                    GUILayout.EndArea();
                }

                /*
                 Display Text Edit Button
                 */
                if (((-(tButtonPoint.y) + Screen.height) - manager.HP_texture_Customization_Text_Edit_Button.height / 2 * manager.lratio) > manager.m_scroll_pos_y && m_block_is_Active )
                {

                    // With all backgrounds cleared, the buttons are invisible hit areas over the
                    // edit button image and over the whole text box.
                    customButton.normal.background = null;
                    customButton.hover.background = null;
                    customButton.active.background = null;

                    if (GUI.Button(new Rect((tButtonPoint.x - manager.HP_texture_Customization_Text_Edit_Button.width / 2 * manager.lratio), ((-(tButtonPoint.y) + Screen.height) - manager.HP_texture_Customization_Text_Edit_Button.height / 2 * manager.lratio), manager.HP_texture_Customization_Text_Edit_Button.width * manager.lratio, manager.HP_texture_Customization_Text_Edit_Button.height * manager.lratio), string.Empty, customButton) || GUI.Button(new Rect(tBoxPoint.x, tBoxPoint.y, tViewSize2.x * manager.lratio, tViewSize2.y * manager.lratio), string.Empty, customButton) )
                    {
                        StopRecordingAndSaveFile();
                        // Recording is stopped and saved before the keyboard opens. The text at
                        // this moment is kept so that a cancel can restore it.
                        nameKeyboard = TouchScreenKeyboard.Open(this.block_DisplayText, TouchScreenKeyboardType.NamePhonePad, false, true, false, false, string.Empty);
                        text_edit_begin = true;
                        text_at_edit_begin = this.block_DisplayText;
                    }

                    if( nameKeyboard != null && nameKeyboard.active )
                    {
                        // While the keyboard is open, the shown text follows what is typed, on
                        // every GUI event.
                        this.block_DisplayText = nameKeyboard.text;
                    }
                }

                // On cancel the saved text is restored; on done the typed text is kept. Both clear
                // the edit state so this runs once per edit.
                if( nameKeyboard != null && nameKeyboard.wasCanceled && text_edit_begin)
                {
                    this.block_DisplayText = text_at_edit_begin;
                    text_at_edit_begin = null;
                    text_edit_begin = false;
                }
                else if( nameKeyboard != null && nameKeyboard.done && text_edit_begin)
                {
                    text_edit_begin = false;
                    text_at_edit_begin = null;
                }

                // Any text that differs from the default is written to the manager and marked
                // edited. Returning to the default text does not clear the flag here; only the
                // text reset tap does.
                if( this.block_DisplayText.Equals(block_DefaultText) == false)
                {
                    manager.TextEditedForBlock[text_Block_index] = true;
                    manager.DisplayText[text_Block_index] = this.block_DisplayText;
                }

            }
        }
    }

    /// <summary>
    /// Shows the active backgrounds, turns on this block's colliders, and then loads the block's
    /// recorded clip and default clip through the manager, one after the other.
    /// </summary>
    public IEnumerator SetBlockActive()
    {
        m_block_is_Active = true;
        GameObject goAudioStopButton = GetGameObjectFromType(CBUI_TYPE.AUDIO_STOP_BUTTON);
        SetObjectRenderer(CBUI_TYPE.BG_IMAGE_ACTIVE, true);
        SetObjectRenderer(CBUI_TYPE.BG_IMAGE_INACTIVE, false);
        SetObjectRenderer(CBUI_TYPE.TEXT_VIEW_BG_ACTIVE, true);
        SetObjectRenderer(CBUI_TYPE.TEXT_VIEW_BG_INACTIVE, false);

        SetElementCollider(true);
        // Cleared before the first yield; otherwise Update would start this coroutine again on
        // every frame while the loads run.
        m_set_Block_Active = false;

        string filepath = GetFilePathForCurrentTextBlock();
        if ( System.IO.File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(filepath)) )
        {
            // Loaded only when a recording file exists on disk; the clip is taken from the
            // manager's shared field once the load finishes.
            yield return StartCoroutine(manager.LoadAudioClip(filepath, true, text_Block_index));
            block_recordedaudios = manager.recordedaudios;
        }

        if (manager.bookConfig.book.pages[this.pageIndex].phases[this.phaseIndex].text_blocks != null)
        {
            // The default clip path comes from the book configuration for this page, phase and
            // block, relative to PageFlipScript.path.
            string RelativePath_Audio = manager.bookConfig.book.pages[this.pageIndex].phases[this.phaseIndex].text_blocks[tbIndex].text_audio;
            filepath = PageFlipScript.path + RelativePath_Audio;
            if (System.IO.File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(filepath)))
            {
                yield return StartCoroutine(manager.LoadAudioClip(filepath, false, text_Block_index));
                // Copied only after this block's own default clip has loaded.
                block_defaultaudios = manager.defaultaudios;
            }
            else
            {
                // The manager's shared default clip is also cleared, so Update does not copy in a
                // clip that another block left there.
                block_defaultaudios = null;
                manager.defaultaudios = null;
            }
        }
        else
        {
            block_defaultaudios = null;
            manager.defaultaudios = null;
        }
    }

    /// <summary>
    /// Shows the inactive backgrounds, drops the cached clips, saves any recording in progress,
    /// stops playback, and turns the block's colliders off except the inactive background.
    /// </summary>
    public void SetBlockInactive()
    {
        SetObjectRenderer(CBUI_TYPE.BG_IMAGE_ACTIVE, false);
        SetObjectRenderer(CBUI_TYPE.BG_IMAGE_INACTIVE, true);
        SetObjectRenderer(CBUI_TYPE.TEXT_VIEW_BG_ACTIVE, false);
        SetObjectRenderer(CBUI_TYPE.TEXT_VIEW_BG_INACTIVE, true);
        m_block_is_Active = false;
        block_defaultaudios = null;
        block_recordedaudios = null;

        if (Microphone.IsRecording(null))
        {
            this.StopRecordingAndSaveFile();
        }

        // Stopping playback sets stopAnim, so Update resets the slider and meter on the next
        // frame.
        if ( audio.isPlaying )
        {
            audio.Stop();
            SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PLAY_BUTTON, true);
            SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);
            m_slider_anim_state = Slider_Animstate.stopAnim;
        }

        // If nothing was animating, the slider and needle are reset right away.
        if(m_slider_anim_state == Slider_Animstate.none)
        {
            resetAudioAnimation();
        }

        SetElementCollider(false);
    }

    private void SetElementCollider(bool Value)
    {
        // Walks every slot from BG_IMAGE_ACTIVE up to the end of the array and sets each collider
        // to the same value.
        for( CBUI_TYPE eCBUI_TYPE = CBUI_TYPE.BG_IMAGE_ACTIVE; (int)eCBUI_TYPE < CustomizationGameObjects.Length; eCBUI_TYPE = eCBUI_TYPE+1 )
        {
            SetObjectCollider(eCBUI_TYPE, Value);
        }

        Customization_Thumbnail.collider.enabled = Value;

        // The inactive background's collider is the opposite of the rest, so an inactive block can
        // still be hit through its background.
        SetObjectCollider(CBUI_TYPE.BG_IMAGE_INACTIVE, !Value);
        // Stop and pause colliders are always turned off here, whatever their renderers show.
        SetObjectCollider(CBUI_TYPE.AUDIO_STOP_BUTTON, false);
        SetObjectCollider(CBUI_TYPE.AUDIO_PAUSE_BUTTON, false);
    }

    public void StopRecordingAndSaveFile()
    {
        // Returns early unless the microphone is recording, or a source exists and the stop button
        // is showing; calling it when idle does nothing.
        if (!Microphone.IsRecording(null) && !(goAudioSource != null && GetGameObjectFromType(CBUI_TYPE.AUDIO_STOP_BUTTON).renderer.enabled))
            return;

        bool status = false;

        SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_STOP_BUTTON, false);
        SetObjectRendererAndCollider(CBUI_TYPE.AUDIO_RECORD_BUTTON, true);

        // Ends the default microphone before saving, so the clip holds only what was recorded.
        Microphone.End(null);

        string filepath = UrlUtils.GetLocalPathFromLocalFileUrl(GetFilePathForCurrentTextBlock());
        // The old file is deleted before the manager writes the new recording to the same path.
        if ( System.IO.File.Exists(filepath))
        {
            System.IO.File.Delete(filepath);
        }

        status = manager.SaveAudioFile(pageIndex, phaseIndex, tbIndex, goAudioSource);
        if (status)
        {
            // On a successful save the block keeps a silence-trimmed copy as its recorded clip,
            // which the play button uses next.
            AudioClip TrimClip = CustomizationManager.TrimSilence(goAudioSource.clip, 0.0f);
            block_recordedaudios = TrimClip;
        }
    }


    private void ShowAudioSliderAnimation()
    {
        fAudioSliderInitialPos = GetGameObjectFromType(CBUI_TYPE.SLIDER_BUTTON).transform.position.x;
    }

    private void PauseAudioSliderAnimation()
    {
        fAudioSliderInitialPos = GetGameObjectFromType(CBUI_TYPE.SLIDER_BUTTON).transform.position.x;
    }

    private void GetVolume()
    {
        // Reads the last qSamples output samples of channel 0 from this object's audio source.
        audio.GetOutputData(samples, 0);

        int i;
        float sum = 0;

        for (i = 0; i < qSamples; i++)
        {
            sum += samples[i] * samples[i];
        }

        // RMS is the square root of the mean squared sample.
        rmsValue = Mathf.Sqrt(sum / qSamples);

        // Decibels relative to refValue: an RMS of 0.1 gives 0 dB and 0.01 gives -20 dB. An RMS of
        // zero gives negative infinity, which the clamp below turns into -160.
        dbValue = 20 * Mathf.Log10(rmsValue / refValue);

        if (dbValue < -160)
        {
            dbValue = -160;
        }
    }

    const int HEADER_SIZE = 44;

    /// <summary>
    /// Sample count per GetVolume read; it also sizes the samples buffer in Start.
    /// </summary>
    private int qSamples = 1024;
    private float refValue = 0.1f;
    /// <summary>
    /// Gain for the meter angle, together with degrees.
    /// </summary>
    private float volume = 4.0f;

    public float angle;

    /// <summary>
    /// World x that the slider's right edge must reach to end playback: the start x plus the track
    /// width.
    /// </summary>
    private float fAudioSliderFinalPos;
    private float fAudioSliderInitialPos = 0.0f;
    private float fAudioSliderBGWidth;
    private float fAudioSliderWidth;
    private float m_slider_original_pos;

    const float degrees = 180.0f;

    /// <summary>
    /// none is idle; slideAnim moves the slider and meter every frame; pauseAnim becomes none on
    /// the next frame; stopAnim makes the next Update reset the slider and meter.
    /// </summary>
    public enum Slider_Animstate
    {
        none,
        slideAnim,
        pauseAnim,
        stopAnim
    }

    /// <summary>
    /// Indexed by the integer value of the element type and filled in InitCustomizationGameObjects.
    /// </summary>
    public GameObject[] CustomizationGameObjects;
    public GameObject Customization_Thumbnail;
    public GameObject customizationManager;
    public GameObject mGoMaskButton;
    public CustomizationManager manager;

    /// <summary>
    /// Static, so they keep the tapped page and phase after Application.LoadLevel destroys this
    /// component.
    /// </summary>
    public static int indexHit;
    public static int phaseIndexHit;

    public GameObject self;
    /// <summary>
    /// Shared thumbnail texture counter; each block advances it in turn, and it is set back to 0
    /// before Phase01 loads.
    /// </summary>
    public static int thumbnail = 0;
    private int text_Block_index;
    private bool TextResetHit;
    private bool TextEditHit;
    private bool AudioResetHit;
    public static bool thumbnailHit;
    public static bool customMaskHit;
    /// <summary>
    /// Set to request activation; Update starts SetBlockActive while it is true.
    /// </summary>
    public bool m_set_Block_Active = false;
    /// <summary>
    /// Used to build this block's audio file path and PlayerPrefs keys and to find its entry in the
    /// book configuration.
    /// </summary>
    public int pageIndex;
    public int phaseIndex;
    public int tbIndex;

    private string block_DefaultText;
    private string block_DisplayText;
    /// <summary>
    /// Cached copies of the manager's shared clips; null means this block has none yet.
    /// </summary>
    private AudioClip block_defaultaudios;
    private AudioClip block_recordedaudios;

    public GUIStyle customButton;
    Vector2 scrollPosition;
    private bool micConnected;

    private int minFreq;
    private int maxFreq;
    private AudioSource goAudioSource;

    private float audioLength;
    /// <summary>
    /// Static and shared by every block. It is set by a touch on an active text background and
    /// cleared on any frame without touches.
    /// </summary>
    public static bool text_scrolling = false;

    private float rmsValue;
    private float dbValue;
    /// <summary>
    /// The rotation applied to the needle so far, beyond its starting tilt; it is needed to turn
    /// the needle back.
    /// </summary>
    private float lastAngle = 0.0f;
    private bool m_block_is_Active = false;

    private float[] samples;

    /// <summary>
    /// The open on-screen keyboard, checked in OnGUI for live text, cancel and done.
    /// </summary>
    private TouchScreenKeyboard nameKeyboard;
    private bool text_edit_begin = false;
    private string text_at_edit_begin;


    private Slider_Animstate m_slider_anim_state;
}
