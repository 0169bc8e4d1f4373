/*
 * Shows a modal form with two ways to get a non-anonymous user before a purchase: create an
 * account through UpgradeAnonToLoginUser, or log in through AuthenticateWithEmail. A third button
 * skips both. Each half has its own email, password and error fields, and each starts its own
 * coroutine through the reader's exception handler. Both coroutines end by writing the session and
 * user ids into ReaderData and setting isLoginSuccessful, so either path makes the next DrawWindow
 * pass return SUCCESSFUL, while the skip button returns CANCEL. Callers wait on UnityCoroutine and
 * then read GetUserRegisterLoginResult.
 */
using System.Collections;
using UnityEngine;

public class ModalUserRegisterLoginPopup
{
    public enum UserRegisterLoginResult
    {
        SUCCESSFUL,
        CANCEL,
    };
    
    ReaderMain readerMain;
    private ModalPopupManager popupManager;
    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;
    /// <summary>
    /// Shared by both halves. It is set when either Create Account or Log In starts a server call
    /// and cleared in that coroutine's finally block. While it is true every control is disabled,
    /// so only one call runs at a time.
    /// </summary>
    bool isConnectingToServer;
    /// <summary>
    /// Set by either coroutine on success; there is no separate flag per path, so both paths report
    /// the same SUCCESSFUL result.
    /// </summary>
    bool isLoginSuccessful;
    /// <summary>
    /// Set when Forgot Password opens the reset popup; cleared when that popup ends with anything
    /// but SUCCESSFUL.
    /// </summary>
    bool isResetPassword;
    /// <summary>
    /// Set when the reset popup ends with SUCCESSFUL.
    /// </summary>
    bool isResetPasswordSuccessful;
    private CoroutineManager coroutineManager;
    ReaderData readerData;
    
    public ModalUserRegisterLoginPopup(ReaderMain readerMain, ModalPopupManager popupManager, CoroutineManager coroutineManager, ReaderData readerData)
    {
        this.readerMain = readerMain;
        this.popupManager = popupManager;
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;

        // DrawWindow is passed as the draw callback; returning object lets it give null for no
        // result yet, or a boxed UserRegisterLoginResult.
        this.internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(
            new Vector2(550f, 50f),
            DrawWindow,
            "Create an Account or Log In");
    }

    public Coroutine UnityCoroutine {
        get { return internalCoroutine.UnityCoroutine; }
    }

    /// <summary>
    /// Throws InvalidOperationException when the popup's return value is null, which is what
    /// DrawWindow returns on every undecided pass; otherwise unboxes the enum DrawWindow returned.
    /// </summary>
    public UserRegisterLoginResult GetUserRegisterLoginResult()
    {
        object delegateReturn = this.internalCoroutine.GetReturnValue();
        if (delegateReturn == null)
        {
            throw new System.InvalidOperationException("No user register result available for user register popup");
        }

        return (ModalUserRegisterLoginPopup.UserRegisterLoginResult)delegateReturn;
    }

    /// <summary>
    /// Fields of the create-account half. errorMessage holds both local validation text and the
    /// server errors from userRegisterEnumerator.
    /// </summary>
    string errorMessage = string.Empty;
    string emailAddress = string.Empty;
    string password = string.Empty;
    string confirmPassword = string.Empty;
    
    /// <summary>
    /// Fields of the log-in half, kept apart from the create-account ones so typing in one half
    /// never changes the other; the login coroutine reads only these.
    /// </summary>
    string loginErrorMessage = string.Empty;
    string loginEmailAddress = string.Empty;
    string loginPassword = string.Empty;

    /// <summary>
    /// Runs on every GUI pass. A success from either coroutine ends the popup before anything is
    /// drawn. Otherwise the busy flag is applied, both boxes are laid out and clicks are handled.
    /// Returns null unless the skip button was pressed this pass.
    /// </summary>
    object DrawWindow(int windowId, bool enabled)
    {
        using (UnityGuiEnabledSaver enabledSaver = new UnityGuiEnabledSaver()) {

            if (this.isLoginSuccessful) {
                return ModalUserRegisterLoginPopup.UserRegisterLoginResult.SUCCESSFUL;
            }

            // Disabling GUI here greys out both halves and the skip button together, since they
            // share one busy flag.
            if (this.isConnectingToServer) {
                GUI.enabled = false;
            }
            
            ModalUserRegisterLoginPopup.UserRegisterLoginResult? result = null;
            
            GUILayout.BeginVertical();
            
                GUILayout.Label("Before making your purchase, please create an account or log in:");
            
                GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label("Create an Account", GUI.skin.FindStyle("BoldStyle"));
                    GUILayout.Label("Creating an account allows you to sync your purchases across multiple devices and to recover your purchases if you need to reinstall the Dalnetor app.");
                    
                    GUILayout.BeginHorizontal();
                        GUILayout.Label("Email:");
                        GUILayout.FlexibleSpace();
                        // Email fields are capped at 50 characters; password fields have the same
                        // cap and mask input with '*'.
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
                        // The checks run in order and stop at the first failure, so only one
                        // message shows: empty email first, then CheckPasswordStrength, whose out
                        // text becomes the message, then the confirmation match. For example, a
                        // non-empty email and a password that passes the strength check, with a
                        // confirmation one character off, gets "Password does not match".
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
                                // The flag is raised before the coroutine is created, so the next
                                // pass is already disabled; Detach lets this pass return without
                                // waiting for the server.
                                this.isConnectingToServer = true;
                                this.readerMain.readerUiExceptionHandler.HandleExceptions(this.userRegisterEnumerator(), "registering user").Detach();
                            }
                        }
                    GUILayout.EndHorizontal();

                GUILayout.EndVertical();

                GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label("Log In", GUI.skin.FindStyle("BoldStyle"));
                    
                    GUILayout.BeginHorizontal();
                        GUILayout.Label("Email:");
                        GUILayout.FlexibleSpace();
                        this.loginEmailAddress = GUILayout.TextField(this.loginEmailAddress, 50, GUILayout.Width(200));
                    GUILayout.EndHorizontal();
                    
                    GUILayout.BeginHorizontal();
                        GUILayout.Label("Password:");
                        GUILayout.FlexibleSpace();
                        this.loginPassword = GUILayout.PasswordField(this.loginPassword, '*', 50, GUILayout.Width(200));
                    GUILayout.EndHorizontal();
                    
                    GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        GUILayout.Label(this.loginErrorMessage);
                        GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    // Opens the reset popup on its own coroutine while this form stays open.
                    if (GUILayout.Button("Forgot Password")) {
                        this.isResetPassword = true;
                        this.coroutineManager.StartCoroutine(this.resetPassword());
                    }
                    if (GUILayout.Button("Log In")) {
                        
                        // Only an empty email is rejected locally; a blank password goes to the
                        // server.
                        if (this.loginEmailAddress == string.Empty) {
                            this.loginErrorMessage = "Email address can not be empty";
                        } else {
                            this.loginErrorMessage = string.Empty;
                            // start the log in process routine !!! 
                            this.isConnectingToServer = true;
                            // Starts the login coroutine under the reader's exception handler,
                            // detached like the register call.
                            this.readerMain.readerUiExceptionHandler.HandleExceptions(this.userLoginrEnumerator(), "logging in to the user account").Detach();
                        }
                    }
                    GUILayout.EndHorizontal();
                
                GUILayout.EndVertical();
            
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    // Pressing this ends the popup with CANCEL on this same pass, with no account
                    // created and no login made.
                    if (GUILayout.Button("No thanks.  Just let me make my purchase.")) {
                        result = ModalUserRegisterLoginPopup.UserRegisterLoginResult.CANCEL;
                    }
                GUILayout.EndHorizontal();
            
            GUILayout.EndVertical();

            // The button result is returned only after EndVertical, so every layout group opened
            // this pass is closed first.
            if (result.HasValue) {
                return result.Value;
            }
            
            return null;
            
        }
    }

    /// <summary>
    /// Sends the create-account email and password to UpgradeAnonToLoginUser. On success it stores
    /// the returned session and user ids the same way the login path does. The saved email is read
    /// from the field after the call; the field cannot change meanwhile because the form is
    /// disabled. Invalid email and an existing account get separate messages under the
    /// create-account half; other server errors are rethrown to the wrapping handler.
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
    
    /// <summary>
    /// Works like userRegisterEnumerator but uses the log-in fields and AuthenticateWithEmail.
    /// Wrong password, bad email and unknown account share one message, written to
    /// loginErrorMessage so it shows under the log-in half.
    /// </summary>
    IEnumerator userLoginrEnumerator()
    {
        ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiAuthenticateWithEmailReturnValue> apiCall = this.readerData.ServerApiCallManager.AuthenticateWithEmail(this.loginEmailAddress, this.loginPassword);
        yield return apiCall.LaunchAsCoroutine();
        
        ReaderServerApiAuthenticateWithEmailReturnValue retVal = new ReaderServerApiAuthenticateWithEmailReturnValue();

        try
        {
            retVal = apiCall.GetReturnValue();
            this.readerData.ServerApiCallManager.SessionId = retVal.sessionId;
            readerData.user.userEmailAddress = loginEmailAddress;
            readerData.user.userId = retVal.userUuid;
            readerData.user.sessionId = retVal.sessionId;
            readerData.user.userType = UserType.NOT_ANONYMOUS;
            this.isLoginSuccessful = true;
        }
        catch (ReaderServerApiErrorException e)
        {
            if(e.ErrorCode == EnumTypes.ServerAPIError.INVALID_PASSWORD || e.ErrorCode == EnumTypes.ServerAPIError.INVALID_EMAIL_ADDRESS || e.ErrorCode == EnumTypes.ServerAPIError.UNKNOWN_USER_ACCOUNT)
            {
                this.loginErrorMessage = "Invalid email address or password";
            }
            else
            {
                throw e;
            }
        }
        finally 
        {
            // Clears the shared busy flag so both halves become usable again.
            this.isConnectingToServer = false;
        }
        yield break;
    }
    
    /// <summary>
    /// Opens the reset popup and waits for it to close. SUCCESSFUL sets isResetPasswordSuccessful;
    /// any other result clears isResetPassword.
    /// </summary>
    private IEnumerator resetPassword()
    {
        ModalUserResetPassword userResetPasswordPopup = new ModalUserResetPassword(this.readerMain, this.popupManager, this.coroutineManager, this.readerData);
        yield return userResetPasswordPopup.UnityCoroutine;
        ModalUserResetPassword.UserResetPasswordResult result = userResetPasswordPopup.GetUserResetPasswordResult();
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
