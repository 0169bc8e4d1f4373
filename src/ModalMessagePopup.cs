/*
 * Shows a fixed 400x200 modal window with a message and one centred button, registered with the
 * given popup manager when constructed. Callers yield on UnityCoroutine until the button is
 * pressed, then call CheckForException to rethrow anything the draw code threw.
 */
using UnityEngine;

public class ModalMessagePopup
{
	private string text;
	private string buttonText;
	private ModalPopupManager.ModalPopupCoroutine internalCoroutine;

	public ModalMessagePopup(ModalPopupManager popupManager, string title, string text, string buttonText)
	{
		this.text = text;
		this.buttonText = buttonText;
		internalCoroutine = popupManager.CreateModalPopup(new Vector2(400, 200), DrawWindow, title);
	}

	public Coroutine UnityCoroutine
	{
		get { return internalCoroutine.UnityCoroutine; }
	}

	public void CheckForException()
	{
		internalCoroutine.CheckForException();
	}

	private bool DrawWindow(int windowId, bool enabled)
	{
		// Returning true marks the popup as done, and the manager removes it on that same pass.
		bool done = false;

		GUILayout.BeginVertical();
		GUILayout.Label(text);

		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button(buttonText))
		{
			done = true;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();

		return done;
	}
}
