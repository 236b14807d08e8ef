using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Qualefen.UI.Native;
using Microsoft.Win32;

namespace Qualefen.UI.Controls
{
   /// <summary>
   /// A <see cref="Window"/> that is borderless with a custom <see cref="Border"/> edge that can be hittested.
   /// </summary>
   [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
   [TemplatePart(Name = "PART_TitleBar", Type = typeof(StackPanel))]
   public class ModernWindow : Window
   {
      #region Fields

      #region Public

      /// <summary>
      /// Identifies the <see cref="IgnoreTaskbarOnMaximize"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty IgnoreTaskbarOnMaximizeProperty;

      /// <summary>
      /// Identifies the <see cref="IsCloseButtonVisible"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty IsCloseButtonVisibleProperty;

      /// <summary>
      /// Identifies the <see cref="IsMaxRestoreButtonVisible"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty IsMaxRestoreButtonVisibleProperty;

      /// <summary>
      /// Identifies the <see cref="IsMinButtonVisible"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty IsMinButtonVisibleProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarVisibility"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty TitleBarVisibilityProperty;

      /// <summary>
      /// Identifies the Caption attached property.
      /// </summary>
      public static readonly DependencyProperty CaptionProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarIcon"/> dependency property. 
      /// </summary>
      public static readonly DependencyProperty TitleBarIconProperty;

      /// <summary>
      /// Identifies the TitleBarIconVisibility attached property.
      /// </summary>
      public static readonly DependencyProperty TitleBarIconVisibilityProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarLogo"/> dependency property. 
      /// </summary>
      public static readonly DependencyProperty TitleBarLogoProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarLogoUrl"/> dependency property. 
      /// </summary>
      public static readonly DependencyProperty TitleBarLogoUrlProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarTitleVisibility"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty TitleBarTitleVisibilityProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarCaptionVisibility"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty TitleBarCaptionVisibilityProperty;

      /// <summary>
      /// Identifies the <see cref="TitleBarHeight"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty TitleBarHeightProperty;

      /// <summary>
      /// A constant string representing the name of the window chrome template part.
      /// </summary>
      public const string PART_Border = "PART_Border";

      /// <summary>
      /// A constant string representing the name of the title bar template part.
      /// </summary>
      public const string PART_TitleBar = "PART_TitleBar";

      #endregion

      #region Private

      /// <summary>
      /// Win32 style constants: GWL_STYLE selects the window style word, WS_SYSMENU is the system
      /// menu flag cleared from it, TPM_RETURNCMD makes TrackPopupMenuEx return the chosen command,
      /// and WM_SYSCOMMAND carries that command back to the window.
      /// </summary>
      private const int GWL_STYLE = -16;
      private const int WS_SYSMENU = 0x80000;
      private const uint TPM_RETURNCMD = 0x0100;
      private const uint WM_SYSCOMMAND = 0x0112;

      /// <summary>
      /// Set only when a title-bar press starts on a maximized window; cleared on left button up,
      /// or once the pointer has moved past the system drag distance and the window has been
      /// restored.
      /// </summary>
      private bool m_restoreOnMouseMove;
      /// <summary>
      /// Position of that press in window coordinates, used as the origin for the drag distance
      /// test.
      /// </summary>
      private Point m_mouseDownPoint;

      #endregion

      #endregion

      #region Constructors

      /// <summary>
      /// Static constructor to create a <see cref="ModernWindow"/>.
      /// </summary>
      static ModernWindow()
      {
         IgnoreTaskbarOnMaximizeProperty = DependencyProperty.Register("IgnoreTaskbarOnMaximize", typeof(bool), typeof(ModernWindow), new PropertyMetadata(false));
         IsCloseButtonVisibleProperty = DependencyProperty.Register("IsCloseButtonVisible", typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
         IsMaxRestoreButtonVisibleProperty = DependencyProperty.Register("IsMaxRestoreButtonVisible", typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
         IsMinButtonVisibleProperty = DependencyProperty.Register("IsMinButtonVisible", typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
         TitleBarVisibilityProperty = DependencyProperty.Register("TitleBarVisibility", typeof(Visibility), typeof(ModernWindow));
         // Caption and TitleBarIconVisibility are attached so that content inside the window can
         // set them; their change callbacks copy the value onto the enclosing ModernWindow.
         CaptionProperty = DependencyProperty.RegisterAttached("Caption", typeof(string), typeof(ModernWindow), new PropertyMetadata(OnCaptionChanged));
         TitleBarIconProperty = DependencyProperty.Register("TitleBarIcon", typeof(ImageSource), typeof(ModernWindow), new PropertyMetadata(null));
         TitleBarIconVisibilityProperty = DependencyProperty.RegisterAttached("TitleBarIconVisibility", typeof(Visibility), typeof(ModernWindow),
            new PropertyMetadata(OnTitleBarIconVisibilityChanged));
         TitleBarLogoProperty = DependencyProperty.Register("TitleBarLogo", typeof(ImageSource), typeof(ModernWindow),
            new PropertyMetadata(null));
         TitleBarLogoUrlProperty = DependencyProperty.Register("TitleBarLogoUrl", typeof(string), typeof(ModernWindow), new PropertyMetadata(null));
         TitleBarTitleVisibilityProperty = DependencyProperty.Register("TitleBarTitleVisibility", typeof(Visibility), typeof(ModernWindow));
         TitleBarCaptionVisibilityProperty = DependencyProperty.Register("TitleBarCaptionVisibility", typeof(Visibility), typeof(ModernWindow));
         // The default of 30 is also the height of the band that the mouse handlers treat as title
         // bar, and the width of the icon hot spot at its left end.
         TitleBarHeightProperty = DependencyProperty.Register("TitleBarHeight", typeof(int), typeof(ModernWindow), new PropertyMetadata(30));
         // Makes the theme style keyed to ModernWindow apply instead of the plain Window style.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
      }

      /// <summary>
      /// Constructs a <see cref="ModernWindow"/> window.
      /// </summary>
      public ModernWindow()
      {
         Closing += ModernWindow_Closing;
         Loaded += ModernWindow_Loaded;
         // SystemEvents.DisplaySettingsChanged is static and keeps this window reachable until the
         // handler is removed in ModernWindow_Closing.
         SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
         // These bindings let template buttons use the SystemCommands commands directly; the
         // CanExecute handlers disable them according to ResizeMode.
         CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
         CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
         CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
         CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
         // One command instance per window, so a template binding reaches this window's handler
         // and its TitleBarLogoUrl.
         NavigateToTitleBarLogoUrlCommand = new RoutedCommand();
         CommandBindings.Add(new CommandBinding(NavigateToTitleBarLogoUrlCommand, OnNavigateToTitleBarLogoUrl, OnCanNavigateToTitleBarLogoUrlCommand));
      }
      #endregion

      #region Command handlers

      private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
      {
         SystemCommands.CloseWindow(this);
      }

      private void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
      {
         SystemCommands.MaximizeWindow(this);
      }

      private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
      {
         SystemCommands.MinimizeWindow(this);
      }

      private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
      {
         // Minimize is allowed in every mode except NoResize, so a CanMinimize window can still be
         // minimized while maximize and restore stay disabled.
         e.CanExecute = ResizeMode != ResizeMode.NoResize;
      }

      private void OnRestoreWindow(object sender, ExecutedRoutedEventArgs e)
      {
         SystemCommands.RestoreWindow(this);
      }

      private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = (ResizeMode == ResizeMode.CanResize) || (ResizeMode == ResizeMode.CanResizeWithGrip);
      }
      #endregion

      #region Public members

      /// <summary>
      /// Indicates whether the taskbar is ignored when the window is maximized.
      /// </summary>
      public bool IgnoreTaskbarOnMaximize
      {
         get { return (bool)GetValue(IgnoreTaskbarOnMaximizeProperty); }
         set { SetValue(IgnoreTaskbarOnMaximizeProperty, value); }
      }

      /// <summary>
      /// Indicates whether the close button is visible or not.
      /// </summary>
      public bool IsCloseButtonVisible
      {
         get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
         set { SetValue(IsCloseButtonVisibleProperty, value); }
      }

      /// <summary>
      /// Indicates whether the maximize/restore button is visible or not.
      /// </summary>
      public bool IsMaxRestoreButtonVisible
      {
         get { return (bool)GetValue(IsMaxRestoreButtonVisibleProperty); }
         set { SetValue(IsMaxRestoreButtonVisibleProperty, value); }
      }

      /// <summary>
      /// Indicates whether the minimize button is visible or not.
      /// </summary>
      public bool IsMinButtonVisible
      {
         get { return (bool)GetValue(IsMinButtonVisibleProperty); }
         set { SetValue(IsMinButtonVisibleProperty, value); }
      }

      /// <summary>
      /// Indicates whether the title bar area is visible or not.
      /// </summary>
      public Visibility TitleBarVisibility
      {
         get { return (Visibility) GetValue(TitleBarVisibilityProperty); }
         set { SetValue(TitleBarVisibilityProperty, value); }
      }

      /// <summary>
      /// Gets the caption of a dependency object.
      /// </summary>
      /// <param name="obj">The dependency object.</param>
      /// <returns>A string representing the caption.</returns>
      public static string GetCaption(DependencyObject obj)
      {
         if (obj == null) throw new ArgumentNullException("obj");
         return (string)obj.GetValue(CaptionProperty);
      }

      /// <summary>
      /// Sets the caption of a dependency object.
      /// </summary>
      /// <param name="obj">The dependency object.</param>
      /// <param name="value">A string representing the caption.</param>
      public static void SetCaption(DependencyObject obj, string value)
      {
         if (obj == null) throw new ArgumentNullException("obj");
         obj.SetValue(CaptionProperty, value);
      }

      private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         // A caption set on content is combined with the window title and stored on the window.
         // For example, caption "Settings" with title "Main" gives "Settings - Main". A null or
         // empty caption falls back to the title alone, and stays as it is when the title is empty
         // too.
         ModernWindow window = d.FindAncestor<ModernWindow>();
         if (window != null)
         {
            string caption = e.NewValue as string;
            if (!string.IsNullOrEmpty(caption))
            {
               if (!string.IsNullOrEmpty(window.Title)) caption += " - " + window.Title;
            }
            else
            {
               if (!string.IsNullOrEmpty(window.Title)) caption = window.Title;
            }
            SetCaption(window, caption);
         }
      }

      /// <summary>
      /// The render image source that corresponds to the image that is displayed at the top left corner beside the caption.
      /// This is a dependency property.
      /// </summary>
      public ImageSource TitleBarIcon
      {
         get { return (ImageSource)GetValue(TitleBarIconProperty); }
         set { SetValue(TitleBarIconProperty, value); }
      }

      /// <summary>
      /// Gets the Visibility value that determines whether or not to show the title bar icon.
      /// </summary>
      /// <param name="obj">The dependency object providing the property to get.</param>
      /// <returns>Visibility.</returns>
      public static Visibility GetTitleBarIconVisibility(DependencyObject obj)
      {
         if (obj == null) throw new ArgumentNullException("obj");
         return (Visibility)obj.GetValue(TitleBarIconVisibilityProperty);
      }

      /// <summary>
      /// Sets the Visibility value that determines whether or not to show the title bar icon.
      /// </summary>
      /// <param name="obj">The dependency object to set the property on.</param>
      /// <param name="value">Visibility.</param>
      public static void SetTitleBarIconVisibility(DependencyObject obj, Visibility value)
      {
         if (obj == null) throw new ArgumentNullException("obj");
         obj.SetValue(TitleBarIconVisibilityProperty, value);
      }

      private static void OnTitleBarIconVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         // Forwards a visibility set on content to the window, where OnMouseLeftButtonDown reads
         // it to decide whether the icon hot spot is active.
         ModernWindow window = d.FindAncestor<ModernWindow>(true);
         if (window != null) SetTitleBarIconVisibility(window, (Visibility)e.NewValue);
      }

      /// <summary>
      /// The render image source that corresponds to the image that is displayed at the top right corner in the window.
      /// This is a dependency property.
      /// </summary>
      public ImageSource TitleBarLogo
      {
         get { return (ImageSource)GetValue(TitleBarLogoProperty); }
         set { SetValue(TitleBarLogoProperty, value); }
      }

      /// <summary>
      /// The URL string where the to navigate when the TitleBarLogo is clicked.
      /// If it is null or empty string, the TitleBarLogo is set to be disabled.
      /// </summary>
      public string TitleBarLogoUrl
      {
         get { return (string)GetValue(TitleBarLogoUrlProperty); }
         set { SetValue(TitleBarLogoUrlProperty, value); }
      }

      /// <summary>
      /// Indicates whether the title is visible or not.
      /// </summary>
      public Visibility TitleBarTitleVisibility
      {
         get { return (Visibility)GetValue(TitleBarTitleVisibilityProperty); }
         set { SetValue(TitleBarTitleVisibilityProperty, value); }
      }

      /// <summary>
      /// Indicates whether the caption is visible or not.
      /// </summary>
      public Visibility TitleBarCaptionVisibility
      {
         get { return (Visibility)GetValue(TitleBarCaptionVisibilityProperty); }
         set { SetValue(TitleBarCaptionVisibilityProperty, value); }
      }

      /// <summary>
      /// The height of the title bar. This is a dependency property.
      /// </summary>
      public int TitleBarHeight
      {
         get { return (int)GetValue(TitleBarHeightProperty); }
         set { SetValue(TitleBarHeightProperty, value); }
      }


      /// <summary>
      /// Called when an unhandled MouseLeftButtonDown routed event reaches a class in its route that is derived from this class. Implement this method to add class handling for this event.
      /// </summary>
      /// <param name="e">Provides data about the event.</param>
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         if (e == null) throw new ArgumentNullException("e");
         base.OnMouseLeftButtonDown(e);
         Point mousePoint = e.GetPosition(this);

         // Only presses within TitleBarHeight of the top edge act as title-bar presses; all others
         // are left to the base handling.
         if (mousePoint.Y <= TitleBarHeight)
         {
            // The icon hot spot is a TitleBarHeight square at the left end of the bar. A double
            // click there closes the window, and a single click opens the system menu just below
            // the icon.
            if (GetTitleBarIconVisibility(this) == Visibility.Visible && mousePoint.X <= TitleBarHeight)
            {
               if (e.ClickCount == 2)
               {
                  Close();
               }
               else
               {
                  // PointToScreen returns device pixels, which is the unit TrackPopupMenuEx
                  // expects.
                  Point point = this.PointToScreen(new Point(0, TitleBarHeight));
                  ShowSystemMenuPhysicalCoordinates(this, point);
               }
            }
            else
            {
               // Double-click maximize and restore is allowed only in the two resizable modes,
               // matching OnCanResizeWindow.
               if (e.ClickCount == 2 && ((ResizeMode == ResizeMode.CanResizeWithGrip) || (ResizeMode == ResizeMode.CanResize)))
               {
                  WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
               }
               else
               {
                  // A maximized window is not restored here. The press point is kept so that
                  // OnMouseMove restores it only after a real drag, and a plain click leaves it
                  // maximized.
                  if (WindowState == System.Windows.WindowState.Maximized)
                  {
                     m_mouseDownPoint = mousePoint;
                     m_restoreOnMouseMove = true;
                  }
                  DragMove();
               }
            }
         }
      }

      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonUp(e);
         // Ends the pending restore so that a later move without a press cannot restore the
         // window.
         m_restoreOnMouseMove = false;
      }

      /// <summary>
      /// Called when an unhandled MouseMove attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
      /// </summary>
      /// <param name="e">Provides data about the event.</param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         if (e == null) throw new ArgumentNullException("e");
         base.OnMouseMove(e);

         if (m_restoreOnMouseMove)
         {
            Vector mouseDownVector = e.GetPosition(this) - m_mouseDownPoint;
            // The system minimum drag distances keep small pointer jitter during a click from
            // restoring the window.
            if (Math.Abs(mouseDownVector.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(mouseDownVector.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
               m_restoreOnMouseMove = false;
               // Top is set before leaving the maximized state so that the restored window starts
               // at the top edge of the screen; DragMove then continues the same drag.
               Top = 0;
               WindowState = WindowState.Normal;

               DragMove();
            }
         }
      }
      /// <summary>
      /// Called when an unhandled MouseRightButtonDown routed event reaches a class in its route that is derived from this class. Implement this method to add class handling for this event.
      /// </summary>
      /// <param name="e">Provides data about the event.</param>
      protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
      {
         if (e == null) throw new ArgumentNullException("e");
         base.OnMouseRightButtonDown(e);
         Point mousePhysicalPoint = e.GetPosition(this);

         // A right click anywhere in the title band opens the system menu at the pointer.
         if (mousePhysicalPoint.Y <= TitleBarHeight)
         {
            ShowSystemMenuPhysicalCoordinates(this, this.PointToScreen(mousePhysicalPoint));
         }
      }

      private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
      {
         //By default, the Windows System menu appears whenever the user right-clicks anywhere in a windows title bar area. 
         //This menu provides commands to set the windows size, position, or Z order. 

         //If your application provides its own system menu, or does not wants the users to change the window using the menu commands, 
         //use the WM_NCRBUTTONUP and WM_RBUTTONUP messages to display your own menu. 
         //If you wish to remove the system menu entirely, style the window to remove the WS_SYSMENU flag, which disables the title-bar right-click action.

         if (TitleBarVisibility != Visibility.Visible)
         {
            // The window handle first exists at Loaded, which is why this runs here.
            // TitleBarVisibility is read only once, so later changes to it do not touch the style.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int windowStyles = UnsafeNativeMethods.GetWindowLong(handle, GWL_STYLE);
            // Clearing WS_SYSMENU removes the system menu and its title-bar right-click action
            // while the custom title bar is hidden.
            UnsafeNativeMethods.SetWindowLong(handle, GWL_STYLE, windowStyles & ~WS_SYSMENU);
         }
      }

      private void ModernWindow_Closing(object sender, CancelEventArgs e)
      {
         // Removing the static subscription releases the window from SystemEvents; the handler
         // also detaches itself and the Loaded handler.
         SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
         Loaded -= ModernWindow_Loaded;
         Closing -= ModernWindow_Closing;
      }

      private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
      {
         // Leaving and re-entering the maximized state makes the window fit the work area of the
         // changed display.
         if (WindowState == System.Windows.WindowState.Maximized)
         {
            WindowState = System.Windows.WindowState.Normal;
            WindowState = System.Windows.WindowState.Maximized;
         }
      }

      private static void ShowSystemMenuPhysicalCoordinates(Window window, Point physicalScreenLocation)
      {
         if (window != null)
         {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // A zero handle means the window has no native window yet; IsWindow guards against a
            // handle that has already been destroyed.
            if (hwnd != IntPtr.Zero && UnsafeNativeMethods.IsWindow(hwnd))
            {
               // With TPM_RETURNCMD the chosen item is returned instead of being sent, and 0 means
               // the menu was dismissed.
               uint command = UnsafeNativeMethods.TrackPopupMenuEx(UnsafeNativeMethods.GetSystemMenu(hwnd, false), TPM_RETURNCMD, (int)physicalScreenLocation.X, (int)physicalScreenLocation.Y, hwnd, IntPtr.Zero);
               // Posting the item as WM_SYSCOMMAND lets the window run it the same way it runs a
               // choice from the standard system menu.
               if (0 != command) UnsafeNativeMethods.PostMessage(hwnd, WM_SYSCOMMAND, new IntPtr(command), IntPtr.Zero);
            }
         }
      }

      internal T GetPart<T>(string name) where T : DependencyObject
      {
         // Returns null when the template has no part by that name; a part of another type makes
         // the cast throw InvalidCastException.
         return (T)GetTemplateChild(name);
      }

      #endregion
      #region Command definitions

      /// <summary>
      /// RoutedCommand to navigate to the URL. 
      /// </summary>
      public RoutedCommand NavigateToTitleBarLogoUrlCommand { private set; get; }

      private void OnCanNavigateToTitleBarLogoUrlCommand(object sender, CanExecuteRoutedEventArgs e)
      {
         // The logo command is enabled only for a non-empty URL, which is how an unset
         // TitleBarLogoUrl disables the logo.
         e.CanExecute = !string.IsNullOrEmpty(TitleBarLogoUrl);
      }

      private void OnNavigateToTitleBarLogoUrl(object sender, ExecutedRoutedEventArgs e)
      {
         // On .NET Framework, Process.Start(string) goes through the shell, so a URL opens in its
         // registered handler.
         System.Diagnostics.Process.Start(TitleBarLogoUrl);
      }
      #endregion
   }
}
