/*
 * Manages four child buttons named HTNB_Home, HTNB_Text, HTNB_Next and HTNB_Bonus on an object
 * kept across scene loads. Init runs once: it caches each child and hides and disables it. Every
 * Enable or Disable call runs Init first, so these calls work even before Start. Button-up events
 * are matched against the cached children and forwarded to the registered listener. The Text
 * button also flips an on/off state and its image before reporting that state.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
    public class HomeTextNextBonusButton : MonoBehaviour, AUButtonListener
    {
        public enum HTNBType
        {
            Home = 0,
            Text = 1,
            Next = 2,
            Bonus = 3,
        }

        /// <summary>
        /// Set at the end of Init, so later Init calls return at once.
        /// </summary>
        private bool mIsInited;
        private bool mIsDebugging;
        private IHomeTextNextBonusButton mListener;

        private GameObject mGoHTNB_Home;
        private GameObject mGoHTNB_Text;
        private GameObject mGoHTNB_Next;
        private GameObject mGoHTNB_Bonus;

        /// <summary>
        /// Starts true, so the first Text press switches to mTextOffImage and reports false.
        /// </summary>
        private bool mIsTextEnable = true;
        private string mTextOnImage = "textOnButton";
        private string mTextOffImage = "textOffButton";

        void Start ()
        {
            Init ();
        }

        void Update ()
        {
        }

        private void MyDebug (string s)
        {
            if (mIsDebugging && Debug.isDebugBuild)
            {
                Debug.Log (s);
            }
        }

        #region AUButtonListener implementation
        void AUButtonListener.OnButtonUp (AUButton button)
        {
            MyDebug ("Button up " + button);

            // With no listener set, presses do nothing, and the Text state is not toggled either.
            if (button.gameObject == mGoHTNB_Home && mListener != null)
            {
                mListener.OnHomeButton ();
            }

            if (button.gameObject == mGoHTNB_Text && mListener != null)
            {
                // Toggled first so that the listener receives the new state.
                ToggleTextOnOffButton ();
                mListener.OnTextButton (mIsTextEnable);
            }

            if (button.gameObject == mGoHTNB_Next && mListener != null)
            {
                mListener.OnNextButton ();
            }

            if (button.gameObject == mGoHTNB_Bonus && mListener != null)
            {
                mListener.OnBonusButton ();
            }
        }

        void AUButtonListener.OnButtonDown (AUButton button)
        {
            MyDebug ("Button down " + button);
        }
        #endregion

        public void SetListener (IHomeTextNextBonusButton listener)
        {
            mListener = listener;
        }

        public void EnableNextButton ()
        {
            EnableButton (HTNBType.Next);
        }

        public void EnableHomeButton ()
        {
            EnableButton (HTNBType.Home);
        }

        public void EnableTextButton ()
        {
            EnableButton (HTNBType.Text);
        }

        public void EnableBonusButton ()
        {
            EnableButton (HTNBType.Bonus);
        }

        public void DisableNextButton ()
        {
            // Init fills the mGoHTNB_* fields, which are null until it runs.
            Init ();
            DisableButton (mGoHTNB_Next);
        }

        public void DisableHomeButton ()
        {
            Init ();
            DisableButton (mGoHTNB_Home);
        }

        public void DisableTextButton ()
        {
            Init ();
            DisableButton (mGoHTNB_Text);
        }

        public void DisableBonusButton ()
        {
            Init ();
            DisableButton (mGoHTNB_Bonus);
        }

        private GameObject DisableButton (string buttonName)
        {
            // A missing child makes FindChild return null, so accessing .gameObject throws.
            GameObject g = transform.FindChild (buttonName).gameObject;
            DisableButton (g);
            return g;
        }

        /// <summary>
        /// Turns off both the AUButton and the renderer; EnableButton restores the same pair.
        /// </summary>
        private void DisableButton (GameObject g)
        {
            MyDebug ("Disabling button " + g);
            g.GetComponent<AUButton> ().enabled = false;
            g.renderer.enabled = false;
        }

        private void EnableButton (GameObject g)
        {
            MyDebug ("Enabling button " + g);
            g.GetComponent<AUButton> ().enabled = true;
            g.renderer.enabled = true;
        }

        public void EnableButton (HTNBType t)
        {
            Init ();

            // Values outside the four named cases fall through with no effect.
            switch (t)
            {
            case HTNBType.Home:
                EnableButton (mGoHTNB_Home);
                break;
            case HTNBType.Text:
                EnableButton (mGoHTNB_Text);
                break;
            case HTNBType.Next:
                EnableButton (mGoHTNB_Next);
                break;
            case HTNBType.Bonus:
                EnableButton (mGoHTNB_Bonus);
                break;
            }
        }

        public void DeInit ()
        {
            // Needed to remove the bar, because DontDestroyOnLoad in Init keeps it alive across
            // scenes.
            Destroy (gameObject);
        }

        private void Init ()
        {   
            if (mIsInited)
            {
                return;
            }
            
            DontDestroyOnLoad (gameObject);

            // All four buttons start hidden and disabled; callers must enable each one they need.
            mGoHTNB_Home = DisableButton ("HTNB_Home");
            mGoHTNB_Text = DisableButton ("HTNB_Text");
            mGoHTNB_Next = DisableButton ("HTNB_Next");
            mGoHTNB_Bonus = DisableButton ("HTNB_Bonus");

            mIsInited = true;
        }

        private void ToggleTextOnOffButton()
        {
            mIsTextEnable = !mIsTextEnable;

            if(mIsTextEnable)
            {
                mGoHTNB_Text.GetComponent<AUButton>().defaultImageName = mTextOnImage;
            }
            else
            {
                mGoHTNB_Text.GetComponent<AUButton>().defaultImageName = mTextOffImage;
            }
        }
    }
}
