/*
 * Keeps a stack of modal IMGUI windows and draws them on each OnGUI pass, with only the topmost
 * one enabled. The create methods assign a window id, wrap the draw delegate in a ModalPopup, push
 * it onto the list and return a handle whose UnityCoroutine waits until the popup is done. A popup
 * is done when its delegate returns non-null or throws. The manager's Draw then removes it, and
 * the stored result or exception is read through the handle. ModalPopupActiveChanged fires only
 * when the list goes from empty to non-empty or back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModalPopupManager
{
	public class ModalPopupActiveChangedArgs : EventArgs
    {
		public ModalPopupActiveChangedArgs(bool modalPopupActive)
		{
			ModalPopupActive = modalPopupActive;
		}

		public bool ModalPopupActive { get; private set; }
    }

	/// <summary>
	/// Handle for popups whose delegate reports completion as a bool. The result is discarded, and
	/// only a stored exception is surfaced.
	/// </summary>
	public class ModalPopupCoroutine
	{
		private ModalPopupCoroutineWithReturn<object> internalCoroutine;

		public ModalPopupCoroutine(ModalPopupCoroutineWithReturn<object> internalCoroutine)
		{
			this.internalCoroutine = internalCoroutine;
		}

		public Coroutine UnityCoroutine
		{
			get { return internalCoroutine.UnityCoroutine; }
		}

		public void CheckForException()
		{
			// The value is ignored; the call matters because it rethrows an exception caught from
			// the draw delegate.
			internalCoroutine.GetReturnValue();
		}
	}

	public class ModalPopupCoroutineWithReturn<TReturn> where TReturn : class
	{
		private ModalPopup<TReturn> modalPopup;

		public ModalPopupCoroutineWithReturn(ModalPopup<TReturn> modalPopup)
		{
			this.modalPopup = modalPopup;
		}

		public Coroutine UnityCoroutine
		{
			get { return modalPopup.UnityCoroutine; }
		}

		public TReturn GetReturnValue()
		{
			return modalPopup.GetReturnValue();
		}
	}

	public class ModalPopup<TReturn> : IModalPopup where TReturn : class
	{
		/// <summary>
		/// Tracks the first two Layout events so the window can be measured before it is centred.
		/// </summary>
		private enum LayoutState
		{
			UNLAID_OUT,
			LAYING_OUT,
			LAID_OUT
		}

		private CoroutineManager coroutineManager;
		private Rect screenRect;
		private LayoutState layoutState;
		private ModalPopupDrawDelegateWithReturn<TReturn> drawDelegate;
		private GUIContent content;
		private GUIStyle style;
		private GUILayoutOption[] layoutOptions;
		private bool done;
		private Exception thrownException;
		private TReturn returnValue;

		public ModalPopup(CoroutineManager coroutineManager, int id, Vector2 dimensions, ModalPopupDrawDelegateWithReturn<TReturn> drawDelegate, GUIContent content, GUIStyle style, params GUILayoutOption[] layoutOptions)
		{
			this.coroutineManager = coroutineManager;
			Id = id;
			screenRect = new Rect(0, 0, dimensions.x, dimensions.y);
			this.drawDelegate = drawDelegate;
			this.content = content;
			this.style = style;
			// Cloned so that later changes to the caller's params array don't affect the window.
			this.layoutOptions = (GUILayoutOption[])layoutOptions.Clone();
		}

		public int Id { get; private set; }

		public Coroutine UnityCoroutine
		{
			// Each read starts another coroutine on the coroutine manager, which yields once per
			// frame until done is set.
			get { return coroutineManager.StartCoroutine(WaitUntilDoneEnumerator()); }
		}

		public TReturn GetReturnValue()
		{
			if (thrownException != null)
			{
				throw thrownException;
			}
			return returnValue;
		}

		public bool Draw(bool enabled)
		{
			// On the first Layout event the state only advances. On the second, the rect already
			// has the size measured in the first pass, so it is centred. Example: a 400x200 rect
			// on a 1280x720 screen gets x = 640 - 200 = 440 and y = 360 - 100 = 260.
			if (layoutState != LayoutState.LAID_OUT && Event.current.type == EventType.Layout)
			{
				switch (layoutState)
				{
					case LayoutState.UNLAID_OUT:
						layoutState = LayoutState.LAYING_OUT;
						break;

					case LayoutState.LAYING_OUT:
						screenRect.x = Screen.width / 2 - screenRect.width / 2;
						screenRect.y = Screen.height / 2 - screenRect.height / 2;
						layoutState = LayoutState.LAID_OUT;
						break;
				}
			}

			UnityGuiColorSaver colorSaver = null;
			// Until the window is centred, GUI colour is set to clear so it stays invisible at its
			// unpositioned place. A null saver in the using below is allowed and does nothing.
			if (layoutState != LayoutState.LAID_OUT)
			{
				colorSaver = new UnityGuiColorSaver(Color.clear);
			}

			// Loads a GUI skin from Resources by name on every call and assigns it globally.
			GUI.skin = Resources.Load("CalmeniaGUISkin") as GUISkin;

			using (colorSaver)
			{
				if (style != null)
				{
					screenRect = GUILayout.Window(Id, screenRect, windowId => WindowFunction(windowId, enabled), content, style, layoutOptions);
				}
				else
				{
					screenRect = GUILayout.Window(Id, screenRect, windowId => WindowFunction(windowId, enabled), content, layoutOptions);
				}
			}

			return done;
		}

		/// <summary>
		/// Runs inside the window. An exception from the delegate is logged, stored for
		/// GetReturnValue to rethrow, and marks the popup done.
		/// </summary>
		private void WindowFunction(int windowId, bool enabled)
		{
			TReturn ret = null;
			try
			{
				ret = drawDelegate(Id, enabled);
			}
			catch (Exception ex)
			{
				Debug.Log(String.Format("ModalPopup.WindowFunction - Draw delegate threw an exception: {0}", ex.ToString()));
				thrownException = ex;
				done = true;
				return;
			}

			// Only the first non-null result is kept, so later frames can't overwrite it.
			if (!done && ret != null)
			{
				returnValue = ret;
				done = true;
			}
		}

		private IEnumerator WaitUntilDoneEnumerator()
		{
			while (!done)
			{
				yield return null;
			}
		}
	}

	public interface IModalPopup
	{
		int Id { get; }

		bool Draw(bool enabled);
	}

	public delegate bool ModalPopupDrawDelegate(int windowId, bool enabled);

	public delegate TReturn ModalPopupDrawDelegateWithReturn<TReturn>(int windowId, bool enabled) where TReturn : class;

	public event EventHandler<ModalPopupActiveChangedArgs> ModalPopupActiveChanged;

	private CoroutineManager coroutineManager;
	private int baseWindowId;
	private List<IModalPopup> activePopups = new List<IModalPopup>();

	public ModalPopupManager(CoroutineManager coroutineManager, int baseWindowId)
	{
		this.coroutineManager = coroutineManager;
		this.baseWindowId = baseWindowId;
	}

	public ModalPopupCoroutine CreateModalPopup(Vector2 dimensions, ModalPopupDrawDelegate drawDelegate, string text, params GUILayoutOption[] layoutOptions)
	{
		return CreateModalPopup(dimensions, drawDelegate, new GUIContent(text), null, layoutOptions);
	}

	public ModalPopupCoroutine CreateModalPopup(Vector2 dimensions, ModalPopupDrawDelegate drawDelegate, GUIContent content, GUIStyle style, params GUILayoutOption[] layoutOptions)
	{
		// Adapts a bool delegate: true becomes a fresh non-null object, which WindowFunction
		// treats as completion.
		ModalPopupDrawDelegateWithReturn<object> drawDelegateWithReturn = (int windowId, bool enabled) =>
			drawDelegate(windowId, enabled) ? new object() : null;
		return new ModalPopupCoroutine(CreateModalPopupWithReturn(dimensions, drawDelegateWithReturn, content, style, layoutOptions));
	}

	public ModalPopupCoroutineWithReturn<TReturn> CreateModalPopupWithReturn<TReturn>(Vector2 dimensions, ModalPopupDrawDelegateWithReturn<TReturn> drawDelegate, string text, params GUILayoutOption[] layoutOptions) where TReturn : class
	{
		return CreateModalPopupWithReturn(dimensions, drawDelegate, new GUIContent(text), null, layoutOptions);
	}

	public ModalPopupCoroutineWithReturn<TReturn> CreateModalPopupWithReturn<TReturn>(Vector2 dimensions, ModalPopupDrawDelegateWithReturn<TReturn> drawDelegate, GUIContent content, GUIStyle style, params GUILayoutOption[] layoutOptions) where TReturn : class
	{
		int windowId = GetNextModalPopupWindowId();
		var modalPopup = new ModalPopup<TReturn>(coroutineManager, windowId, dimensions, drawDelegate, content, style, layoutOptions);
		AddModalPopup(modalPopup);

		return new ModalPopupCoroutineWithReturn<TReturn>(modalPopup);
	}

    public void Draw()
    {
		if (activePopups.Count == 0)
		{
			return;
		}

		var donePopupIndices = new List<int>();
        int topPopupIdx = activePopups.Count - 1;
		using (new UnityGuiEnabledSaver())
		{
			// Popups below the top are drawn disabled and brought to the front in list order. The
			// top popup is brought forward last, so it ends up frontmost.
			for (int i = 0; i < topPopupIdx; i++)
			{
				GUI.enabled = false;
				if (activePopups[i].Draw(false))
				{
					donePopupIndices.Add(i);
				}
				GUI.BringWindowToFront(activePopups[i].Id);
			}

			GUI.enabled = true;
			if (activePopups[topPopupIdx].Draw(true))
			{
				donePopupIndices.Add(topPopupIdx);
			}
			GUI.BringWindowToFront(activePopups[topPopupIdx].Id);
		}

		// Removing from the highest index down keeps the earlier indices valid. For example, done
		// indices [0, 2] remove 2 first and then 0.
		for (int i = donePopupIndices.Count - 1; i >= 0; i--)
		{
			RemoveModalPopup(donePopupIndices[i]);
		}
	}

	/// <summary>
	/// Returns one past the highest active id. With base 100 and active ids 100 and 101, the next
	/// id is 102; once all popups close, numbering restarts at 100.
	/// </summary>
	private int GetNextModalPopupWindowId()
	{
		if (activePopups.Count == 0)
		{
			return baseWindowId;
		}

		int maxId = baseWindowId;
		foreach (IModalPopup popup in activePopups)
		{
			if (popup.Id > maxId)
			{
				maxId = popup.Id;
			}
		}

		return (maxId + 1);
	}

	private void AddModalPopup(IModalPopup modalPopup)
	{
		// Raised only on the empty-to-non-empty transition. It fires after the add, so the args
		// report true.
		bool raiseActiveChangedEvent = (activePopups.Count == 0);

		activePopups.Add(modalPopup);

		if (raiseActiveChangedEvent)
		{
			RaiseModalPopupActiveChangedEvent();
		}
	}

	private void RemoveModalPopup(int modalPopupIdx)
	{
		activePopups.RemoveAt(modalPopupIdx);

		// Raised only when the last popup closes; the args then report false.
		if (activePopups.Count == 0)
		{
			RaiseModalPopupActiveChangedEvent();
		}
	}

	private void RaiseModalPopupActiveChangedEvent()
	{
		bool modalPopupActive = (activePopups.Count > 0);
		if (ModalPopupActiveChanged != null)
		{
			ModalPopupActiveChanged(this, new ModalPopupActiveChangedArgs(modalPopupActive));
		}
	}
}
