using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using LitJson;

/// <summary>
/// The personalization page ("PersonalizationPage" scene, on its "Background" object). It reads the
/// book config (the user's saved copy first), loads the art that customization_ui names and makes one
/// CustomizationBlock "cb0", "cb1", ... per text block of the book under "CustomizationBlockManager".
/// The blocks edit DisplayText and record audio; this class writes both into the user data folder where
/// the reader looks for them (Text/pgPphHtbT.txt and Audio/pgPphHtbT.wav). A tap on an inactive block
/// makes it the active one; the done button writes the texts and returns to the book.
/// </summary>
public class CustomizationManager : MonoBehaviour
{
    /// <summary>Number of blocks made; CustomizationBlock stops taking thumbnails past it.</summary>
    public static int noCustBlocks = 0;
    /// <summary>The block and list position left for a page, so the list comes back as it was.</summary>
    public static string m_last_active_block;
    public static Vector3 m_last_manager_position;

    public BookConfig bookConfig;
    public string bookOrientation;
    /// <summary>Block art by CBUI_TYPE, and the design position of each unpressed element.</summary>
    public Texture2D[] custBlockElementsTexture = new Texture2D[(int)CBUI_TYPE.LAST];
    public string[] elementPosition;
    /// <summary>One thumbnail per block: the thumbnail image of the block's page.</summary>
    public Texture2D[] custBlockThumbnailTexture;
    public string thumbnailPosition;
    public Texture2D HP_texture_Customization_Text_View_BG;
    public Texture2D HP_texture_Customization_Text_Edit_Button;

    /// <summary>Per block: the text shown, the book's text, and whether the shown text is the user's.</summary>
    public string[] DisplayText;
    public string[] TextInput;
    public bool[] TextEditedForBlock;

    /// <summary>The clip the last LoadAudioClip read: the user's recording, or the book's narration.</summary>
    public AudioClip recordedaudios;
    public AudioClip defaultaudios;

    /// <summary>The plane every block element, thumbnail and the done button are copied from.</summary>
    public GameObject elementPrefab;
    public FlickControl objFlick = new FlickControl();
    /// <summary>GUI pixels per design pixel.</summary>
    public float lratio;
    /// <summary>GUI y of the top of the block list; block text above it is not drawn.</summary>
    public float m_scroll_pos_y;

    private const int WAV_HEADER_SIZE = 44;

    /// <summary>Page, phase and text block of each block.</summary>
    private List<int[]> mBlockIndices = new List<int[]>();
    private List<CustomizationBlock> mBlocks = new List<CustomizationBlock>();
    private GameObject mBlockManager;
    private GameObject mDoneButton;
    private float mBlockHeight;
    private Texture2D mLoadedTexture;

    private static readonly string[] BLOCK_ELEMENTS = {
        "viewBGActive", "viewBGInactive", "textEditButton", "textResetButton", "meterBG", "meter", "meterCover",
        "sliderBG", "slider", "resetButton", "stopButton", "pauseButton", "recordButton", "playButton",
        "textViewBGActive", "textViewBGInactive" };

    IEnumerator Start()
    {
        string userConfig = PageFlipScript.personalizationDataPath + "new_book_config.json";
        WWW www = new WWW(File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(userConfig)) ? userConfig : PageFlipScript.path + "book_config.json");
        yield return www;
        bookConfig = JsonMapper.ToObject<BookConfig>(www.text);
        www.Dispose();

        bookOrientation = bookConfig.book.screen_orientation;
        lratio = (bookOrientation == "landscape" ? Screen.width : Screen.height) / 1024f;

        CustomizationPageUiSettings pageUi = bookConfig.book.customization_ui.customization_page_ui;
        CustomizationBlockUiSettings ui = bookConfig.book.customization_ui.customization_block_ui;
        // In CBUI_TYPE order: the unpressed elements, their pressed images, then the done button.
        string[] images = {
            ui.background_image.pressed_image, ui.background_image.image, ui.text_edit_button.image, ui.text_reset_button.image,
            ui.meter_background.image, ui.meter_meter.image, ui.meter_cover.image, ui.slider_background.image, ui.slider_button.image,
            ui.audio_reset_button.image, ui.audio_stop_button.image, ui.audio_pause_button.image, ui.audio_record_button.image,
            ui.audio_play_button.image, ui.text_view_background.selected_image, ui.text_view_background.image,
            ui.text_edit_button.pressed_image, ui.text_reset_button.pressed_image, ui.audio_reset_button.pressed_image,
            pageUi.done_button.image };
        elementPosition = new string[] {
            ui.background_image.position, ui.background_image.position, ui.text_edit_button.position, ui.text_reset_button.position,
            ui.meter_background.position, ui.meter_meter.position, ui.meter_cover.position, ui.slider_background.position,
            ui.slider_button.position, ui.audio_reset_button.position, ui.audio_stop_button.position, ui.audio_pause_button.position,
            ui.audio_record_button.position, ui.audio_play_button.position, ui.text_view_background.position, ui.text_view_background.position };
        for (int i = 0; i < images.Length; i++)
        {
            yield return StartCoroutine(LoadTexture(images[i]));
            custBlockElementsTexture[i] = mLoadedTexture;
        }
        HP_texture_Customization_Text_View_BG = custBlockElementsTexture[(int)CBUI_TYPE.TEXT_VIEW_BG_INACTIVE];
        HP_texture_Customization_Text_Edit_Button = custBlockElementsTexture[(int)CBUI_TYPE.TEXT_EDIT_BUTTON];
        thumbnailPosition = ui.thumbnail_button.position;

        yield return StartCoroutine(LoadTexture(pageUi.background_image));
        if (renderer != null)
        {
            renderer.material.mainTexture = mLoadedTexture;
        }
        mDoneButton = MakeElement("DoneButton", null);
        mDoneButton.renderer.material.mainTexture = custBlockElementsTexture[(int)CBUI_TYPE.DONE_BUTTON];
        mDoneButton.Posi(new Vector3(new Position(pageUi.done_button.position).x, new Position(pageUi.done_button.position).y, -5f),
            new Vector2(custBlockElementsTexture[(int)CBUI_TYPE.DONE_BUTTON].width, custBlockElementsTexture[(int)CBUI_TYPE.DONE_BUTTON].height), bookOrientation);

        // One block per text block of the book, with the user's text where it has been saved.
        List<string> defaults = new List<string>();
        List<string> thumbnails = new List<string>();
        for (int page = 0; page < bookConfig.book.pages.Count; page++)
        {
            for (int phase = 0; phase < bookConfig.book.pages[page].phases.Count; phase++)
            {
                List<TextBlock> textBlocks = bookConfig.book.pages[page].phases[phase].text_blocks;
                for (int tb = 0; textBlocks != null && tb < textBlocks.Count; tb++)
                {
                    mBlockIndices.Add(new int[] { page, phase, tb });
                    defaults.Add(textBlocks[tb].text_lines != null ? string.Join("\n", textBlocks[tb].text_lines.ToArray()) : string.Empty);
                    thumbnails.Add(bookConfig.book.pages[page].thumbnail_image);
                }
            }
        }
        noCustBlocks = mBlockIndices.Count;
        TextInput = defaults.ToArray();
        DisplayText = new string[noCustBlocks];
        TextEditedForBlock = new bool[noCustBlocks];
        custBlockThumbnailTexture = new Texture2D[noCustBlocks];
        for (int n = 0; n < noCustBlocks; n++)
        {
            string textPath = TextFilePath(mBlockIndices[n][0], mBlockIndices[n][1], mBlockIndices[n][2]);
            TextEditedForBlock[n] = File.Exists(textPath);
            DisplayText[n] = TextEditedForBlock[n] ? File.ReadAllText(textPath) : TextInput[n];
            yield return StartCoroutine(LoadTexture(thumbnails[n]));
            custBlockThumbnailTexture[n] = mLoadedTexture;
        }

        mBlockManager = new GameObject("CustomizationBlockManager");
        for (int n = 0; n < noCustBlocks; n++)
        {
            GameObject block = new GameObject("cb" + n);
            block.transform.parent = mBlockManager.transform;
            foreach (string element in BLOCK_ELEMENTS)
            {
                MakeElement(element, block.transform);
            }
            MakeElement("maskEditButton", MakeElement("thumbnail", block.transform).transform);
            block.AddComponent<AudioSource>();
            CustomizationBlock customizationBlock = block.AddComponent<CustomizationBlock>();
            customizationBlock.pageIndex = mBlockIndices[n][0];
            customizationBlock.phaseIndex = mBlockIndices[n][1];
            customizationBlock.tbIndex = mBlockIndices[n][2];
            customizationBlock.Customization_Thumbnail = block.transform.Find("thumbnail").gameObject;
            customizationBlock.customButton = new GUIStyle();
            mBlocks.Add(customizationBlock);
        }

        // The blocks place their elements at the design positions in their Start; once placed, each
        // block moves down one block height below the one before.
        yield return null;
        mBlockHeight = (Camera.main.ScreenToWorldPoint(new Vector3(0f, custBlockElementsTexture[(int)CBUI_TYPE.BG_IMAGE_INACTIVE].height * lratio, 0f))
            - Camera.main.ScreenToWorldPoint(Vector3.zero)).y;
        for (int n = 0; n < mBlocks.Count; n++)
        {
            mBlocks[n].transform.localPosition = new Vector3(0f, -n * mBlockHeight, 0f);
        }
        if (m_last_active_block != null)
        {
            mBlockManager.transform.position = m_last_manager_position;
            SetActiveBlock(GameObject.Find(m_last_active_block));
        }
    }

    void Update()
    {
        if (mBlockManager == null)
        {
            return;
        }
        if (objFlick.GetFlick() == FlickControl.FlickType.Touchd)
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(objFlick.touchStartPos), out hit))
            {
                if (hit.collider.gameObject == mDoneButton)
                {
                    OnDoneButton();
                }
                else if (hit.collider.gameObject.name == "viewBGInactive")
                {
                    SetActiveBlock(hit.collider.transform.parent.gameObject);
                }
            }
        }
        // A drag outside a block's text scrolls the list, between its first and its last block.
        else if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Moved && !CustomizationBlock.text_scrolling)
        {
            float worldPerPixel = (Camera.main.ScreenToWorldPoint(new Vector3(0f, 1f, 0f)) - Camera.main.ScreenToWorldPoint(Vector3.zero)).y;
            Vector3 position = mBlockManager.transform.localPosition;
            position.y = Mathf.Clamp(position.y + Input.touches[0].deltaPosition.y * worldPerPixel, 0f, Mathf.Max(0f, (mBlocks.Count - 1) * mBlockHeight));
            mBlockManager.transform.localPosition = position;
        }
    }

    private void SetActiveBlock(GameObject block)
    {
        foreach (CustomizationBlock customizationBlock in mBlocks)
        {
            if (customizationBlock.gameObject == block)
            {
                customizationBlock.m_set_Block_Active = true;
            }
            else
            {
                customizationBlock.SetBlockInactive();
            }
        }
    }

    private void OnDoneButton()
    {
        foreach (CustomizationBlock customizationBlock in mBlocks)
        {
            customizationBlock.StopRecordingAndSaveFile();
        }
        CreateTextFiles();
        m_last_active_block = null;
        noCustBlocks = 0;
        CustomizationBlock.thumbnail = 0;
        // As from a thumbnail: the book comes back, it is not launched again.
        PageFlipScript.isLoadedFromUI = false;
        Application.LoadLevel("Phase01");
    }

    /// <summary>A copy of the scene's element plane (renderer and collider), named for the element it shows.</summary>
    private GameObject MakeElement(string name, Transform parent)
    {
        GameObject element = (GameObject)Instantiate(elementPrefab);
        element.name = name;
        element.transform.parent = parent;
        return element;
    }

    /// <summary>Loads an image of the book into mLoadedTexture (a blank one when there is none).</summary>
    private IEnumerator LoadTexture(string relativePath)
    {
        mLoadedTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        if (relativePath == null)
        {
            yield break;
        }
        WWW www = new WWW(PageFlipScript.path + relativePath);
        yield return www;
        if (www.error == null)
        {
            www.LoadImageIntoTexture(mLoadedTexture);
        }
        www.Dispose();
    }

    private static string TextFilePath(int pageIndex, int phaseIndex, int tbIndex)
    {
        return UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + "/Text/pg" + pageIndex + "ph" + phaseIndex + "tb" + tbIndex + ".txt");
    }

    /// <summary>Writes the text of every edited block where the reader reads custom text.</summary>
    public void CreateTextFiles()
    {
        for (int n = 0; n < DisplayText.Length; n++)
        {
            if (TextEditedForBlock[n])
            {
                string path = TextFilePath(mBlockIndices[n][0], mBlockIndices[n][1], mBlockIndices[n][2]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, DisplayText[n]);
            }
        }
    }

    public void DeleteFile(int pageIndex, int phaseIndex, int tbIndex)
    {
        string path = TextFilePath(pageIndex, phaseIndex, tbIndex);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>Reads a clip into recordedaudios (silence trimmed) or defaultaudios.</summary>
    public IEnumerator LoadAudioClip(string url, bool recorded, int blockIndex)
    {
        WWW www = new WWW(url);
        yield return www;
        AudioClip clip = www.error == null ? www.GetAudioClip(false, false) : null;
        if (recorded)
        {
            recordedaudios = clip != null ? TrimSilence(clip, 0f) : null;
        }
        else
        {
            defaultaudios = clip;
        }
        www.Dispose();
    }

    /// <summary>Writes the source's recording, silence trimmed, as a 16-bit WAV file at
    /// Audio/pgPphHtbT.wav; false when there is nothing to write.</summary>
    public bool SaveAudioFile(int pageIndex, int phaseIndex, int tbIndex, AudioSource source)
    {
        if (source == null || source.clip == null)
        {
            return false;
        }
        AudioClip clip = TrimSilence(source.clip, 0f);
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        string path = UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + "/Audio/pg" + pageIndex + "ph" + phaseIndex + "tb" + tbIndex + ".wav");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(WAV_HEADER_SIZE - 8 + samples.Length * 2);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)clip.channels);
            writer.Write(clip.frequency);
            writer.Write(clip.frequency * clip.channels * 2);
            writer.Write((short)(clip.channels * 2));
            writer.Write((short)16);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(samples.Length * 2);
            foreach (float sample in samples)
            {
                writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
            }
        }
        return true;
    }

    /// <summary>A copy of the clip without the leading and trailing sample frames whose level is at most
    /// min; a clip with nothing above min comes back as it is.</summary>
    public static AudioClip TrimSilence(AudioClip clip, float min)
    {
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        int first = 0;
        int last = samples.Length - 1;
        while (first <= last && Mathf.Abs(samples[first]) <= min)
        {
            first++;
        }
        while (last >= first && Mathf.Abs(samples[last]) <= min)
        {
            last--;
        }
        if (first > last)
        {
            return clip;
        }
        int firstFrame = first / clip.channels;
        int frames = last / clip.channels - firstFrame + 1;
        float[] kept = new float[frames * clip.channels];
        Array.Copy(samples, firstFrame * clip.channels, kept, 0, kept.Length);
        AudioClip trimmed = AudioClip.Create(clip.name, frames, clip.channels, clip.frequency, false, false);
        trimmed.SetData(kept, 0);
        return trimmed;
    }
}
