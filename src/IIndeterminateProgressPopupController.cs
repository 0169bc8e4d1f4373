using System;

/// <summary>
/// Handle on an indeterminate progress popup while it is shown; disposing it dismisses the popup.
/// </summary>
public interface IIndeterminateProgressPopupController : IDisposable
{
}
