/*
 * Unity component that draws a ModalPopupManager from OnGUI and forwards its active-changed event
 * to the overridable OnModalPopupActiveChanged. Subclasses supply the manager through
 * SetModalPopupManager, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class ModalPopupManagerComponent : MonoBehaviour
{
	private ModalPopupManager popupManager;

	public void OnGUI()
	{
		if (popupManager != null)
		{
			popupManager.Draw();
		}
	}

	public void OnDestroy()
	{
		if (popupManager != null)
		{
			popupManager.ModalPopupActiveChanged -= HandleModalPopupActiveChangedEvent;
		}
	}

	/// <summary>
	/// Until this is called, OnGUI and OnDestroy do nothing.
	/// </summary>
	protected void SetModalPopupManager(ModalPopupManager popupManager)
	{
		this.popupManager = popupManager;
		this.popupManager.ModalPopupActiveChanged += HandleModalPopupActiveChangedEvent;
	}

	protected virtual void OnModalPopupActiveChanged(bool modalPopupActive)
	{
	}

    private void HandleModalPopupActiveChangedEvent(object sender, ModalPopupManager.ModalPopupActiveChangedArgs e)
    {
		OnModalPopupActiveChanged(e.ModalPopupActive);
	}
}
