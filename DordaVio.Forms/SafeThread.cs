using System.Threading;

namespace DordaVio.Forms
{
    /// <summary>
    /// Carries exceptions caught on worker threads to ApplicationExceptionHelper, which handles
    /// them like Application.ThreadException.
    /// </summary>
    public static class SafeThread
    {
        public static event ThreadExceptionEventHandler ThreadException;
    }
}
