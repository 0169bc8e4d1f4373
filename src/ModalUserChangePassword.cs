/*
 * Shows a modal change-password form with original, new and confirm fields. Pressing OK validates
 * the new password locally, then starts a detached server call. That coroutine sets
 * isChangePasswordSuccessful or an error message and clears isConnectingToServer, and the form is
 * greyed out while that flag is set. The popup ends when DrawWindow returns SUCCESSFUL after the
 * call succeeds, or CANCEL when Cancel is pressed. Callers read the result with
 * GetUserChangePasswordResult after yielding on UnityCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class ModalUserChangePassword
{
    public enum UserChangePasswordResult
    {
        SUCCESSFUL,
        CANCEL,
    };

   
    private ReaderMain readerMain;
    
    /// <summary>
    /// Shown under the fields. It is set by local validation or the server call and cleared when a
    /// request is sent.
    /// </summary>
    private string errorMessage = string.Empty;

    private string originalPassword = string.Empty;
    private string newPassword = string.Empty;
    private string confirmPassword = string.Empty;


    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;

    /// <summary>
    /// Set when a request starts and cleared in the coroutine's finally block, whatever the
    /// outcome.
    /// </summary>
    private bool isConnectingToServer;
    /// <summary>
    /// Set only by a successful server call; the next draw then ends the popup with SUCCESSFUL.
    /// </summary>
    private bool isChangePasswordSuccessful;

    private CoroutineManager coroutineManager;
    private ReaderData readerData;

	public ModalUserChangePassword(ReaderMain readerMain, ModalPopupManager popupManager, CoroutineManager coroutineManager, ReaderData readerData)
	{
		this.readerMain = readerMain;
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;

		internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(new Vector2(500, 250), DrawWindow, "Change Password");
	}

	public Coroutine UnityCoroutine
	{
		get { return internalCoroutine.UnityCoroutine; }
	}

    public UserChangePasswordResult GetUserChangePasswordResult()
    {
        // Boxed result from DrawWindow; null means the popup hasn't finished.
        object objResult = internalCoroutine.GetReturnValue();
        if (objResult == null)
        {
            throw new InvalidOperationException("No user change password result available for user change password popup");
        }
        return (UserChangePasswordResult)objResult;
    }

	private object DrawWindow(int windowId, bool enabled)
	{
        // GUI.enabled is cleared below while a request runs, and the saver brackets the whole
        // form, including the early return.
        using (new UnityGuiEnabledSaver())
        {
            if (isChangePasswordSuccessful)
            {
                return UserChangePasswordResult.SUCCESSFUL;
            }

            if (isConnectingToServer)
            {
                // Grey out the user interface if we're in the middle of an async operation
                GUI.enabled = false;
            }

            UserChangePasswordResult? changePasswordResult = null;
            
           
            GUILayout.BeginVertical();
            GUILayout.Label("Please enter the following information for changing the password");

            GUILayout.BeginHorizontal();
            GUILayout.Label("Original Password:");
            GUILayout.FlexibleSpace();
            // Each field is capped at 50 characters and masked with '*'.
            originalPassword = GUILayout.PasswordField(originalPassword, '*', 50, GUILayout.Width(200));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("New Password:");
            GUILayout.FlexibleSpace();
            newPassword = GUILayout.PasswordField(newPassword, '*', 50, GUILayout.Width(200));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Confirm Password:");
            GUILayout.FlexibleSpace();
            confirmPassword = GUILayout.PasswordField(confirmPassword, '*', 50, GUILayout.Width(200));
            GUILayout.EndHorizontal();
          
            
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(errorMessage);            
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
                       
            
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("OK"))
            {
                string errorString = null;

                // Checks run in order: strength first, then whether the confirmation matches. A
                // request is sent only when both pass, so one message shows at a time.
                bool isPasswordValid = UserRegistrationFormLogic.CheckPasswordStrength(newPassword, out errorString);
                if (isPasswordValid == false)
                {
                    this.errorMessage = errorString;                                        
                }                
                else if (newPassword != confirmPassword)
                {
                    this.errorMessage = "Password does not match";
                    
                }
                else
                {
                    this.errorMessage = string.Empty;
                    // Set before the coroutine starts so the next frame already draws the form
                    // disabled.
                    isConnectingToServer = true;
                    readerMain.readerUiExceptionHandler.HandleExceptions(userChangePasswordEnumerator(), "resetting password").Detach();                                        
                }
                
            }
            if (GUILayout.Button("Cancel"))
            {
                // Cancel doesn't respond while a request runs because the form is disabled then.
                // Otherwise the popup ends with CANCEL on this draw.
                changePasswordResult = UserChangePasswordResult.CANCEL;
            }
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();

            if (changePasswordResult != null)
            {
                return changePasswordResult.Value;
            }

            return null;
        }
	}

    private IEnumerator userChangePasswordEnumerator()
    {

        // Sends the user's stored email with the original and new passwords, then waits for the
        // call to finish.
        var changePasswordCall = readerData.ServerApiCallManager.ChangeUserPassword(readerData.user.userEmailAddress, this.originalPassword, this.newPassword);
        yield return changePasswordCall.LaunchAsCoroutine();
        ReaderServerApiChangeUserPasswordReturnValue ret = new ReaderServerApiChangeUserPasswordReturnValue();

        try
        {
            // GetReturnValue throws on a server error, so reaching the next line means the change
            // succeeded.
            ret = changePasswordCall.GetReturnValue();
            isChangePasswordSuccessful = true;
            yield break;


        }
        catch (ReaderServerApiErrorException e)
        {
            
            // An invalid original password is shown in the form so the user can retry. Any other
            // error goes to the UI exception handler the coroutine was launched with.
            if (e.ErrorCode == EnumTypes.ServerAPIError.INVALID_PASSWORD)
            {
                this.errorMessage = "Original password is not valid";
            }
            else
            {               
                throw e;
            }

            yield break;
        }
        finally
        {
            isConnectingToServer = false;
        }
        
        
    }

}
