/*
 * Shows a clickable quad whose material texture follows a ButtonState, and reports clicks on it to
 * an IQBButton listener. Image file names are set first. Then InitButton or the first state change
 * loads every texture once into an array indexed by the enum value. Update polls the left mouse
 * button and raycasts from the main camera to see whether this object was hit.
 */
using UnityEngine;
namespace Calmenia.BookEngine.QuickBook
{
    public class QBButton :   MonoBehaviour
    {
		/// <summary>
		/// Receives OnButtonClick with this button's GameObject, and must be set before the first
		/// click reaches onTouchReceived.
		/// </summary>
		public IQBButton mListener;

		public enum ButtonState
		{
			NORMAL,
			HIGHLIGHTED,
			SELECTED,
			BRUSH,
			ERASER,
			RESET,
			SETSIZE,
			LAST,
		}
        private Texture2D [] ButtonTexture;
		
		private Vector3 mPosition;
        private ButtonState buttonState;
        private string mNormalImagefileName;
		private string mHighlightImageFileName;
		private string mSelectedImageFileName;
        private bool IsTextureAlloted = false;
        /// <summary>
        /// Always returns true. A state equal to the current one returns before any texture work,
        /// so a fresh button, which starts at NORMAL, can take NORMAL without loading any texture.
        /// </summary>
        public bool SetButtonState(ButtonState new_state)
        {
		    if(new_state == buttonState)
			{
				return true;
			}
			if(ButtonTexture==null)
			{
				LoadButtonStateTexture();
			}
            gameObject.renderer.material.mainTexture = ButtonTexture[(int) new_state];
            buttonState = new_state;
			return true;
        }
		
		public void setPosition(Vector3 posi)
		{
			mPosition = posi;
		}
		public void setNormalImageFileName(string name)
		{
			mNormalImagefileName = name;
		}
		public void setHighlightImageFileName(string name)
		{
			mHighlightImageFileName = name;
		}
		public void setSelectedImageFileName(string name)
		{
			mSelectedImageFileName = name;
		}
		
        
        /// <summary>
        /// Runs at most once, guarded by IsTextureAlloted, so file names set after the first load
        /// are never read. The array has 7 slots indexed by enum value. Only the NORMAL,
        /// HIGHLIGHTED, SELECTED, BRUSH and ERASER slots are filled here, and a null file name
        /// leaves its slot null.
        /// </summary>
        private void LoadButtonStateTexture()
        {
            if (!IsTextureAlloted)
            {
                IsTextureAlloted = true;
                ButtonTexture = new Texture2D[7];
                if (mHighlightImageFileName != null)
                {
					if(mHighlightImageFileName!=null)
                    	ButtonTexture[(int)(ButtonState.HIGHLIGHTED)] = Resources.Load(mHighlightImageFileName) as Texture2D;
                }
                if (mNormalImagefileName != null)
                {
					if(mNormalImagefileName!=null)
                    	ButtonTexture[(int)(ButtonState.NORMAL)] = Resources.Load(mNormalImagefileName) as Texture2D;
                }
                if (mSelectedImageFileName != null)
                {
					if(mSelectedImageFileName!=null)
                    	ButtonTexture[(int)(ButtonState.SELECTED)] = Resources.Load(mSelectedImageFileName) as Texture2D;
                }
                ButtonTexture[(int)(ButtonState.BRUSH)] = Resources.Load("Mask/Button_Brush") as Texture2D;
                ButtonTexture[(int)(ButtonState.ERASER)] = Resources.Load("Mask/Button_Eraser") as Texture2D;
                
            }
        }
        public void InitButton()
        {
            LoadButtonStateTexture();
            gameObject.renderer.material.mainTexture = ButtonTexture[(int)(ButtonState.NORMAL)];
            Texture t = ButtonTexture[(int)(ButtonState.NORMAL)];
            buttonState = ButtonState.NORMAL;
        }
		private void onTouchReceived(Vector2 input)
		{
			Ray ray = Camera.main.ScreenPointToRay(input);
			RaycastHit rayCast;
			if(Physics.Raycast(ray, out rayCast))
			{
				// Only the nearest collider on the ray counts, so another object in front of the
				// button takes the click instead.
				if(rayCast.collider.gameObject == gameObject)
				{
					mListener.OnButtonClick(gameObject);
				}
			}
		}
		public void SetTexture(Texture2D tex)
		{
			
		}
		// Use this for initialization
		void Start () 
		{
		}
	
	// Update is called once per frame
		void Update () 
		{
			if(Input.GetMouseButtonDown(0))
			{
				onTouchReceived(Input.mousePosition);
			}
		}
    }
}
