using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay {
public static class AUCameraUtils {
	/// <summary>
	/// aspect is width over height; returns the largest centered rect of that aspect inside the
	/// screen.
	/// </summary>
	public static Rect ComputePixelRect(float aspect) {
		float screenAspect = (float) Screen.width / (float) Screen.height;

		float viewportWidthInPixel = 0, viewportHeightInPixel = 0;

		// e.g. 1136x640 screen with aspect 4/3: height 640, width about 853, x offset about 141,
		// giving pillarbox bars.
		if(screenAspect > aspect) { // viewport height is Screen.height -> viewport width is viewport height * aspect
			viewportHeightInPixel = Screen.height;
			viewportWidthInPixel = viewportHeightInPixel * aspect;
		}
		else { // viewport width is Screen.width -> viewport height is viewport width / aspect
			viewportWidthInPixel = Screen.width;
			viewportHeightInPixel = viewportWidthInPixel / aspect; 
		}

		return new Rect((Screen.width - viewportWidthInPixel) / 2, (Screen.height - viewportHeightInPixel) / 2, viewportWidthInPixel, viewportHeightInPixel);
	}
}
}
