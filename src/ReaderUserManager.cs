using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps the reader's user account and its server session: an anonymous account is created when
/// there is none, and registering, logging in, password changes and resets go through here. Logging
/// in to another account switches user, which resets the reader data (as a reader data reset does)
/// for the new account. While a switch runs, validateUserSession reports false.
/// </summary>
public partial class ReaderUserManager
{
	private ReaderMain readerMain;
	private CoroutineManager coroutineManager;
	private ReaderData readerData;
	private ModalPopupManager popupManager;

	private bool switchingUser = false;
	private ImprovedCoroutine createAnonymousUserCoroutine = null;

	public ReaderUserManager(ReaderMain readerMain, CoroutineManager coroutineManager, ReaderData readerData, ModalPopupManager popupManager)
	{
		this.readerMain = readerMain;
		this.coroutineManager = coroutineManager;
		this.readerData = readerData;
		this.popupManager = popupManager;
	}

	/// <summary>
	/// Makes sure there is a session for server calls: the saved one, or a new anonymous account's
	/// when there is none. Returns false when the user is being switched, so callers drop work
	/// that was meant for the previous user.
	/// </summary>
	public ImprovedCoroutineWithReturn<bool> validateUserSession()
	{
		return coroutineManager.StartImprovedCoroutineWithReturn<bool>(validateUserSessionEnumerator());
	}

	private IEnumerator validateUserSessionEnumerator()
	{
		if (!switchingUser) {
			if (readerData.user.sessionId == null) {
				if (createAnonymousUserCoroutine == null) {
					createAnonymousUserCoroutine = coroutineManager.StartImprovedCoroutine(createAnonymousUserEnumerator());
				}
				ImprovedCoroutine coroutine = createAnonymousUserCoroutine;
				yield return coroutine.UnityCoroutine;
				createAnonymousUserCoroutine = null;
				coroutine.CheckForException();
			} else {
				readerData.ServerApiCallManager.SessionId = readerData.user.sessionId;
			}
		}
		yield return !switchingUser;
	}

	/// <summary>
	/// Replaces the user with a new anonymous account. The reader data is not touched; a factory
	/// reset clears it before calling this.
	/// </summary>
	public ImprovedCoroutine resetUser()
	{
		return coroutineManager.StartImprovedCoroutine(createAnonymousUserEnumerator());
	}

	private IEnumerator createAnonymousUserEnumerator()
	{
		var apiCall = readerData.ServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return apiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue retVal = apiCall.GetReturnValue();
		setUser(retVal.userUuid, retVal.sessionId, null, UserType.ANONYMOUS);
	}

	/// <summary>
	/// Upgrades the current anonymous account to one that logs in with the email address and
	/// password; the account and its purchases stay the same.
	/// </summary>
	public ImprovedCoroutine registerUser(string emailAddress, string password)
	{
		return coroutineManager.StartImprovedCoroutine(registerUserEnumerator(emailAddress, password));
	}

	private IEnumerator registerUserEnumerator(string emailAddress, string password)
	{
		ImprovedCoroutineWithReturn<bool> validateCoroutine = validateUserSession();
		yield return validateCoroutine.UnityCoroutine;
		validateCoroutine.GetReturnValue();

		var apiCall = readerData.ServerApiCallManager.UpgradeAnonToLoginUser(emailAddress, password);
		yield return apiCall.LaunchAsCoroutine();
		ReaderServerApiUpgradeAnonToLoginUserReturnValue retVal = apiCall.GetReturnValue();
		setUser(retVal.userUuid, retVal.sessionId, emailAddress, UserType.NOT_ANONYMOUS);
	}

	/// <summary>
	/// Logs in to an existing account. When that is another account than the current one, the
	/// downloads and reader data of the previous user are dropped and synchronized again.
	/// </summary>
	public ImprovedCoroutine loginUser(string emailAddress, string password)
	{
		return coroutineManager.StartImprovedCoroutine(loginUserEnumerator(emailAddress, password));
	}

	private IEnumerator loginUserEnumerator(string emailAddress, string password)
	{
		ImprovedCoroutineWithReturn<bool> validateCoroutine = validateUserSession();
		yield return validateCoroutine.UnityCoroutine;
		validateCoroutine.GetReturnValue();

		var apiCall = readerData.ServerApiCallManager.AuthenticateWithEmail(emailAddress, password);
		yield return apiCall.LaunchAsCoroutine();
		ReaderServerApiAuthenticateWithEmailReturnValue retVal = apiCall.GetReturnValue();

		bool userChanged = (retVal.userUuid != readerData.user.userId);
		switchingUser = userChanged;
		try {
			setUser(retVal.userUuid, retVal.sessionId, emailAddress, UserType.NOT_ANONYMOUS);
			if (userChanged) {
				ImprovedCoroutine resetCoroutine = readerMain.ReaderDataReset();
				yield return resetCoroutine.UnityCoroutine;
				resetCoroutine.CheckForException();
			}
		} finally {
			switchingUser = false;
		}
	}

	public ImprovedCoroutine changePassword(string originalPassword, string newPassword)
	{
		return coroutineManager.StartImprovedCoroutine(changePasswordEnumerator(originalPassword, newPassword));
	}

	private IEnumerator changePasswordEnumerator(string originalPassword, string newPassword)
	{
		var apiCall = readerData.ServerApiCallManager.ChangeUserPassword(readerData.user.userEmailAddress, originalPassword, newPassword);
		yield return apiCall.LaunchAsCoroutine();
		ReaderServerApiChangeUserPasswordReturnValue retVal = apiCall.GetReturnValue();
		setUser(retVal.userUuid, retVal.sessionId, readerData.user.userEmailAddress, readerData.user.userType);
	}

	/// <summary>
	/// Asks the server to reset the password of the account with this email address.
	/// </summary>
	public ImprovedCoroutine resetPassword(string emailAddress)
	{
		return coroutineManager.StartImprovedCoroutine(resetPasswordEnumerator(emailAddress));
	}

	private IEnumerator resetPasswordEnumerator(string emailAddress)
	{
		var apiCall = readerData.ServerApiCallManager.ResetUserPassword(emailAddress);
		yield return apiCall.LaunchAsCoroutine();
		apiCall.GetReturnValue();
	}

	private void setUser(string userId, string sessionId, string emailAddress, UserType userType)
	{
		readerData.user.userId = userId;
		readerData.user.sessionId = sessionId;
		readerData.user.userEmailAddress = emailAddress;
		readerData.user.userType = userType;
		readerData.user.lastAccessedTime = DateTime.UtcNow;
		readerData.ServerApiCallManager.SessionId = sessionId;

		readerData.readerDataChangedNotification.sendUserInfoChangedNotification(userId, emailAddress, sessionId);
		readerData.writeDataToFile();
	}
}
