using System;

namespace BLL
{
    // Base class of the business-logic classes.
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class BllMethods
    {
        // Disposes an object and clears the caller's reference to it.
        public static void BllDispose<T>(ref T toObject) where T : class, IDisposable
        {
            toObject?.Dispose();
            toObject = null;
        }
    }
}
