// Stand-in of the page-curl effect component. No curl is drawn: a turn (back to the previous page, or
// right to the next) runs for `duration` seconds, calls the half-way callback at its middle, and
// clears its flag at the end. A turn started while the page to turn to is still loading holds at its
// start until postRender reports the page ready.
using UnityEngine;

public class PageCurl : MonoBehaviour
{
	public class CurlRenderer
	{
		public delegate void PageFlipHalfCallback();
	}

	public float duration = 1.75f;
	public bool fitScreenHeight = true;
	/// <summary>True while a turn back to the previous page runs.</summary>
	public bool back;
	/// <summary>True while a turn to the next page runs.</summary>
	public bool right;
	/// <summary>Set when a turn starts; the caller clears it once it shows the new page itself.</summary>
	public bool shouldDisplay;

	/// <summary>The pages the curl would draw.</summary>
	Texture m_fromTexture, m_toTexture;
	CurlRenderer.PageFlipHalfCallback m_halfCallback;
	float m_progress;
	bool m_halfReached;
	bool m_waitingForPage;

	/// <summary>Resets the turn state; the duration and fit setting are kept.</summary>
	public void Initialize()
	{
		back = right = false;
		m_progress = 0f;
		m_halfReached = false;
		m_waitingForPage = false;
	}

	public void setPageFlipHalfCallback(CurlRenderer.PageFlipHalfCallback callback) { m_halfCallback = callback; }

	public void setFromTexture(Texture texture, int pageIndex, int phaseIndex)
	{
		m_fromTexture = texture;
	}

	public void setToTexture(Texture texture, int pageIndex, int phaseIndex)
	{
		m_toTexture = texture;
	}

	public void setForward(Texture from, Texture to)
	{
		m_fromTexture = from;
		m_toTexture = to;
		StartTurn(false, false);
	}

	public void setBack(Texture from, Texture to)
	{
		m_fromTexture = from;
		m_toTexture = to;
		StartTurn(true, false);
	}

	public void setForward(bool waitForPage) { StartTurn(false, waitForPage); }

	public void setBack(bool waitForPage) { StartTurn(true, waitForPage); }

	void StartTurn(bool toBack, bool waitForPage)
	{
		back = toBack;
		right = !toBack;
		shouldDisplay = true;
		m_progress = 0f;
		m_halfReached = false;
		m_waitingForPage = waitForPage;
	}

	/// <summary>Called after the camera renders; a held turn goes on once the page is ready.</summary>
	public void postRender(bool pageReady)
	{
		if (pageReady)
			m_waitingForPage = false;
	}

	void Update()
	{
		if (!(back || right) || m_waitingForPage)
			return;
		m_progress += duration > 0f ? Time.deltaTime / duration : 1f;
		if (!m_halfReached && m_progress >= 0.5f)
		{
			m_halfReached = true;
			if (m_halfCallback != null)
				m_halfCallback();
		}
		if (m_progress >= 1f)
			back = right = false;
	}
}

/// <summary>The page editor's curl: the same turn as the reader's.</summary>
public class EditorPageCurl : PageCurl
{
}
