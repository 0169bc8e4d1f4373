/*
 * Shows a modal email-and-password login form and reports whether the user logged in or backed
 * out. The constructor hands DrawWindow to the popup manager, and DrawWindow runs on every GUI
 * pass. On each pass it edits the fields and can start background coroutines. Those coroutines
 * report back to the form only through the bool fields and the error message. A finished login or
 * password reset is picked up on the next pass and returned as the result, which callers read with
 * GetUserLoginResult after waiting on UnityCoroutine, the same way resetPassword waits on the
 * reset popup.
 */
using System.Collections;

using UnityEngine;

public class ModalUserLoginPopup
{
    public enum UserLoginResult
    {
        SUCCESSFUL,
        CANCEL,
    };
    
    ReaderMain readerMain;
    private ModalPopupManager popupManager;
    /// <summary>
    /// Created once in the constructor; both UnityCoroutine and GetUserLoginResult forward to it.
    /// </summary>
    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;
    /// <summary>
    /// True from the Log In click until the login coroutine's finally block; while it is set,
    /// DrawWindow disables every control.
    /// </summary>
    bool isConnectingToServer;
    /// <summary>
    /// Set only by the login coroutine on success; the next DrawWindow call then returns SUCCESSFUL
    /// before drawing anything.
    /// </summary>
    bool isLoginSuccessful;
    /// <summary>
    /// True while the reset popup opened by Forgot Password is up, which keeps this form disabled;
    /// cleared when that popup ends with anything but SUCCESSFUL.
    /// </summary>
    bool isResetPassword;
    /// <summary>
    /// Set when the reset popup reports SUCCESSFUL; DrawWindow then ends this form with CANCEL, not
    /// SUCCESSFUL, because no login took place.
    /// </summary>
    bool isResetPasswordSuccessful;
    private CoroutineManager coroutineManager;
    ReaderData readerData;
    
    public ModalUserLoginPopup(ReaderMain readerMain, ModalPopupManager popupManager, CoroutineManager coroutineManager, ReaderData readerData)
    {
        this.readerMain = readerMain;
        this.popupManager = popupManager;
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;

        // DrawWindow is passed as the callback that draws the form and picks the result; the
        // object type lets it return null for no result yet, or a boxed UserLoginResult.
        this.internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(
            new Vector2(500f, 220f),
            DrawWindow,
            "Log In");
    }

    public Coroutine UnityCoroutine {
        get { return internalCoroutine.UnityCoroutine; }
    }

    /// <summary>
    /// Throws InvalidOperationException when the popup's return value is null, which is what
    /// DrawWindow returns on every pass with no choice made; otherwise unboxes the enum DrawWindow
    /// returned.
    /// </summary>
    public UserLoginResult GetUserLoginResult()
    {
        object delegateReturn = this.internalCoroutine.GetReturnValue();
        if (delegateReturn == null)
        {
            throw new System.InvalidOperationException("No user register result available for user register popup");
        }

        return (ModalUserLoginPopup.UserLoginResult)delegateReturn;
    }

    /// <summary>
    /// Form state kept across GUI passes; each call redraws the fields from these and writes the
    /// edited text back.
    /// </summary>
    string errorMessage = string.Empty;
    string emailAddress = string.Empty;
    string password = string.Empty;

    /// <summary>
    /// Order matters here. Finished flags are checked first, so a completed login or reset ends the
    /// popup without drawing. Busy flags are applied next and disable the controls. Only then is
    /// the layout built and a click handled. Returns null unless Cancel was pressed this pass or a
    /// flag finished the form.
    /// </summary>
    object DrawWindow(int windowId, bool enabled)
    {
        // The using block disposes the saver on every exit path, including the early returns
        // below.
        using (UnityGuiEnabledSaver enabledSaver = new UnityGuiEnabledSaver()) {

            if (this.isLoginSuccessful) {
                return ModalUserLoginPopup.UserLoginResult.SUCCESSFUL;
            }

            if (this.isResetPasswordSuccessful) {
                return ModalUserLoginPopup.UserLoginResult.CANCEL;
            }
            
            // Greys out the fields and all three buttons, so a second login or reset cannot start
            // while one is running.
            if (this.isConnectingToServer || this.isResetPassword) {
                GUI.enabled = false;
            }
            
            ModalUserLoginPopup.UserLoginResult? result = null;
            
            GUILayout.BeginVertical();
            
                GUILayout.Label(string.Empty);
                
                GUILayout.BeginHorizontal();
                    GUILayout.Label("Email:");
                    GUILayout.FlexibleSpace();
                    // Input is capped at 50 characters; the password field below has the same cap
                    // and masks each character with '*'.
                    this.emailAddress = GUILayout.TextField(this.emailAddress, 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();
                
                GUILayout.BeginHorizontal();
                    GUILayout.Label("Password:");
                    GUILayout.FlexibleSpace();
                    this.password = GUILayout.PasswordField(this.password, '*', 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();
                
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(this.errorMessage);
                    GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // The reset popup runs on its own coroutine; this form stays open but disabled
                // until that popup ends.
                if (GUILayout.Button("Forgot Password")) {
                    this.isResetPassword = true;
                    this.coroutineManager.StartCoroutine(this.resetPassword());
                }
                if (GUILayout.Button("Log In")) {
                    
                    // Only an empty email is rejected here; a blank password is still sent, and
                    // the server decides.
                    if (this.emailAddress == string.Empty) {
                        this.errorMessage = "Email address can not be empty";
                    } else {
                        this.errorMessage = string.Empty;
                        // start the log in process routine !!! 
                        this.isConnectingToServer = true;
                        // The flag is raised before the coroutine starts, so the very next pass is
                        // already disabled. The coroutine is wrapped by the reader's exception
                        // handler and detached, so this pass does not wait for the server.
                        this.readerMain.readerUiExceptionHandler.HandleExceptions(this.userLoginrEnumerator(), "logging in to the user account").Detach();
                    }
                }
                if (GUILayout.Button("Cancel")) {
                    result = ModalUserLoginPopup.UserLoginResult.CANCEL;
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
    /// Sends the typed email and password and waits for the call. On success it copies the session
    /// id into the API call manager and the session and user ids into the shared user record, then
    /// marks the user NOT_ANONYMOUS. Wrong password, bad email and unknown account all map to one
    /// message; any other server error is rethrown to the wrapping handler.
    /// </summary>
    IEnumerator userLoginrEnumerator()
    {
        ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiAuthenticateWithEmailReturnValue> apiCall = this.readerData.ServerApiCallManager.AuthenticateWithEmail(this.emailAddress, this.password);
        yield return apiCall.LaunchAsCoroutine();
        
        ReaderServerApiAuthenticateWithEmailReturnValue retVal = new ReaderServerApiAuthenticateWithEmailReturnValue();

        try
        {
            retVal = apiCall.GetReturnValue();
            this.readerData.ServerApiCallManager.SessionId = retVal.sessionId;
            readerData.user.userEmailAddress = emailAddress;
            readerData.user.userId = retVal.userUuid;
            readerData.user.sessionId = retVal.sessionId;
            readerData.user.userType = UserType.NOT_ANONYMOUS;
            this.isLoginSuccessful = true;
        }
        catch (ReaderServerApiErrorException e)
        {
            if(e.ErrorCode == EnumTypes.ServerAPIError.INVALID_PASSWORD || e.ErrorCode == EnumTypes.ServerAPIError.INVALID_EMAIL_ADDRESS || e.ErrorCode == EnumTypes.ServerAPIError.UNKNOWN_USER_ACCOUNT)
            {
                this.errorMessage = "Invalid email address or password";
            }
            else
            {
                throw e;
            }
        }
        finally 
        {
            // Once GetReturnValue has been called, this re-enables the form on success, on a
            // handled error and on a rethrow alike.
            this.isConnectingToServer = false;
        }
        yield break;
    }
    
    /// <summary>
    /// Opens the reset popup and waits for it to close. A SUCCESSFUL reset ends this form on its
    /// next pass; any other result only clears isResetPassword, which re-enables the form.
    /// </summary>
    private IEnumerator resetPassword()
    {
        ModalUserResetPassword userResetPasswordPopup = new ModalUserResetPassword(this.readerMain, this.popupManager, this.coroutineManager, this.readerData);
        yield return userResetPasswordPopup.UnityCoroutine;
        var result = userResetPasswordPopup.GetUserResetPasswordResult();
        switch (result)
        {
            case ModalUserResetPassword.UserResetPasswordResult.SUCCESSFUL:
                this.isResetPasswordSuccessful = true;
                break;
            default:
                this.isResetPassword = false;
                break;
        }
    }
    
}
