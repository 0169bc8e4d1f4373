using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
    public interface IAudioPanel
    {
        /// <summary>
        /// Callback for when the children has recorded their voice... 
        /// 
        /// The Audio panel should have an Array of CalmeniaCaptureAudio panels
        /// </summary>
        void OnRecordingDone();

        /// <summary>
        /// Callers should check IsAudioAvaiable before they rely on the path from getAudioPath.
        /// </summary>
        void OnDeleteRequest();
        bool IsAudioAvaiable();
        string getAudioPath();
    }
}
