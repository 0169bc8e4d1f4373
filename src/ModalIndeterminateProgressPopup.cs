using System;
using UnityEngine;

/// <summary>
/// A "please wait" popup of the in-Unity store: DisplayPopup shows the title and text in a modal
/// window that has no buttons, and disposing the handle it returns closes the window on its next
/// draw.
/// </summary>
public class ModalIndeterminateProgressPopup
{
	private ModalPopupManager popupManager;
	private string title;
	private string text;

	public ModalIndeterminateProgressPopup(CoroutineManager coroutineManager, ModalPopupManager popupManager, string title, string text)
	{
		this.popupManager = popupManager;
		this.title = title;
		this.text = text;
	}

	public IDisposable DisplayPopup()
	{
		return new DisplayedPopup(popupManager, title, text);
	}

	private class DisplayedPopup : IDisposable
	{
		private string text;
		private bool dismissed;

		public DisplayedPopup(ModalPopupManager popupManager, string title, string text)
		{
			this.text = text;
			popupManager.CreateModalPopup(new Vector2(400, 100), DrawWindow, title);
		}

		private bool DrawWindow(int windowId, bool enabled)
		{
			GUILayout.Label(text);
			return dismissed;
		}

		public void Dispose()
		{
			dismissed = true;
		}
	}
}
