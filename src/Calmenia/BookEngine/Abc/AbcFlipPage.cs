/*
 * Drives the animated page turn of the alphabet book, and the switch between the cover and game
 * mode. FlipToPage starts a chain that OnBasicAnimEnded carries on: the current page's card slides
 * aside and a short wait follows. Then FlipForward or FlipBackward snapshots the book into a
 * render texture, loads the target page prefab through AUAssetLoader and plays a 0 to 180 degree
 * rotation of this object. When that rotation ends, _curPageIndex takes the target value, the
 * turning parts are hidden again and a page-read analytics event is sent. Every AUBasicAnim here
 * advances only through Update, and the public entry points refuse new requests while a turn or
 * button fade runs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.Abc
{
    /// <summary>
    /// Registers itself as end listener on the slide, wait, flip and half-flip animations, so
    /// OnBasicAnimEnded is where each stage of a page turn hands over to the next.
    /// </summary>
    public class AbcFlipPage : MonoBehaviour, AUBasicAnimListener
    {
        #region Constants

        /// <summary>
        /// Layer given to the earlier page, child 1 of alphabetPages, when a backward rotation
        /// ends.
        /// </summary>
        private const int HIDE_FROM_PERSPECTIVE_CAM = 9;
        /// <summary>
        /// Layer given to a freshly loaded earlier page while a backward turn is prepared, so it is
        /// rendered into the snapshot before the rotation reveals it.
        /// </summary>
        private const int FLIP_BACKWARD_SNAPSHOT_ONLY = 10;
        /// <summary>
        /// Length shared by both flip rotations and the three button fades; halved for the
        /// half-flip timer and the shadow fade, so an opening flip's shadow starts fading in
        /// halfway through the rotation's time.
        /// </summary>
        private const float FLIP_DURATION = 1.3333334f;
        /// <summary>
        /// Length of the slide that pushes the current page's card aside before any turn starts.
        /// </summary>
        private const float SLIDING_DURATION = 0.5f;

        #endregion


        #region Public Members

        public AbcAboutSuse aboutSuse;
        /// <summary>
        /// Holds the loaded page layers; child 0 is treated as the page on show, and a backward
        /// turn briefly keeps the earlier page as child 1.
        /// </summary>
        public AULayer alphabetPages;
        public AbcMovingCam movingCam;
        public AbcBook book;
        public AbcGameBg gameBg;
        public AULayer homeButton1Layer;
        public AULayer homeButton2Layer;
        public AULayer gameButtonLayer;
        public AULayer gameKeyPad;
        public AULayer bookLayer;
        /// <summary>
        /// Its AUSprite texture must be a RenderTexture: LoadRenderTextureCoroutine casts it and
        /// renders the book into it, giving the turning page its front image.
        /// </summary>
        public AULayer frontLayer;
        public AULayer frontCoverLayer;
        /// <summary>
        /// Shows a prev_page_&lt;letter&gt; image on the reverse side of the turning page.
        /// </summary>
        public AULayer backLayer;
        public AULayer sideLayer;
        /// <summary>
        /// Opacity is driven by _prePageBackShadowAnim: 0 to 0.6 when opening from the cover, 0.6
        /// to 0 when closing to it.
        /// </summary>
        public AULayer prePageBackShadowLayer;
        /// <summary>
        /// Stays visible after a forward turn with the image of the page just turned, and is hidden
        /// when turning back to the cover.
        /// </summary>
        public AULayer prePageBackLayer;
        /// <summary>
        /// Parent given to the shadow instance each time it is loaded.
        /// </summary>
        public AULayer flipShadowParentLayer;

        #endregion


        #region Private Members

        /// <summary>
        /// First child of the current page layer, moved by UpdateSlidingPage; only reassigned when
        /// alphabetPages holds a page.
        /// </summary>
        private AULayer _slidingPageLayer;
        /// <summary>
        /// Created from the Flipping Shadow prefab on first use and reused across turns; destroyed
        /// when a backward turn reaches the cover, after which Unity's null check reports it
        /// missing and the next turn loads it again.
        /// </summary>
        private AULayer _flipShadowLayer; 
        /// <summary>
        /// Created on the first FlipToPage call; FlipForward and FlipBackward pass it to
        /// AUAssetLoader, and they are only reached through the chain FlipToPage starts.
        /// </summary>
        private CoroutineManager _coroutineManager;
        /// <summary>
        /// -1 means the cover is shown; 0 and up index pages by letter, 0 being 'a'. Changes only
        /// when a rotation ends.
        /// </summary>
        private int _curPageIndex = -1;
        /// <summary>
        /// Set by FlipToPage and read through the whole chain; -1 targets the cover.
        /// </summary>
        private int _targetPageIndex = -1;
        /// <summary>
        /// True from the moment a direction is chosen until the rotation ends, covering the gap
        /// while prefabs load and the snapshot renders, when no animation is playing.
        /// </summary>
        private bool _isLoadingFlip = false;
        /// <summary>
        /// Rotation 0 to 180; its end commits a forward turn.
        /// </summary>
        private AUBasicAnim<float> _flipForwardAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _flipBackwardAnim = new AUBasicAnim<float>();
        /// <summary>
        /// Has no range or target; it only times the first half of an opening turn, and its end
        /// starts _prePageBackShadowAnim.
        /// </summary>
        private AUBasicAnim<float> _flipHalfAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _prePageBackShadowAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _slidingPageAnim = new AUBasicAnim<float>();
        /// <summary>
        /// Plays 0 to 0, so it changes nothing; it is a 0.1 pause between slide and turn whose end
        /// picks the direction.
        /// </summary>
        private AUBasicAnim<float> _waitingAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _homeButton1FadeAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _homeButton2FadeAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _gameButtonFadeAnim = new AUBasicAnim<float>();

        #endregion


        #region Properties

        /// <summary>
        /// True during every stage of a page turn, from the slide through the wait and loading to
        /// the end of the rotation.
        /// </summary>
        public bool isFlipping
        {
            get
            {
                return (_flipForwardAnim.isPlaying ||
                        _flipBackwardAnim.isPlaying ||
                        _slidingPageAnim.isPlaying ||
                        _waitingAnim.isPlaying ||
                        _isLoadingFlip);
            }
        }

        /// <summary>
        /// Unlike isFlipping, stays false during a forward rotation and while loading, so only the
        /// slide, the wait and a backward rotation count.
        /// </summary>
        public bool shouldNotSlide
        { // don't do sliding animation when closing a page to allow flipping page to home smoothly
            get
            {
                return (_flipBackwardAnim.isPlaying ||
                        _slidingPageAnim.isPlaying ||
                        _waitingAnim.isPlaying);
            }
        }

        public int curPageIndex
        {
            get
            {
                return _curPageIndex;
            }
        }

        /// <summary>
        /// True while any of the three button fades runs; game mode switches and turns are refused
        /// until they finish.
        /// </summary>
        public bool isTransitioning
        {
            get
            {
                return (_gameButtonFadeAnim.isPlaying ||
                        _homeButton1FadeAnim.isPlaying ||
                        _homeButton2FadeAnim.isPlaying);
            }
        }

        #endregion

        #region Public Func

        /// <summary>
        /// Only acts on the cover with nothing animating and the about panel neither shown nor
        /// animating: moves camera, book and game background to their game positions, fades the
        /// game button out and the second home button in, and enables touch on the game controls.
        /// </summary>
        public void EnterGameMode()
        {
            if (isFlipping || isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown)
            { //disable game mode switch when flipping page
                return;
            }
            if (curPageIndex != -1)
            { //can't enter game mode when not at cover page
                return;
            }
                

            Resources.UnloadUnusedAssets(); // force garbage collection

            // Camera, book and background each run their own move; this method only starts them.
            movingCam.MoveToPagePos();
            book.MoveToGamePos();
            gameBg.MoveToGamePos();
            // Each fade starts from the layer's current opacity instead of a fixed value, so the
            // button never jumps whatever state it is in.
            _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
            _gameButtonFadeAnim.toValue = 0;
            _gameButtonFadeAnim.Play(true);
            _homeButton2FadeAnim.fromValue = homeButton2Layer.opacity;
            _homeButton2FadeAnim.toValue = 1.0f;
            _homeButton2FadeAnim.Play(true);
            // Looks the child up by name on each call; enabling touch here and on the keypad is
            // what makes the game controls respond.
            gameBg.transform.FindChild("Game Background").GetComponent<AULayer>().childrenTouchDisabled = false;
            gameKeyPad.childrenTouchDisabled = false;
        }

        /// <summary>
        /// Mirror of EnterGameMode: returns camera, book and background to the cover positions,
        /// fades the game button back in and the second home button out, and disables touch on the
        /// game controls.
        /// </summary>
        public void QuitGameMode()
        {
            if (isFlipping || isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown)
            { //disable game mode switch when flipping page
                return;
            }

            Resources.UnloadUnusedAssets(); // force garbage collection

            movingCam.MoveToCoverPos();
            book.MoveToCoverPos();
            gameBg.MoveToCoverPos();
            _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
            _gameButtonFadeAnim.toValue = 1.0f;
            _gameButtonFadeAnim.Play(true);
            _homeButton2FadeAnim.fromValue = homeButton2Layer.opacity;
            _homeButton2FadeAnim.toValue = 0.0f;
            _homeButton2FadeAnim.Play(true);
            gameBg.transform.FindChild("Game Background").GetComponent<AULayer>().childrenTouchDisabled = true;
            gameKeyPad.childrenTouchDisabled = true;
        }

        /// <summary>
        /// Entry point of a page turn. It only starts the slide; OnBasicAnimEnded continues, and
        /// the direction is decided later by comparing _targetPageIndex with _curPageIndex.
        /// Example: on page 'b' (index 1), FlipToPage(3) slides b's card, waits, then FlipForward
        /// loads page 'd'.
        /// </summary>
        public void FlipToPage(int targetPageIndex)
        {
            if (isFlipping || isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown)
            { //disable page switch when flipping page
                return;
            }
            // Requesting the page already shown does nothing; the waiting stage would pick no
            // direction for it anyway.
            if (targetPageIndex == _curPageIndex)
            { //don't flip to same page
                return;
            }

            // Created here because it needs this component, and every asset load later in the
            // chain uses it.
            if (_coroutineManager == null)
            {
                _coroutineManager = new CoroutineManager(this);
            }

            _targetPageIndex = targetPageIndex;
            // Drops the UpdateSlidingPage target added by the previous call, so targets don't
            // stack and, on the cover, the slide moves nothing.
            _slidingPageAnim.RemoveAllTargets();

            // On the cover there is no page layer, so the slide plays with no target and only
            // serves as a delay of the same length.
            if (alphabetPages.childCount > 0)
            {
                AULayer curPageLayer = alphabetPages.GetChild(0);
                _slidingPageLayer = curPageLayer.GetChild(0);
                _slidingPageAnim.fromValue = _slidingPageLayer.position.x;
                // The card slides from its current x to x = 120, e.g. from 0 to 120 over
                // SLIDING_DURATION.
                _slidingPageAnim.toValue = 120.0f;
                _slidingPageAnim.AddTarget(UpdateSlidingPage);
            }

            // Starts the chain; OnBasicAnimEnded picks it up when the slide ends.
            _slidingPageAnim.Play(true);
        }

        #endregion

        #region Private Func

        /// <summary>
        /// Starts the snapshot coroutine; callback runs once the frame holding the snapshot has
        /// ended.
        /// </summary>
        private void LoadRenderTexture(System.Action callback)
        {
            StartCoroutine(LoadRenderTextureCoroutine(callback));
        }

        /// <summary>
        /// Renders the book area into frontLayer's RenderTexture with a one-off orthographic
        /// camera, then waits for end of frame before calling callback, so callers can rely on the
        /// texture being filled before they remove or swap pages.
        /// </summary>
        private IEnumerator LoadRenderTextureCoroutine(System.Action callback)
        {
            // use another camera to take the snapshot
            GameObject tempCamObject = new GameObject();
            Camera tempCam = tempCamObject.AddComponent<Camera>();
            tempCam.name = "Temporary Camera";
            // Centred on the book at z 5000 with a 0 to 10000 clip range, so the whole book lies
            // between the near and far planes.
            tempCam.transform.position = new Vector3(bookLayer.worldCenter.x,
                                                     bookLayer.worldCenter.y,
                                                     5000);
            // The cast requires frontLayer's sprite to hold a RenderTexture; the camera writes
            // into it instead of the screen.
            tempCam.targetTexture = (RenderTexture)frontLayer.GetComponent<AUSprite>().texture;
            tempCam.orthographic = true;
            // Orthographic size is half the height and aspect is width over height, so the view
            // frames exactly the book; e.g. a 570 x 570 book gives size 285 and aspect 1.
            tempCam.orthographicSize = bookLayer.size.y / 2;
            tempCam.aspect = bookLayer.size.x / bookLayer.size.y;
            tempCam.near = 0;
            tempCam.far = 10000;
            // Disabled so it never renders by itself; the single Render call is its only output
            // before it is destroyed.
            tempCam.enabled = false;
            tempCam.Render(); // render the book to texture
            Destroy(tempCamObject);

            // Callers continue only after this frame ends.
            yield return new WaitForEndOfFrame();

            callback();
        }

        /// <summary>
        /// Prepares and starts a forward rotation toward _targetPageIndex. From a page, it first
        /// snapshots the book so the turning page shows the old page, then replaces the old page
        /// layer with the target page; from the cover, it hides the cover image instead of
        /// snapshotting. Both paths end in the same prefab load, rotation start and shadow setup.
        /// </summary>
        private void FlipForward()
        {
            // Reactivates the turning page's parts, which Awake and every finished turn hide.
            gameObject.SetActiveRecursively(true);
            Resources.UnloadUnusedAssets(); // force garbage collection

            // Fetched once; the callbacks below read it when choosing the page prefab name.
            AbcSampleModeHelper sampleModeHelper = AbcSampleModeHelper.GetInstance();

            // _curPageIndex is still the page being left, because it only changes when the
            // rotation ends.
            if (_curPageIndex != -1)
            { // prepare for flipping page
                GameObject.Find("Page Front Cover").active = false; // to avoid losing the render texture, only deactive it
                // The old page must still be in place when the snapshot renders, so its removal
                // waits for this callback.
                LoadRenderTexture(() =>
                {
                    // Child 0 is the page being left; its opacity is zeroed at once because
                    // Destroy only takes effect at the end of the frame.
                    AULayer curPageLayer = alphabetPages.GetChild(0);
                    curPageLayer.opacity = 0;
                    Destroy(curPageLayer.gameObject);

                    // The back of the turning page shows the target letter's image, e.g.
                    // prev_page_c when turning to index 2.
                    char targetLetter = GetTargetPageLetter();
                    string backSideImageName = "prev_page_" + targetLetter;
                    backLayer.GetComponent<AUSprite>().SetImage(backSideImageName);

                    // In sample mode, letters past the sample range load the shared sample page.
                    // Example: if SampleLetters() returned 5, 'f' gives 5 >= 5 and loads Page
                    // sample, while 'e' loads Page e.
                    string targetPageSubName = "" + targetLetter;
                    if (sampleModeHelper.IsSampleMode())
                    {
                        if (targetLetter - 'a' >= sampleModeHelper.SampleLetters())
                        {
                            targetPageSubName = ("sample");
                        }
                    }

                    // Everything after the load runs in the callback; _isLoadingFlip keeps
                    // isFlipping true meanwhile.
                    AUAssetLoader.LoadResources
                                  (_coroutineManager,
                                   AUAssetLoader.PrefabAssetBundleURL,
                                   1,
                                   "Page " + targetPageSubName,
                                   (Object pagePrefab) =>
                                   {
                                       GameObject newPageObj = (GameObject)Instantiate(pagePrefab);
                                       AULayer newPage = newPageObj.GetComponent<AULayer>();
                                       // Inserted at index 0 so it becomes the current page that
                                       // FlipToPage slides next time.
                                       alphabetPages.AddChildAt(newPage, 0);
                                       newPage.position = new Vector2(0, 0); // adjust position

                                       // The rotation starts as soon as the page exists, even if
                                       // the shadow prefab is still loading.
                                       _flipForwardAnim.Play(true);

                                       // The shadow prefab is loaded only on first use or after it
                                       // was destroyed on closing to the cover; both branches then
                                       // run the same setup.
                                       if (_flipShadowLayer == null)
                                       {
                                           AUAssetLoader.LoadResources
                                                         (_coroutineManager,
                                                          AUAssetLoader.PrefabAssetBundleURL,
                                                          1,
                                                          "Flipping Shadow",
                                                          (Object shadowPrefab) =>
                                                          {
                                                              GameObject shadowObj = (GameObject)Instantiate(shadowPrefab);
                                                              _flipShadowLayer = shadowObj.GetComponent<AULayer>();
                                                              _flipShadowLayer.parent = flipShadowParentLayer;

                                                              AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                                              // Resets the shadow to its first frame and plays
                                                              // transform animation 0, the one forward turns use;
                                                              // backward turns use 1.
                                                              flipShadowAnims.SetAsFrame(0, 0, 0);
                                                              _flipShadowLayer.opacity = 0.6f;
                                                              flipShadowAnims.PlayDefault();
                                                              flipShadowAnims.PlayTransformAnimAt(0);

                                                              if (curPageIndex == -1)
                                                              {
                                                                  _flipHalfAnim.Play(true);
                                                                  _prePageBackShadowAnim.fromValue = 0.0f;
                                                                  _prePageBackShadowAnim.toValue = 0.6f;
                                                              }

                                                              if (curPageIndex == -1)
                                                              { // moving back camera
                                                                  movingCam.MoveToPagePos();
                                                                  _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                                                                  _homeButton1FadeAnim.toValue = 1.0f;
                                                                  _homeButton1FadeAnim.Play(true);
                                                                  _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                                                                  _gameButtonFadeAnim.toValue = 0;
                                                                  _gameButtonFadeAnim.Play(true);
                                                              }
                                                          }
                                           );
                                       }
                                       else
                                       {
                                           AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                           flipShadowAnims.SetAsFrame(0, 0, 0);
                                           _flipShadowLayer.opacity = 0.6f;
                                           flipShadowAnims.PlayDefault();
                                           flipShadowAnims.PlayTransformAnimAt(0);

                                           if (curPageIndex == -1)
                                           {
                                               _flipHalfAnim.Play(true);
                                               _prePageBackShadowAnim.fromValue = 0.0f;
                                               _prePageBackShadowAnim.toValue = 0.6f;
                                           }

                                           if (curPageIndex == -1)
                                           { // moving back camera
                                               movingCam.MoveToPagePos();
                                               _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                                               _homeButton1FadeAnim.toValue = 1.0f;
                                               _homeButton1FadeAnim.Play(true);
                                               _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                                               _gameButtonFadeAnim.toValue = 0;
                                               _gameButtonFadeAnim.Play(true);
                                           }
                                       }
                                   });


                }
                );
            }
            else
            { // cover -> page A
                GameObject.Find("Page Front").active = false; // to avoid losing the render texture, only deactive it
                GameObject.Find("_6_cover").GetComponent<AULayer>().opacity = 0.0f; // hide the cover
                
                // Same letter and sample-mode lookup as the page branch; e.g. target 0 loads Page
                // a.
                char targetLetter = GetTargetPageLetter();
                string backSideImageName = "prev_page_" + targetLetter;
                backLayer.GetComponent<AUSprite>().SetImage(backSideImageName);

                string targetPageSubName = "" + targetLetter;
                if (sampleModeHelper.IsSampleMode())
                {
                    if (targetLetter - 'a' >= sampleModeHelper.SampleLetters())
                    {
                        targetPageSubName = ("sample");
                    }
                }

                AUAssetLoader.LoadResources
                              (_coroutineManager,
                               AUAssetLoader.PrefabAssetBundleURL,
                               1,
                               "Page " + targetPageSubName,
                               (Object pagePrefab) =>
                               {
                                   GameObject newPageObj = (GameObject)Instantiate(pagePrefab);
                                   AULayer newPage = newPageObj.GetComponent<AULayer>();
                                   alphabetPages.AddChildAt(newPage, 0);
                                   newPage.position = new Vector2(0, 0); // adjust position

                                   // From the cover there is no snapshot step, so the rotation
                                   // starts right after the page loads.
                                   _flipForwardAnim.Play(true);

                                   if (_flipShadowLayer == null)
                                   {
                                       AUAssetLoader.LoadResources
                                                     (_coroutineManager,
                                                      AUAssetLoader.PrefabAssetBundleURL,
                                                      1,
                                                      "Flipping Shadow",
                                                      (Object shadowPrefab) =>
                                                      {
                                                          GameObject shadowObj = (GameObject)Instantiate(shadowPrefab);
                                                          _flipShadowLayer = shadowObj.GetComponent<AULayer>();
                                                          _flipShadowLayer.parent = flipShadowParentLayer;

                                                          AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                                          flipShadowAnims.SetAsFrame(0, 0, 0);
                                                          _flipShadowLayer.opacity = 0.6f;
                                                          flipShadowAnims.PlayDefault();
                                                          flipShadowAnims.PlayTransformAnimAt(0);

                                                          // Still -1 here, since the index only changes when
                                                          // the rotation ends: the half-flip timer starts, and
                                                          // the shadow behind the previous page is set to fade
                                                          // from 0 to 0.6 once that timer ends.
                                                          if (curPageIndex == -1)
                                                          {
                                                              _flipHalfAnim.Play(true);
                                                              _prePageBackShadowAnim.fromValue = 0.0f;
                                                              _prePageBackShadowAnim.toValue = 0.6f;
                                                          }

                                                          // Opening from the cover also moves the camera to
                                                          // the page view and fades the first home button in
                                                          // and the game button out over FLIP_DURATION.
                                                          if (curPageIndex == -1)
                                                          { // moving back camera
                                                              movingCam.MoveToPagePos();
                                                              _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                                                              _homeButton1FadeAnim.toValue = 1.0f;
                                                              _homeButton1FadeAnim.Play(true);
                                                              _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                                                              _gameButtonFadeAnim.toValue = 0;
                                                              _gameButtonFadeAnim.Play(true);
                                                          }
                                                      }
                                       );
                                   }
                                   else
                                   {
                                       AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                       flipShadowAnims.SetAsFrame(0, 0, 0);
                                       _flipShadowLayer.opacity = 0.6f;
                                       flipShadowAnims.PlayDefault();
                                       flipShadowAnims.PlayTransformAnimAt(0);

                                       if (curPageIndex == -1)
                                       {
                                           _flipHalfAnim.Play(true);
                                           _prePageBackShadowAnim.fromValue = 0.0f;
                                           _prePageBackShadowAnim.toValue = 0.6f;
                                       }

                                       if (curPageIndex == -1)
                                       { // moving back camera
                                           movingCam.MoveToPagePos();
                                           _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                                           _homeButton1FadeAnim.toValue = 1.0f;
                                           _homeButton1FadeAnim.Play(true);
                                           _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                                           _gameButtonFadeAnim.toValue = 0;
                                           _gameButtonFadeAnim.Play(true);
                                       }
                                   }
                               });

            }
        }

        /// <summary>
        /// Prepares and starts a backward rotation from 180 to 0 degrees. Toward an earlier page,
        /// it sets the angle to 180 at once, loads the target page behind the current one,
        /// snapshots the book and then rotates; toward the cover, it rotates straight away and
        /// returns shadow, camera and buttons to the cover state.
        /// </summary>
        private void FlipBackward()
        {
            gameObject.SetActiveRecursively(true);
            Resources.UnloadUnusedAssets(); // force garbage collection

            // targetLetter is only used when the target is a page; curLetter names the page being
            // left, whose image goes on the back side.
            char targetLetter = GetTargetPageLetter();
            char curLetter = GetCurPageLetter();

            AbcSampleModeHelper sampleModeHelper = AbcSampleModeHelper.GetInstance();

            if (_targetPageIndex != -1)
            { // flip page back to prev page
                GameObject.Find("Page Front Cover").active = false; // to avoid losing the render texture, only deactive it

                // The back side shows the page being left, and the angle jumps to 180 so the
                // rotation starts from the turned-over position.
                string backSideImageName = "prev_page_" + curLetter;
                backLayer.GetComponent<AUSprite>().SetImage(backSideImageName);
                UpdatePageAngle(180);

                // Same sample-mode substitution as forward turns.
                string targetPageSubName = "" + targetLetter;
                if (sampleModeHelper.IsSampleMode())
                {
                    if (targetLetter - 'a' >= sampleModeHelper.SampleLetters())
                    {
                        targetPageSubName = ("sample");
                    }
                }

                AUAssetLoader.LoadResources
                              (_coroutineManager,
                               AUAssetLoader.PrefabAssetBundleURL,
                               1,
                               "Page " + targetPageSubName,
                               (Object pagePrefab) =>
                               {
                                   GameObject newPageObj = (GameObject)Instantiate(pagePrefab);
                                   AULayer newPage = newPageObj.GetComponent<AULayer>();
                                   // Appended after the current page, which stays child 0 and on
                                   // top until the rotation ends.
                                   newPage.parent = alphabetPages; // not the first one
                                   newPage.position = new Vector2(0, 0); // adjust position

                                   // prevent being detected within perspective camera
                                   SetLayerRecursively(newPageObj, FLIP_BACKWARD_SNAPSHOT_ONLY);

                                   // A camera's default culling mask covers every layer, so the
                                   // snapshot includes the new page even though its layer keeps it
                                   // off the perspective view.
                                   LoadRenderTexture(() =>
                                   {
                                       // Behind the turning page, prePageBackLayer now shows the
                                       // target letter's image, which the rotation uncovers.
                                       prePageBackLayer.opacity = 1;
                                       backSideImageName = "prev_page_" + targetLetter;
                                       prePageBackLayer.GetComponent<AUSprite>().SetImage(backSideImageName);
                                       _flipBackwardAnim.Play(true);

                                       if (_flipShadowLayer == null)
                                       {
                                           AUAssetLoader.LoadResources
                                                         (_coroutineManager,
                                                          AUAssetLoader.PrefabAssetBundleURL,
                                                          1,
                                                          "Flipping Shadow",
                                                          (Object shadowPrefab) =>
                                                          {
                                                              GameObject shadowObj = (GameObject)Instantiate(shadowPrefab);
                                                              _flipShadowLayer = shadowObj.GetComponent<AULayer>();
                                                              _flipShadowLayer.parent = flipShadowParentLayer;

                                                              AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                                              // Backward turns use frame and transform animation
                                                              // index 1.
                                                              flipShadowAnims.SetAsFrame(0, 0, 1);
                                                              _flipShadowLayer.opacity = 0.6f;
                                                              flipShadowAnims.PlayDefault();
                                                              flipShadowAnims.PlayTransformAnimAt(1);
                                                          }
                                           );
                                       }
                                       else
                                       {
                                           AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                           flipShadowAnims.SetAsFrame(0, 0, 1);
                                           _flipShadowLayer.opacity = 0.6f;
                                           flipShadowAnims.PlayDefault();
                                           flipShadowAnims.PlayTransformAnimAt(1);
                                       }
                                   });
                               });
            }
            else
            { // page A -> cover
                GameObject.Find("Page Front").active = false; // to avoid losing the render texture, only deactive it

                // The back side shows the page being closed, e.g. prev_page_a when closing page A.
                string backSideImageName = "prev_page_" + curLetter;
                backLayer.GetComponent<AUSprite>().SetImage(backSideImageName);

                // Hides the previous page's back so the cover is revealed as the page closes.
                prePageBackLayer.opacity = 0.0f;
                _flipBackwardAnim.Play(true);

                if (_flipShadowLayer == null)
                {
                    AUAssetLoader.LoadResources
                                    (_coroutineManager,
                                     AUAssetLoader.PrefabAssetBundleURL,
                                     1,
                                     "Flipping Shadow",
                                     (Object shadowPrefab) =>
                                     {
                                         GameObject shadowObj = (GameObject)Instantiate(shadowPrefab);
                                         _flipShadowLayer = shadowObj.GetComponent<AULayer>();
                                         _flipShadowLayer.parent = flipShadowParentLayer;

                                         AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                                         flipShadowAnims.SetAsFrame(0, 0, 1);
                                         _flipShadowLayer.opacity = 0.6f;
                                         flipShadowAnims.PlayDefault();
                                         flipShadowAnims.PlayTransformAnimAt(1);

                                         // Closing to the cover fades the shadow straight from 0.6
                                         // to 0 without the half-flip timer, and returns camera
                                         // and buttons to the cover state over the rotation's
                                         // length.
                                         _prePageBackShadowAnim.fromValue = 0.6f;
                                         _prePageBackShadowAnim.toValue = 0.0f;
                                         _prePageBackShadowAnim.Play(true);

                                         movingCam.MoveToCoverPos();
                                         _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                                         _homeButton1FadeAnim.toValue = 0.0f;
                                         _homeButton1FadeAnim.Play(true);
                                         _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                                         _gameButtonFadeAnim.toValue = 1.0f;
                                         _gameButtonFadeAnim.Play(true);
                                     }
                                        );
                }
                else
                {
                    AUAnimations flipShadowAnims = _flipShadowLayer.GetComponent<AUAnimations>();
                    flipShadowAnims.SetAsFrame(0, 0, 1);
                    _flipShadowLayer.opacity = 0.6f;
                    flipShadowAnims.PlayDefault();
                    flipShadowAnims.PlayTransformAnimAt(1);

                    _prePageBackShadowAnim.fromValue = 0.6f;
                    _prePageBackShadowAnim.toValue = 0.0f;
                    _prePageBackShadowAnim.Play(true);

                    movingCam.MoveToCoverPos();
                    _homeButton1FadeAnim.fromValue = homeButton1Layer.opacity;
                    _homeButton1FadeAnim.toValue = 0.0f;
                    _homeButton1FadeAnim.Play(true);
                    _gameButtonFadeAnim.fromValue = gameButtonLayer.opacity;
                    _gameButtonFadeAnim.toValue = 1.0f;
                    _gameButtonFadeAnim.Play(true);
                }
            }
        }
        #endregion

        #region Animation Funcs
        /// <summary>
        /// Configures every animation once: durations, ranges, easing, the setters they drive and
        /// which report their end to OnBasicAnimEnded. The slide's range is filled per call by
        /// FlipToPage, and the fades get theirs when played.
        /// </summary>
        void Awake()
        {
            // The slide only reports its end here; its target is added per turn in FlipToPage.
            _slidingPageAnim.AddListener(this);
            _slidingPageAnim.duration = SLIDING_DURATION;
            _slidingPageAnim.easingFunc = AUBasicAnim.EaseInOut;

            _waitingAnim.fromValue = 0;
            _waitingAnim.toValue = 0;
            _waitingAnim.duration = 0.1f;
            _waitingAnim.AddListener(this);

            // Forward turns rotate this object's Y angle from 0 to 180 through UpdatePageAngle.
            _flipForwardAnim.fromValue = 0;
            _flipForwardAnim.toValue = 180;
            _flipForwardAnim.duration = FLIP_DURATION;
            _flipForwardAnim.easingFunc = AUBasicAnim.EaseInOut;
            _flipForwardAnim.AddTarget(UpdatePageAngle);
            _flipForwardAnim.AddListener(this);

            // Backward turns run the same setter from 180 back to 0.
            _flipBackwardAnim.fromValue = 180;
            _flipBackwardAnim.toValue = 0;
            _flipBackwardAnim.duration = FLIP_DURATION;
            _flipBackwardAnim.easingFunc = AUBasicAnim.EaseInOut;
            _flipBackwardAnim.AddTarget(UpdatePageAngle);
            _flipBackwardAnim.AddListener(this);

            // No range or target: only its end, halfway through an opening turn, matters.
            _flipHalfAnim.duration = FLIP_DURATION / 2;
            _flipHalfAnim.AddListener(this);

            _prePageBackShadowAnim.duration = FLIP_DURATION / 2;
            _prePageBackShadowAnim.easingFunc = AUBasicAnim.EaseInOut;
            // The shadow fade and the three button fades write straight into layer opacity; they
            // have no listener, so their ends move nothing along.
            _prePageBackShadowAnim.AddTarget((val) => { prePageBackShadowLayer.opacity = val; });

            _homeButton1FadeAnim.duration = FLIP_DURATION;
            _homeButton1FadeAnim.AddTarget((val) => { homeButton1Layer.opacity = val; });
            _homeButton2FadeAnim.duration = FLIP_DURATION;
            _homeButton2FadeAnim.AddTarget((val) => { homeButton2Layer.opacity = val; });
            _gameButtonFadeAnim.duration = FLIP_DURATION;
            _gameButtonFadeAnim.AddTarget((val) => { gameButtonLayer.opacity = val; });


            


            foreach (Transform child in transform)
            { // hide itself when starting
                child.gameObject.active = false;
            }
        }

        /// <summary>
        /// AUBasicAnim instances advance only when Update is called on them, so each one is ticked
        /// every frame; a missing call would freeze that animation and stall any stage waiting for
        /// its end.
        /// </summary>
        void Update()
        {
            _flipForwardAnim.Update();
            _flipBackwardAnim.Update();
            _flipHalfAnim.Update();
            _prePageBackShadowAnim.Update();
            _slidingPageAnim.Update();
            _waitingAnim.Update();
            _homeButton1FadeAnim.Update();
            _homeButton2FadeAnim.Update();
            _gameButtonFadeAnim.Update();
        }

        /// <summary>
        /// Moves only x, keeping y, and refreshes the card's shadow for the new position.
        /// </summary>
        void UpdateSlidingPage(float x)
        {
            _slidingPageLayer.position = new Vector2(x, _slidingPageLayer.position.y);
            _slidingPageLayer.GetComponent<AbcSlidingCard>().UpdateShadow();
        }

        /// <summary>
        /// Rotates this object about its local Y axis while keeping X and Z; 0 and 180 are the two
        /// resting angles of a turn.
        /// </summary>
        void UpdatePageAngle(float degree)
        {
            Vector3 pageAngle = gameObject.transform.localEulerAngles;
            pageAngle = new Vector3(pageAngle.x, degree, pageAngle.z);
            gameObject.transform.localEulerAngles = pageAngle; // update the page's angle
        }

        /// <summary>
        /// Stage switch of a page turn: slide end starts the wait, wait end picks the direction and
        /// starts loading, rotation end commits the new index, and half-flip end starts the shadow
        /// fade.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _slidingPageAnim)
            {
                _waitingAnim.Play(true);
            }
            else if (anim == _waitingAnim)
            {
                // Direction comes from comparing indices with the cover as -1: from the cover (-1)
                // to 0 goes forward, from 2 to 0 goes backward. Equal indices are rejected by
                // FlipToPage.
                if (_targetPageIndex > _curPageIndex)
                {
                    _isLoadingFlip = true;
                    FlipForward();
                }
                else if (_targetPageIndex < _curPageIndex)
                {
                    _isLoadingFlip = true;
                    FlipBackward();
                }
            }
            else if (anim == _flipForwardAnim)
            {
                // Clears the loading flag and keeps the turned page's back image visible behind
                // the new page.
                _isLoadingFlip = false;
                prePageBackLayer.opacity = 1;
                char targetLetter = GetTargetPageLetter();
                string backSideImageName = "prev_page_" + targetLetter;
                prePageBackLayer.GetComponent<AUSprite>().SetImage(backSideImageName);

                gameObject.SetActiveRecursively(false); // deactive the flipping page object
                gameObject.active = true; // but keep itself running
                // Hides the shadow until the next turn; the instance is kept for reuse.
                _flipShadowLayer.opacity = 0;


                // The index is committed only now, so every check during the turn saw the page
                // being left.
                _curPageIndex = _targetPageIndex;
    
                //Send analytics events for BookPageRead if the event is registered by client code
                AbcBookEngineArgs bookEngineArgs = GameObject.Find("AbcBookEngineArgsHolder").GetComponent<AbcBookEngineArgs>();
                // Sent only when a client is registered; currentPage is one-based, e.g. index 2
                // ('c') is reported as 3.
                if (bookEngineArgs.BookEngineClient != null)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    attributes.Add("currentPage", System.Convert.ToString(_curPageIndex + 1));
                    attributes.Add("currentPhase", System.Convert.ToString(0));
                    bookEngineArgs.BookEngineClient.AddAnalyticsEvent("bookPageRead", attributes);
                }
            }
            else if (anim == _flipBackwardAnim)
            {
                _isLoadingFlip = false;
                // Turning to a page leaves two children, and child 1, the loaded earlier page,
                // moves from the snapshot-only layer to HIDE_FROM_PERSPECTIVE_CAM; closing to the
                // cover leaves one, and the cover is shown again.
                if (alphabetPages.childCount > 1)
                { // flip to A from other pages
                    SetLayerRecursively(alphabetPages.GetChild(1).gameObject, HIDE_FROM_PERSPECTIVE_CAM);
                }
                else
                { // flip to cover from A
                    GameObject.Find("_6_cover").GetComponent<AULayer>().opacity = 1.0f; // force showing the cover
                }
                // Child 0 is the page being left; it is hidden at once and destroyed, after which
                // the earlier page becomes child 0 for the next turn.
                AULayer flippedPageLayer = alphabetPages.GetChild(0);
                flippedPageLayer.opacity = 0.0f;
                Destroy(flippedPageLayer.gameObject);
                
                gameObject.SetActiveRecursively(false); // deactive the flipping page object
                gameObject.active = true; // but keep itself running
                _flipShadowLayer.opacity = 0;

                // Closing to the cover drops the shadow instance; the next forward turn sees it as
                // null and loads a fresh one.
                if (_targetPageIndex == -1)
                {
                    Destroy(_flipShadowLayer.gameObject); // destroy flipping shadow to allow flipping page forward again 
                }

                _curPageIndex = _targetPageIndex;
  
                //Send analytics events for BookPageRead if the event is registered by client code
                AbcBookEngineArgs bookEngineArgs = GameObject.Find("AbcBookEngineArgsHolder").GetComponent<AbcBookEngineArgs>();

                // Same one-based page-read event as a forward turn; the cover, index -1, is
                // reported as 0.
                if (bookEngineArgs.BookEngineClient != null)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    attributes.Add("currentPage", System.Convert.ToString(_curPageIndex + 1));
                    attributes.Add("currentPhase", System.Convert.ToString(0));
                    bookEngineArgs.BookEngineClient.AddAnalyticsEvent("bookPageRead", attributes);
                }
            }
            else if (anim == _flipHalfAnim)
            {
                // Halfway through an opening turn, starts the 0 to 0.6 shadow fade set up in
                // FlipForward.
                _prePageBackShadowAnim.Play(true);
            }
        }

        /// <summary>
        /// Maps an index to its letter: 0 gives 'a', 2 gives 'c'. Used to build prefab and image
        /// names.
        /// </summary>
        private char GetTargetPageLetter()
        {
            return (char)('a' + _targetPageIndex);
        }

        /// <summary>
        /// Same mapping for the page currently shown.
        /// </summary>
        private char GetCurPageLetter()
        {
            return (char)('a' + _curPageIndex);
        }
        #endregion
        /// <summary>
        /// Sets the layer on gameObj and every descendant, level by level with a queue; a Unity
        /// layer is not inherited, so each child needs its own assignment.
        /// </summary>
        private void SetLayerRecursively(GameObject gameObj, int layer)
        { // breadth-first tree walking
            Queue queue = new Queue();
            queue.Enqueue(gameObj);

            while (queue.Count != 0)
            {
                GameObject dequeue = (GameObject)queue.Dequeue();
                dequeue.layer = layer;

                // Enumerating a Transform yields only its direct children; each is queued so its
                // own children are reached later.
                foreach (Transform child in dequeue.transform)
                {
                    queue.Enqueue(child.gameObject);
                }
            }
        }
    }
}
