using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pelriVio.UtilsMirror.General.GUI
{
    public class GuiUtils
    {
        /// <summary>
        /// Determine if controls exist on a window with validation errors.
        /// Usually used to prevent executing stuff while invalid data is present.
        /// </summary>
        /// <param name="dependencyObject">For example the main window object.</param>
        /// <returns>Whether there are errors in that window or not.</returns>
        public static bool hasErrors(DependencyObject dependencyObject)
        {
            if (Validation.GetHasError(dependencyObject))
            {
                return true;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                if (hasErrors(VisualTreeHelper.GetChild(dependencyObject, i)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
