/*
 * Defines the book engine's exception hierarchy: one base type deriving from ApplicationException
 * and five subclasses that derive from it. Each type has a message-only constructor and a
 * message-plus-inner-exception constructor, and both pass their arguments straight to the base.
 * Catching the base type handles all six together; catching a subclass handles one kind of
 * failure.
 */
using UnityEngine;
using System;

// Exception classes
public class IosBookEngineException : ApplicationException {
    public IosBookEngineException(string message) : base(message) {}
    /// <summary>
    /// The inner exception becomes InnerException, so the original cause stays attached when it is
    /// wrapped.
    /// </summary>
    public IosBookEngineException(string message, Exception innerException) : base(message,innerException) {}
}
/// <summary>
/// The subclasses add no members, so catch clauses can tell them apart only by type.
/// </summary>
public class IosBookEngineUnrecognizedEngineNameException : IosBookEngineException {
    public IosBookEngineUnrecognizedEngineNameException(string message) : base(message) {}
    public IosBookEngineUnrecognizedEngineNameException(string message, Exception innerException) : base(message,innerException) {}
}
public class IosBookEngineUnsupportedEngineVersionException : IosBookEngineException {
    public IosBookEngineUnsupportedEngineVersionException(string message) : base(message) {}
    public IosBookEngineUnsupportedEngineVersionException(string message, Exception innerException) : base(message,innerException) {}
}
public class IosBookEngineEngineManagerBusyException : IosBookEngineException {
    public IosBookEngineEngineManagerBusyException(string message) : base(message) {}
    public IosBookEngineEngineManagerBusyException(string message, Exception innerException) : base(message,innerException) {}
}
public class IosBookEngineEngineOperationFailedException : IosBookEngineException {
    public IosBookEngineEngineOperationFailedException(string message) : base(message) {}
    public IosBookEngineEngineOperationFailedException(string message, Exception innerException) : base(message,innerException) {}
}
/// <summary>
/// This type derives from IosBookEngineException, not from System.OperationCanceledException, so a
/// catch for OperationCanceledException will not catch it.
/// </summary>
public class IosBookEngineEngineOperationCanceledException : IosBookEngineException {
    public IosBookEngineEngineOperationCanceledException(string message) : base(message) {}
    public IosBookEngineEngineOperationCanceledException(string message, Exception innerException) : base(message,innerException) {}
}
