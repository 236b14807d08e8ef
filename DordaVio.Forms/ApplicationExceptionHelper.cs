#region Using Directives
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Drawing;
#endregion

namespace DordaVio.Forms
{
    /// <summary>
    /// A utility to capture and handle exceptions for a Windows Forms application.
    /// </summary>
    /// <example>
    /// <code lang="C#">
    /// static void Main(string[] args)
    /// {
    ///     bool catchNonWindowsFormsExceptions = false;
    ///     using(ApplicationExceptionHelper exceptionHelper = new ApplicationExceptionHelper(catchNonWindowsFormsExceptions))
    ///     {
    ///         Application.Run(new MainForm());
    ///     }
    /// }
    /// </code>
    /// </example>
    public class ApplicationExceptionHelper : IDisposable
    {
        private static Image			m_image;
        private readonly bool			m_catchNonWindowsFormsExceptions;

        /// <summary>
        /// Instantiate an exception helper.
        /// </summary>
        /// <param name="catchNonWindowsFormsExceptions">
        /// Boolean switch to use the exception helper for unhandled exception types external to Windows Forms.
        /// </param>
        public ApplicationExceptionHelper(bool catchNonWindowsFormsExceptions) : this(catchNonWindowsFormsExceptions, null)
        {
        }

        /// <summary>
        /// Instantiate an exception helper.
        /// </summary>
        /// <param name="catchNonWindowsFormsExceptions">
        /// Boolean switch to use the exception helper for unhandled exception types external to Windows Forms.
        /// </param>
        /// <param name="image">
        /// default image for the exception form.
        /// </param>
        public ApplicationExceptionHelper(bool catchNonWindowsFormsExceptions, Image image)
        {
            m_catchNonWindowsFormsExceptions = catchNonWindowsFormsExceptions;

            // m_image is static, so the image from the most recently constructed helper is used by
            // every handler.
            m_image = image;
            Application.ThreadException += Application_ThreadException;
            SafeThread.ThreadException += SafeThread_ThreadException;

            // This must run before any window is created, otherwise it throws
            // InvalidOperationException. Construct the helper before Application.Run.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            if(catchNonWindowsFormsExceptions)
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Unhook event handlers and release this helper's resources.
        /// </summary>
        public void Dispose()
        {
            Application.ThreadException -= Application_ThreadException;
            SafeThread.ThreadException -= SafeThread_ThreadException;
            // The readonly flag guarantees the domain handler is only removed if the constructor
            // added it.
            if(m_catchNonWindowsFormsExceptions)
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        private static void Application_ThreadException(object sender,
            ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception, false);
        }

        private static void SafeThread_ThreadException(object sender,
            ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception, false);
        }

        private static void CurrentDomain_UnhandledException(object sender,
            UnhandledExceptionEventArgs e)
        {
            // A non-Exception object arrives here as null. BuildExceptionString then throws, and
            // the catch paths in HandleException handle it.
            HandleException(e.ExceptionObject as Exception, true);
        }

        /// <summary>
        /// Terminal exceptions are logged as Error entries and others as Warning entries. A handled
        /// exception never stops the application unless showing the dialog itself fails.
        /// </summary>
        private static void HandleException(Exception ex, bool isTerminal)
        {
            // Build the exception string now while the stack is populated
            // The data in this string is also used to write to the event log
            // The try/catch is required in case a failure occurs in constructing the form:
            //     System.Reflection.TargetInvocationException: An error occurred while creating a form or data module.
            string str;
            try
            {
                // GetEntryAssembly can return null when no managed entry assembly exists. The
                // catch below also absorbs that case, so logging is skipped and the dialog still
                // appears.
                AssemblyName asmn = Assembly.GetEntryAssembly().GetName();
                string asmDetail = string.Format("{0} {1}", asmn.Name, asmn.Version);
                EventLogHelper.WriteLog("Application", asmDetail, BuildExceptionString(ex),
                                        (isTerminal ? EventLogEntryType.Error : EventLogEntryType.Warning));
            }
            catch
            {
                // no problem, could be designer mode or
                // lack of permissions to create new event logs
            }
            // Set before the try so the fallback message in the catch always has a non-null
            // string. It stays empty if building the details throws.
            str = String.Empty;
            try
            {
                // The leading blank lines separate these details from the fixed sentence that
                // ShowSimpleMessage puts in front of them.
                str = string.Format("\n\nException details:\n\n{0}", BuildExceptionString(ex));
                if(m_image != null)
                {
                    var exceptionForm = new ExceptionForm
                        {
                            Image = m_image,
                            Exception = ex,
                            ExceptionIsTerminal = isTerminal,
                        };
                    exceptionForm.ShowDialog();
                }
                else
                {
                     ShowSimpleMessage(str);
                }
            }
            catch
            {
                // If the dialog fails, the plain message box is tried instead. The application
                // exits afterwards even if that message box throws too.
                try
                {
                    ShowSimpleMessage(str);
                }
                finally
                {
                    Application.Exit();
                }
            }
        }

        private static void ShowSimpleMessage(string exceptionMessage)
        {
            if(exceptionMessage == null)
                exceptionMessage = String.Empty;
            MessageBox.Show(string.Format("This application has encountered a fatal error and will now close. An entry has been added to the system application log.{0}",exceptionMessage), Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        

        public static string BuildExceptionString(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            if (!String.IsNullOrEmpty(ex.Message))
            {
                sb.AppendFormat(CultureInfo.CurrentCulture, "Exception: {0}\n{1}\n\n", ex.GetType().FullName, ex.Message);
            }
            else
            {
                sb.AppendFormat(CultureInfo.CurrentCulture, "Exception: {0}\n\n", ex.GetType().FullName);
            }

            sb.AppendFormat(CultureInfo.CurrentCulture, "Source:\n{0}\n\n", ex.Source);
            sb.AppendFormat(CultureInfo.CurrentCulture, "Stack Trace:\n{0}", ex.StackTrace);

            if (ex.InnerException != null)
            {
                // The nested string starts with "Exception:", so this prefix yields an "Inner
                // Exception:" heading. A chain of two exceptions prints two sections and then ends
                // with "Inner Exception:\nnull".
                sb.AppendFormat(CultureInfo.CurrentCulture, "\n\nInner {0}", BuildExceptionString(ex.InnerException));
            }
            else
            {
                sb.Append("\n\nInner Exception:\nnull");
            }

            return sb.ToString();
        }
    }
}
