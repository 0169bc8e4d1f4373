/*
 * Wraps an Android Java image-picker object through Unity's JNI bridge. The Java object is created
 * on first use by CanUseCamera, SetListener and ShowImagePicker, and it is handed the current
 * Unity activity. GetImagePath, SetPickerType, SetMediaType and SetImagePickerRect instead do
 * nothing, or return null, until that object exists.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class AUImagePicker
	{
		/// <summary>
		/// Values are passed to Java as their integer values, so member order matters.
		/// </summary>
		public enum ImagePickerType : int
		{
			ImagePickerTypeCameraRoll = 0,
			ImagePickerTypePhotoLibrary,
			ImagePickerTypeCameraFront,
			ImagePickerTypeCameraBack
		};
	
		public enum ImagePickerMediaType : int
		{
			MediaTypeImage = 0,
			MediaTypeVideo
		};
		
		private bool _hasObj = false;
		private AndroidJavaObject _captureObject;
		
		public AUImagePicker()
		{
		}

		public bool CanUseCamera()
		{
			if(!_hasObj)
				CreateImagePicker(string.Empty);
			return _captureObject.Call<bool>("CanUseCamera");
		}
		
		public void CreateImagePicker(string listener)
		{
			// Calling again replaces any existing Java object.
			if(_hasObj)
				DeleteImagePicker();
			
			_captureObject = new AndroidJavaObject("com.calmenia.bookengine.born.BrimeNiaImagePicker");
			AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
			_captureObject.Call("setActivity", activity);
			
			// A null or empty listener leaves the listener unset.
			if(listener != null && !listener.Equals(string.Empty))
				_captureObject.Call("setListener", listener);
			
			_hasObj = true;
		}
		
		public void DeleteImagePicker()
		{
			if(!_hasObj)
				return;
			
			// Only the C# reference is dropped; nothing is called on the Java side.
			_captureObject = null;
			_hasObj = false;
		}
		
		public void SetListener(string listener)
		{
			if(!_hasObj)
				CreateImagePicker(string.Empty);
			_captureObject.Call("setListener", listener);
		}
		
		public void ShowImagePicker(string user_data_path, string image_folder_name)
		{
			if(!_hasObj)
				CreateImagePicker(string.Empty);
			_captureObject.Call("ShowImagePicker", user_data_path, image_folder_name);
		}
		
		public string GetImagePath()
		{
			// Returns null before any picker exists rather than creating one.
			if(!_hasObj)
				return null;
			return _captureObject.Call<string>("GetImagePath");
		}
		
		public void SetPickerType(ImagePickerType image_picker_type)
		{
			if(!_hasObj)
				return;
			_captureObject.Call("SetPickerType", (int)image_picker_type);
		}
		
		public void SetMediaType(ImagePickerMediaType media_type)
		{
			if(!_hasObj)
				return;
			_captureObject.Call("SetMediaType", (int)media_type);
		}
		
		public void SetImagePickerRect(Rect r)
		{
			// Has no effect on any path.
			if(!_hasObj)
				return;
			// cannot be called in Android.
		}


		
	}
	
	
}
