/*
 * Shows a modal form that asks for an email address and sends a password reset request for it.
 * DrawWindow and userResetPasswordEnumerator share two flags. isConnectingToServer disables the
 * form while the request is out, and isResetPasswordSuccessful makes the next pass return
 * SUCCESSFUL. Cancel returns CANCEL. The login popups open this one from Forgot Password, wait on
 * UnityCoroutine and then read GetUserResetPasswordResult.
 */
using System.Collections;

using UnityEngine;

public class ModalUserResetPassword
{
    public enum UserResetPasswordResult
    {
        SUCCESSFUL,
        CANCEL,
    };
    
    ReaderMain readerMain;
    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;
    /// <summary>
    /// Raised on a valid Submit and cleared in the coroutine's finally block; while it is set, the
    /// field and both buttons are disabled.
    /// </summary>
    bool isConnectingToServer;
    /// <summary>
    /// Set only when the server accepts the reset request; the next DrawWindow pass then returns
    /// SUCCESSFUL.
    /// </summary>
    bool isResetPasswordSuccessful;
    private CoroutineManager coroutineManager;
    ReaderData readerData;
    
    public ModalUserResetPassword(ReaderMain readerMain, ModalPopupManager popupManager, CoroutineManager coroutineManager, ReaderData readerData)
    {
        this.readerMain = readerMain;
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;

        this.internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(
            new Vector2(500f, 200f),
            DrawWindow,
            "Reset Password");
    }

    public Coroutine UnityCoroutine {
        get { return internalCoroutine.UnityCoroutine; }
    }

    /// <summary>
    /// Throws InvalidOperationException when the popup's return value is null, which DrawWindow
    /// returns on every undecided pass; otherwise unboxes the enum.
    /// </summary>
    public UserResetPasswordResult GetUserResetPasswordResult()
    {
        object delegateReturn = this.internalCoroutine.GetReturnValue();
        if (delegateReturn == null)
        {
            throw new System.InvalidOperationException("No user reset password result available for user reset password popup");
        }

        return (ModalUserResetPassword.UserResetPasswordResult)delegateReturn;
    }

    string errorMessage = string.Empty;
    string emailAddress = string.Empty;

    /// <summary>
    /// Checks the success flag before drawing, so an accepted request closes the popup on the pass
    /// after the coroutine sets it. Returns null unless Cancel was pressed this pass.
    /// </summary>
    object DrawWindow(int windowId, bool enabled)
    {
        using (UnityGuiEnabledSaver enabledSaver = new UnityGuiEnabledSaver()) {

            if (this.isResetPasswordSuccessful) {
                return ModalUserResetPassword.UserResetPasswordResult.SUCCESSFUL;
            }
            
            if (this.isConnectingToServer) {
                GUI.enabled = false;
            }
            
            ModalUserResetPassword.UserResetPasswordResult? result = null;
            
            GUILayout.BeginVertical();

                GUILayout.Label("Please enter the email address associated with your account");
            
                GUILayout.BeginHorizontal();
                    GUILayout.Label("Email:");
                    GUILayout.FlexibleSpace();
                    this.emailAddress = GUILayout.TextField(this.emailAddress, 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(this.errorMessage);
                    GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if (GUILayout.Button("Submit")) {
                        // Only an empty email is rejected locally; any other text, at most 50
                        // characters from the field cap, goes to the server as typed.
                        if (this.emailAddress == string.Empty) {
                            this.errorMessage = "Email address can not be empty";
                        } else {
                            this.errorMessage = string.Empty;
                            // The flag is raised before the coroutine starts, so the next pass is
                            // already disabled; Detach lets this pass return without waiting.
                            this.isConnectingToServer = true;
                            this.readerMain.readerUiExceptionHandler.HandleExceptions(this.userResetPasswordEnumerator(), "logging in to the user account").Detach();
                        }
                    }
                    if (GUILayout.Button("Cancel")) {
                        result = ModalUserResetPassword.UserResetPasswordResult.CANCEL;
                    }
                GUILayout.EndHorizontal();
            
            GUILayout.EndVertical();

            if (result.HasValue) {
                return result.Value;
            }
            
            return null;
            
        }
    }

    /// <summary>
    /// Calls ResetUserPassword. No session or user data is changed.
    /// </summary>
    IEnumerator userResetPasswordEnumerator()
    {
        ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiResetUserPasswordReturnValue> apiCall = this.readerData.ServerApiCallManager.ResetUserPassword(this.emailAddress);
        yield return apiCall.LaunchAsCoroutine();
        
        ReaderServerApiResetUserPasswordReturnValue retVal = new ReaderServerApiResetUserPasswordReturnValue();

        try
        {
            retVal = apiCall.GetReturnValue();
            this.isResetPasswordSuccessful = true;
        }
        catch (ReaderServerApiErrorException e)
        {
            // Only an invalid email becomes a form message, and the user can correct it and submit
            // again; every other server error is rethrown to the wrapping handler.
            if(e.ErrorCode == EnumTypes.ServerAPIError.INVALID_EMAIL_ADDRESS)
            {
                this.errorMessage = "Invalid email address ";
            }
            else
            {
                throw e;
            }
        }
        finally 
        {
            // Re-enables the form after GetReturnValue, whether the request succeeded, hit a
            // handled error or rethrew.
            this.isConnectingToServer = false;
        }
        yield break;
    }
}
