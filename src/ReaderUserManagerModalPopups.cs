using System.Collections;
using UnityEngine;

/// <summary>
/// The account forms of the in-Unity store. Each shows its modal popup, which makes the server call
/// and fills in readerData.user itself; once it closes successfully the user is saved and announced
/// as setUser does, and a login to another account drops the previous user's data (unless
/// keepReaderData is set), as the login by email address does.
/// </summary>
public partial class ReaderUserManager
{
	public ImprovedCoroutine registerUser()
	{
		return coroutineManager.StartImprovedCoroutine(registerUserPopupEnumerator());
	}

	private IEnumerator registerUserPopupEnumerator()
	{
		ModalUserRegisterPopup popup = new ModalUserRegisterPopup(readerMain, popupManager, coroutineManager, readerData);
		yield return popup.UnityCoroutine;
		if (popup.GetUserRegisterResult() == ModalUserRegisterPopup.UserRegisterResult.SUCCESSFUL) {
			saveUserFromPopup();
		}
	}

	public ImprovedCoroutine loginUser(bool keepReaderData)
	{
		return coroutineManager.StartImprovedCoroutine(loginUserPopupEnumerator(keepReaderData));
	}

	private IEnumerator loginUserPopupEnumerator(bool keepReaderData)
	{
		string previousUserId = readerData.user.userId;
		ModalUserLoginPopup popup = new ModalUserLoginPopup(readerMain, popupManager, coroutineManager, readerData);
		yield return popup.UnityCoroutine;
		if (popup.GetUserLoginResult() == ModalUserLoginPopup.UserLoginResult.SUCCESSFUL) {
			ImprovedCoroutine switchCoroutine = coroutineManager.StartImprovedCoroutine(switchUserAfterPopupEnumerator(previousUserId, keepReaderData));
			yield return switchCoroutine.UnityCoroutine;
			switchCoroutine.CheckForException();
		}
	}

	public ImprovedCoroutine changePassword()
	{
		return coroutineManager.StartImprovedCoroutine(changePasswordPopupEnumerator());
	}

	private IEnumerator changePasswordPopupEnumerator()
	{
		ModalUserChangePassword popup = new ModalUserChangePassword(readerMain, popupManager, coroutineManager, readerData);
		yield return popup.UnityCoroutine;
		popup.GetUserChangePasswordResult();
	}

	/// <summary>
	/// Asks an anonymous user to register or log in before a purchase; true when the user did.
	/// </summary>
	public ImprovedCoroutineWithReturn<bool> registerLoginUser()
	{
		return coroutineManager.StartImprovedCoroutineWithReturn<bool>(registerLoginUserPopupEnumerator());
	}

	private IEnumerator registerLoginUserPopupEnumerator()
	{
		string previousUserId = readerData.user.userId;
		ModalUserRegisterLoginPopup popup = new ModalUserRegisterLoginPopup(readerMain, popupManager, coroutineManager, readerData);
		yield return popup.UnityCoroutine;
		bool successful = (popup.GetUserRegisterLoginResult() == ModalUserRegisterLoginPopup.UserRegisterLoginResult.SUCCESSFUL);
		if (successful) {
			ImprovedCoroutine switchCoroutine = coroutineManager.StartImprovedCoroutine(switchUserAfterPopupEnumerator(previousUserId, false));
			yield return switchCoroutine.UnityCoroutine;
			switchCoroutine.CheckForException();
		}
		yield return successful;
	}

	private IEnumerator switchUserAfterPopupEnumerator(string previousUserId, bool keepReaderData)
	{
		saveUserFromPopup();
		if (!keepReaderData && readerData.user.userId != previousUserId) {
			switchingUser = true;
			try {
				ImprovedCoroutine resetCoroutine = readerMain.ReaderDataReset();
				yield return resetCoroutine.UnityCoroutine;
				resetCoroutine.CheckForException();
			} finally {
				switchingUser = false;
			}
		}
	}

	private void saveUserFromPopup()
	{
		setUser(readerData.user.userId, readerData.user.sessionId, readerData.user.userEmailAddress, readerData.user.userType);
	}
}
