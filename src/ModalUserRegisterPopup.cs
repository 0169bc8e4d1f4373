/*
 * Shows a modal create-account form and reports whether an account was made or the user cancelled.
 * DrawWindow runs on every GUI pass. It validates the fields locally, then starts
 * userRegisterEnumerator through the reader's exception handler. The coroutine reports back only
 * through isConnectingToServer, which disables the form during the call, through
 * isLoginSuccessful, which makes the next pass return SUCCESSFUL, and through errorMessage.
 * Callers wait on UnityCoroutine and then read GetUserRegisterResult.
 */
using System.Collections;

using UnityEngine;

public class ModalUserRegisterPopup
{
    public enum UserRegisterResult
    {
        SUCCESSFUL,
        CANCEL,
    };
    
    ReaderMain readerMain;
    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;
    /// <summary>
    /// Raised when a valid form is submitted and cleared in the coroutine's finally block; while it
    /// is set, every control is disabled.
    /// </summary>
    bool isConnectingToServer;
    /// <summary>
    /// Set only by the register coroutine on success; the next DrawWindow pass then returns
    /// SUCCESSFUL without drawing.
    /// </summary>
    bool isLoginSuccessful;
    private CoroutineManager coroutineManager;
    ReaderData readerData;
    
    public ModalUserRegisterPopup(ReaderMain readerMain, ModalPopupManager popupManager, CoroutineManager coroutineManager, ReaderData readerData)
    {
        this.readerMain = readerMain;
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;

        // DrawWindow is the draw callback; its object return is null until a result exists, then a
        // boxed UserRegisterResult.
        this.internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(
            new Vector2(500f, 50f),
            DrawWindow,
            "Register Account");
    }

    public Coroutine UnityCoroutine {
        get { return internalCoroutine.UnityCoroutine; }
    }

    /// <summary>
    /// Throws InvalidOperationException when the popup's return value is null, as it is after every
    /// undecided pass; otherwise unboxes the enum.
    /// </summary>
    public UserRegisterResult GetUserRegisterResult()
    {
        object delegateReturn = this.internalCoroutine.GetReturnValue();
        if (delegateReturn == null)
        {
            throw new System.InvalidOperationException("No user register result available for user register popup");
        }

        return (ModalUserRegisterPopup.UserRegisterResult)delegateReturn;
    }

    /// <summary>
    /// Form state kept across passes; errorMessage holds both validation text and server error
    /// text.
    /// </summary>
    string errorMessage = string.Empty;
    string emailAddress = string.Empty;
    string password = string.Empty;
    string confirmPassword = string.Empty;

    /// <summary>
    /// Checks the success flag first, so a finished registration ends the popup before drawing.
    /// Otherwise it applies the busy flag, lays out the form and handles clicks. The Cancel result
    /// is returned only after the layout groups are closed.
    /// </summary>
    object DrawWindow(int windowId, bool enabled)
    {
        using (UnityGuiEnabledSaver enabledSaver = new UnityGuiEnabledSaver()) {

            if (this.isLoginSuccessful) {
                return ModalUserRegisterPopup.UserRegisterResult.SUCCESSFUL;
            }

            if (this.isConnectingToServer) {
                GUI.enabled = false;
            }
            
            ModalUserRegisterPopup.UserRegisterResult? result = null;
            
            GUILayout.BeginVertical();
            
                GUILayout.Label("Creating an account allows you to sync your purchases across multiple devices and to recover your purchases if you need to reinstall the Dalnetor app.");
                
                GUILayout.BeginHorizontal();
                    GUILayout.Label("Email:");
                    GUILayout.FlexibleSpace();
                    // Email is capped at 50 characters; both password fields have the same cap and
                    // mask input with '*'.
                    this.emailAddress = GUILayout.TextField(this.emailAddress, 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();
                
                GUILayout.BeginHorizontal();
                    GUILayout.Label("Password:");
                    GUILayout.FlexibleSpace();
                    this.password = GUILayout.PasswordField(this.password, '*', 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                    GUILayout.Label("Confirm Password:");
                    GUILayout.FlexibleSpace();
                    this.confirmPassword = GUILayout.PasswordField(this.confirmPassword, '*', 50, GUILayout.Width(200));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(this.errorMessage);
                    GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    // The checks stop at the first failure, in this order: empty email, then
                    // CheckPasswordStrength with its out message, then the confirmation match. For
                    // example, an empty email with mismatched passwords shows only the empty-email
                    // message.
                    if (GUILayout.Button("Create Account")) {
                        string passwordMessage = null;
                        
                        if (this.emailAddress == string.Empty) {
                            this.errorMessage = "Email address can not be empty";
                        }
                        else if (!UserRegistrationFormLogic.CheckPasswordStrength(this.password, out passwordMessage)) {
                            this.errorMessage = passwordMessage;
                        }
                        else if (this.password != this.confirmPassword) {
                            this.errorMessage = "Password does not match";
                        } else {
                            this.errorMessage = string.Empty;
                            // The flag is raised before the coroutine starts, so the next pass is
                            // disabled; Detach lets this pass finish without waiting for the
                            // server.
                            this.isConnectingToServer = true;
                            this.readerMain.readerUiExceptionHandler.HandleExceptions(this.userRegisterEnumerator(), "registering user").Detach();
                        }
                    }
                    // Cancel ends the popup with CANCEL on this pass; any call already in flight
                    // cannot be running, because the button is disabled while one is.
                    if (GUILayout.Button("Cancel")) {
                        result = ModalUserRegisterPopup.UserRegisterResult.CANCEL;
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
    /// Calls UpgradeAnonToLoginUser with the form's email and password and waits. On success it
    /// copies the new session id into the API call manager and the session and user ids into the
    /// shared user record, marks the user NOT_ANONYMOUS and sets the success flag. Invalid email
    /// and an existing account get their own messages; other server errors are rethrown to the
    /// wrapping handler.
    /// </summary>
    IEnumerator userRegisterEnumerator()
    {
        ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiUpgradeAnonToLoginUserReturnValue> apiCall = this.readerData.ServerApiCallManager.UpgradeAnonToLoginUser(this.emailAddress, this.password);
        yield return apiCall.LaunchAsCoroutine();

        ReaderServerApiUpgradeAnonToLoginUserReturnValue retVal = new ReaderServerApiUpgradeAnonToLoginUserReturnValue();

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
            if(e.ErrorCode == EnumTypes.ServerAPIError.INVALID_EMAIL_ADDRESS)
            {
                this.errorMessage = "Invalid email address";
            }
            else if(e.ErrorCode == EnumTypes.ServerAPIError.USER_ACCOUNT_ALREADY_EXISTS)
            {
                this.errorMessage = "Account with this email address already exist";
            }
            else
            {
                throw e;
            }
        }
        finally
        {
            // Re-enables the form after GetReturnValue, whether the call succeeded, hit a handled
            // error or rethrew.
            this.isConnectingToServer = false;
        }
        yield break;
    }
}
