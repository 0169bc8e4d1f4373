/*
 * Holds a hotspot's colour and audio path as plain strings.
 */
using UnityEngine;
namespace Calmenia.BookEngine.QuickBook {
public class HotSpotInfo {

	public string mColor;
	public string mAudioPath;
}
}
