/*
 * Exposes a boolean flash state and an event raised when it changes.
 */
using System;

namespace DordaVio.Icd.Controls
{
    public interface IFlashProvider
    {
        bool Value { get; }
        event EventHandler ValueChanged;
    }
}
