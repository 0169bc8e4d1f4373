/*
 * Registers Unity-side callbacks under integer ids that the native side can call by id.
 * RegisterCallback picks the next free id in a static dictionary and returns a handle. The
 * handle's Call method guards against disabled callbacks and turns exceptions into failure
 * results. Disposing the handle removes its id, so GetCallbackById then fails for it. All state is
 * static and has no locking.
 */
using System;
using System.Collections.Generic;
using LitJson;

public static class NativeInteropUnityCallbackManager
{
    public interface IReigsteredCallbackHandle : IDisposable
    {
        int Id { get; }

        void DisableCallback();
    }

    private class RegisteredCallbackHandle : IDisposable, IReigsteredCallbackHandle
    {
        /// <summary>
        /// The key under which this handle sits in registeredCallbacks; it does not change.
        /// </summary>
        public int Id { get; private set; }

        private UnityCallbackFunc callbackFunc;

        private bool callbackEnabled = true;

        public RegisteredCallbackHandle(int callbackId, UnityCallbackFunc callbackFunc)
        {
            Id = callbackId;

            this.callbackFunc = callbackFunc;
        }

        public void DisableCallback()
        {
            callbackEnabled = false;
        }

        /// <summary>
        /// Clearing callbackFunc makes a second Dispose do nothing, so unregistering, which throws
        /// for an unknown id, runs once per handle.
        /// </summary>
        public void Dispose()
        {
            if (callbackFunc != null)
            {
                callbackFunc = null;
                callbackEnabled = false;
                UnregisterCallback(this.Id);
            }
        }

        public void Call(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            if (!callbackEnabled)
            {
                // If the callback is disabled, then return immediately, but don't report any
                // errors to the Java side
                return;
            }

            // Exceptions from the callback are not passed on to the native caller; they are
            // translated and reported as a {"s":0,"v":error} result on resultCallback.
            try
            {
                callbackFunc(arg, resultCallback);
            }
            catch (Exception e)
            {  
                NativeInteropError error = NativeInteropExceptionTranslator.TranslateException(e);
                var callbackResult = new NativeInteropCallbackResult();
                callbackResult.s = 0;
                callbackResult.v = error;
                resultCallback.Call(JsonMapper.ToJson(callbackResult));
            }
        }
    }

    /// <summary>
    /// Next id to try; it moves forward on each registration and is not reset when ids are freed.
    /// </summary>
    private static int nextCallbackId;

    private static Dictionary<int, RegisteredCallbackHandle> registeredCallbacks;

    static NativeInteropUnityCallbackManager()
    {
        nextCallbackId = 0;
        registeredCallbacks = new Dictionary<int, RegisteredCallbackHandle>();
    }

    public static IReigsteredCallbackHandle RegisterCallback(UnityCallbackFunc callbackFunc)
    {
        // Skips ids still in use. If incrementing overflows into negative values, the search
        // restarts at 0. For example, with 0 and 1 registered and nextCallbackId at 0, the loop
        // stops at 2.
        while (true)
        {
            if (nextCallbackId < 0)
            {
                nextCallbackId = 0;
            }
            if (!registeredCallbacks.ContainsKey(nextCallbackId))
            {
                break;
            }
            nextCallbackId++;
        }
        int newCallbackId = nextCallbackId;
        // Moving past the id just handed out means the next search starts after it.
        nextCallbackId++;                
        RegisteredCallbackHandle newHandle = new RegisteredCallbackHandle(newCallbackId, callbackFunc);
        registeredCallbacks.Add(newCallbackId, newHandle);
        return newHandle;
    }

    public static UnityCallbackFunc GetCallbackById(int id)
    {
        RegisteredCallbackHandle handle;
        if (registeredCallbacks.TryGetValue(id, out handle))
        {
            // Returns the handle's Call rather than the raw function, so the enabled check and
            // error reporting still apply.
            return handle.Call;
        }
        
        throw new Exception(String.Format("Cannot get callback with ID \"{0}\" from NativeInteropUnityCallbackManager because no callback with that ID is currently registered", id));
    }

    private static void UnregisterCallback(int id)
    {
        // Remove returns false for an id not present, which is turned into an exception here.
        if (!registeredCallbacks.Remove(id))
        {
            throw new Exception(String.Format("Cannot unregister callback with ID \"{0}\" from NativeInteropUnityCallbackManager because no callback with that ID is currently registered", id));
        }
    }

    public delegate void UnityCallbackFunc(string arg, NativeInteropCallbackManager.ICallback resultCallback);
}
