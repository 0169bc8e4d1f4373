namespace Calmenia.BookEngine.CrazyHairDay
{
	using UnityEngine;
	
	public class AUImagePicker {
		
		/// <summary>
		/// The position of each member is sent to the native picker as an int by SetPickerType, so
		/// reordering or inserting members changes what it receives (CameraRoll is 0, CameraBack is
		/// 3).
		/// </summary>
		public enum ImagePickerType {
			ImagePickerTypeCameraRoll,
			ImagePickerTypePhotoLibrary,
			ImagePickerTypeCameraFront,
			ImagePickerTypeCameraBack,
		};
		
		/// <summary>
		/// Sent as an int by SetMediaType, so MediaTypeImage is 0 and MediaTypeVideo is 1.
		/// </summary>
		public enum ImagePickerMediaType {
			MediaTypeImage, 
			MediaTypeVideo
		};
		
		private bool _hasObj;
		
		AndroidJavaObject _captureObject;

		
		public AUImagePicker()
		{
		}
		
		// Check to see whether a camera is present
		public bool CanUseCamera()
		{
			if (!this._hasObj) {
				// ...create object
				CreateImagePicker(string.Empty);
			}
			
			return this._captureObject.Call<bool>("CanUseCamera");
		}
		
		// Create the native Android image picker and attach it to the current activity.
		public void CreateImagePicker(string listener)
		{
			// Recreating replaces the old picker, so its listener, picker type and media type must
			// be set again.
			if (this._hasObj) {
				DeleteImagePicker();
			}
			
			_captureObject = new AndroidJavaObject("com.calmenia.bookengine.crazyhairday.DalviZaCrazyHairDayImagePicker");
			
			AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject actObj = actClass.GetStatic<AndroidJavaObject>("currentActivity");
			
			_captureObject.Call("setActivity", actObj);
			
			// A null or empty listener leaves none set, which lazy creation elsewhere relies on.
			if (listener != null && !listener.Equals(string.Empty)) {
				_captureObject.Call("setListener", listener);
			}
			
			this._hasObj = true;
		}
		
		// Release the native image picker
		public void DeleteImagePicker()
		{
			if (!this._hasObj) {
				return;
			}
			
			this._captureObject = null;
			
			this._hasObj = false;
		}
		
		public void SetListener(string listener)
		{
			if (!this._hasObj) {
				// ...create object
				CreateImagePicker(string.Empty);
			}
			
			this._captureObject.Call("setListener", listener);
		}
		
		// Show the image picker. We need the path where we will be storing the new image, and the folder it will be stored in.
		// This user_data_path is the absolute path to where user data will be stored in the devices filesystem
		// The image_folder_name is the name of the folder the image will be saved to
		public void ShowImagePicker(string user_data_path, string image_folder_name)
		{
			if (!this._hasObj) {
				// ...create object
				CreateImagePicker(string.Empty);
			}
			
			this._captureObject.Call("ShowImagePicker", user_data_path, image_folder_name);
		}
		
		public string GetImagePath()
		{
			// This does not create a picker, so it returns null until one exists.
			if (!this._hasObj) {
				return null;
			}
			
			return this._captureObject.Call<string>("GetImagePath");
		}

		public void SetPickerType(ImagePickerType image_picker_type)
		{
			// Settings made before a picker exists are dropped, not stored.
			if (!this._hasObj) {
				return;
			}

			this._captureObject.Call("SetPickerType", (int)image_picker_type);
		}
		
		public void SetMediaType(ImagePickerMediaType media_type)
		{
			if (!this._hasObj) {
				return;
			}
			
			this._captureObject.Call("SetMediaType", (int)media_type);
		}
		
		public void SetImagePickerRect(Rect r)
		{
			if (!this._hasObj) {
				return;
			}
		}

		public void SetMaxSize(float size)
		{
			if (!this._hasObj) {
				return;
			}
		}
	}
}
