/*
 * Routes exceptions and error messages to the NLog-backed logger and to the user, by severity.
 * ManageException flattens an exception into one text and hands it to ManageError, which logs it
 * and then either publishes a SEND_MESSAGE event carrying an ErrorMessageModel or, for fatal
 * errors raised before the form is ready, stops threads, shows a modal box, stops the server and
 * exits. A static flag lets only the first fatal or unknown-level error reach the user.
 */
using Step.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TeamDev.SDK.MVVM;

namespace Step.Utils
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Set by the first FATAL or unrecognized-level error and not cleared in this class, so
        /// later ones are still logged but no longer shown.
        /// </summary>
        static bool MessageBoxShow = false;
        public static void ManageException(Constants.ERROR_LEVEL errorLevel, Exception exception)
        {
            // The message layout is outer | inner | method, e.g. "Timeout | Socket closed |
            // Connect"; the inner part is skipped when there is no inner exception.
            var errorMessage = exception.Message;
            if (exception.InnerException != null)
            {
                errorMessage = errorMessage + " | " + exception.InnerException.Message;
            }
            errorMessage = errorMessage + " | " + GetExceptionMethodName(exception);
            ManageError(errorLevel, errorMessage);
        }
        public static void ManageError(Constants.ERROR_LEVEL errorLevel, string message, bool beforeFormReady = false)
        {
            switch (errorLevel)
            {
                case Constants.ERROR_LEVEL.INFO:
                    StepLogger.LogInfo(message);
                    NotifyUsers(CreateMessageModel("Info!", message, Constants.ERROR_LEVEL.INFO));
                    break;
                case Constants.ERROR_LEVEL.WARNING:
                    StepLogger.LogWarning(message);
                    NotifyUsers(CreateMessageModel("Warning!", message, Constants.ERROR_LEVEL.WARNING));
                    break;
                case Constants.ERROR_LEVEL.ERROR:
                    StepLogger.LogError(message);
                    NotifyUsersAndClose(CreateMessageModel("Error!", message, Constants.ERROR_LEVEL.ERROR));
                    break;
                case Constants.ERROR_LEVEL.FATAL:
                    StepLogger.LogFatal(message);
                    // With beforeFormReady the process ends with exit code 1 right after the box
                    // is closed; otherwise the error only goes out as a SEND_MESSAGE event.
                    if (!MessageBoxShow)
                    {
                        MessageBoxShow = true;
                        NotifyUsersAndClose(CreateMessageModel("Fatal Error!", message, Constants.ERROR_LEVEL.FATAL), beforeFormReady);
                        if (beforeFormReady) Environment.Exit(1);
                    }
                    break;
                // Any other level is treated as fatal, but unlike FATAL it never exits the
                // process.
                default:
                    StepLogger.LogFatal(message);
                    if (!MessageBoxShow)
                    {
                        MessageBoxShow = true;
                        NotifyUsersAndClose(CreateMessageModel("Generic Error!", message, Constants.ERROR_LEVEL.FATAL), beforeFormReady);
                    }
                    break;
            }
        }

        private static void LogAndNotifyUsers(ErrorMessageModel error)
        {
            StepLogger.LogMessage(error.Message, error.ErrorLevel);
            NotifyUsersAndClose(error);
        }

        private static void NotifyUsers(ErrorMessageModel error, bool beforeFormReady = false)
        {
            if (beforeFormReady)
            {
                MessageBox.Show(new Form() { TopMost = true }, error.Message, error.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageServices.Current.Publish("SEND_MESSAGE", null, error);
            }
        }

        private static void NotifyUsersAndClose(ErrorMessageModel error, bool beforeFormReady = false)
        {
            if (beforeFormReady)
            {
                // Threads are told to stop before the blocking box, and the server after it
                // closes; a new TopMost form is the owner so the box shows above other windows
                // even with no main form.
                MessageServices.Current.Publish("SEND_STOP_THREADS", null, null);
                MessageBox.Show(new Form() { TopMost = true }, error.Message, error.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageServices.Current.Publish("STOP_SERVER", null, null);
            }
            else
            {
                MessageServices.Current.Publish("SEND_MESSAGE", null, error);
            }
        }

        private static ErrorMessageModel CreateMessageModel(string title, string message, Constants.ERROR_LEVEL level, string methodName = "")
        {
            if (methodName != "") message = message + " | " + methodName;
            return new ErrorMessageModel()
            {
                Title = title,
                Message = message,
                ErrorLevel = level
            };
        }
        public static string GetExceptionMethodName(Exception ex)
        {
            // Frames come from the exception's own trace, so the first is the method where it was
            // thrown; with no frames the result is null and the message ends in an empty part.
            StackTrace stackTrace = new StackTrace(ex, true);
            var frames = stackTrace.GetFrames() ?? new StackFrame[0];
            Console.WriteLine(frames.Count());
            foreach (var item in frames)
            {
                MethodBase method = item.GetMethod();
                Console.WriteLine(method.Name);
            }
            return frames.FirstOrDefault()?.GetMethod().Name;
        }

    }
}
