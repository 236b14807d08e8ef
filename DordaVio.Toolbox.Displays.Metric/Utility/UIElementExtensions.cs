/*
 * Shows or collapses an element and reports the new state through the callback, whose return value
 * is ignored; when the element is null, the callback still receives false.
 */
using System;
using System.Windows;

namespace DordaVio.Toolbox.Displays.Utility
{
    internal static class UIElementExtensions
	{
		public static void SetIsVisible(this UIElement uiElement, bool isVisible, Func<bool, bool> setIsVisibile)
		{
			if (uiElement != null)
			{
				if (isVisible)
				{
					setIsVisibile(true);
					uiElement.Visibility = Visibility.Visible;
				}
				else
				{
					setIsVisibile(false);
					uiElement.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				setIsVisibile(false);
			}
		}
	}
}
