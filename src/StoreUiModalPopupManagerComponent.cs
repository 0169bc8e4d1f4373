/*
 * Connects the ReaderMain object's modal popup manager to this component and, whenever a modal
 * popup opens or closes, hides or restores either the popup description or the main scene.
 */
using UnityEngine;

public class StoreUiModalPopupManagerComponent : ModalPopupManagerComponent {
	
	private ReaderMain readerMain;
	
	public ModalPopupManager PopupManager {
		get {
			return readerMain.modalPopupManager;
		}
	}
	
	public void Awake()
	{
		// Awake runs before Start, so readerMain is already set when Start reads PopupManager.
		GameObject rmObj = GameObject.Find("ReaderMain");
		readerMain = rmObj.GetComponent<ReaderMain>();
	}
	
	public void Start() {
		SetModalPopupManager(this.PopupManager);
	}
	
	protected override void OnModalPopupActiveChanged(bool modalPopupActive) {
	        GUITouchScroll.modalPopupsEnabled = modalPopupActive;
	        if (GUITouchScroll.POPUP_ENABLED)
	             GUITouchScroll.popup_des = !modalPopupActive;
	        else
	             GUITouchScroll.showMainScene = !modalPopupActive;
	}
}
