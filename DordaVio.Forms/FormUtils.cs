using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Forms
{
    public static class FormUtils
    {
        /// <summary>
        /// True when the whole of the saved form bounds lies on one screen's working area, so a form
        /// restored there can be seen and moved.
        /// </summary>
        public static bool IsScreenPositionValid(Rectangle bounds)
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.Contains(bounds))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
