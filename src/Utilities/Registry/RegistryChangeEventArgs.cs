using System;

namespace GarneVel.CleanYourDevice.Utilities.Registry
{
    /// <summary>
    /// Carries the value as read from the registry (string, int, byte[] and so on, by value type).
    /// </summary>
    public class RegistryChangeEventArgs : EventArgs
    {
        public object Value { get; }

        public RegistryChangeEventArgs(object value)
        {
            Value = value;
        }
    }
}
