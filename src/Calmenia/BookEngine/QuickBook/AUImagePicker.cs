/*
 * Wraps an Android Java image picker object made through Unity's JNI bridge and forwards calls to
 * it by method name. CreateImagePicker builds the object and hands it the current Unity activity
 * and an optional listener. SetListener and ShowImagePicker create the object on demand, while
 * GetImagePath, SetPickerType and SetImagePickerRect do nothing when it does not exist.
 */
using System;
using UnityEngine;


namespace Calmenia.BookEngine.QuickBook
{
    public class AUImagePicker
    {
        /// <summary>
        /// Records whether _captureObject holds a Java object; the other methods check it before
        /// calling into Java.
        /// </summary>
        private bool _hasObj;
        private AndroidJavaObject _captureObject;

        /// <summary>
        /// Sent to Java as an int, so member order fixes the values 0 to 3.
        /// </summary>
        public enum ImagePickerType
        {
            ImagePickerTypeCameraRoll = 0,
            ImagePickerTypePhotoLibrary,
            ImagePickerTypeCameraFront,
            ImagePickerTypeCameraBack
        };

        public AUImagePicker()
        {
        }

        public void CreateImagePicker(string listener)
        {
            if (_hasObj)
            {
                // The previous object is dropped first, so one picker object is held at a time.
                DeleteImagePicker();
            }

            _captureObject = new AndroidJavaObject("com.calmenia.bookengine.quickbook.ImagePicker");

            AndroidJavaClass UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            AndroidJavaObject activity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            _captureObject.Call("setActivity", activity);

            // An empty listener is skipped; on-demand creation passes an empty one and sets the
            // listener separately.
            if (listener != null && !listener.Equals(string.Empty))
            {
                _captureObject.Call("setListener", listener);
            }

            _hasObj = true;
        }

        public void DeleteImagePicker()
        {
            if (!_hasObj)
            {
                return;
            }
            // Only the reference is dropped; nothing is called on the Java side.
            _captureObject = null;

            _hasObj = false;
        }

        public void SetListener(string listener)
        {
            if (!_hasObj)
            {
                CreateImagePicker(string.Empty);
            }
            _captureObject.Call("setListener", listener);
        }

        public void ShowImagePicker(string user_dir_path, string image_folder_name)
        {
            if (!_hasObj)
            {
                CreateImagePicker(string.Empty);
            }
            _captureObject.Call("ShowImagePicker", user_dir_path, image_folder_name);
        }

        public string GetImagePath()
        {
            if (!_hasObj)
            {
                // Returns null when no picker exists, rather than creating one.
                return null;
            }
            return _captureObject.Call<string>("GetImagePath");
        }

        public void SetPickerType(ImagePickerType image_picker_type)
        {
            if (!_hasObj)
            {
                return;
            }
            _captureObject.Call("SetPickerType", (int)(image_picker_type));
        }

        public void SetImagePickerRect(Rect r)
        {
            if (!_hasObj)
            {
                return;
            }
        }
    }
}
