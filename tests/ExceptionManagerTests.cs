/*
 * Checks that StepLogger writes each level to Step.log beside the program. Also checks that
 * ExceptionManager both logs and publishes an ErrorMessageModel under SEND_MESSAGE on the shared
 * bus. Published gathers the payloads produced by one action, and LogText reads the log after a
 * flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Step.Model;
using Step.Utils;
using TeamDev.SDK.MVVM;
using Xunit;

public class ExceptionManagerTests
{
    static string LogText()
    {
        // Flushing first puts buffered entries on disk before the file is read.
        NLog.LogManager.Flush();
        return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Step.log"));
    }

    static List<ErrorMessageModel> Published(Action report)
    {
        var published = new List<ErrorMessageModel>();
        // Each call subscribes a new handler that is never removed, so earlier lists keep growing.
        // Assert.Single on this list counts only messages sent after this subscription.
        MessageServices.Current.Subscribe("SEND_MESSAGE", (sender, payload) => published.Add((ErrorMessageModel)payload));
        report();
        return published;
    }

    [Theory]
    [InlineData(Constants.ERROR_LEVEL.INFO, "INFO")]
    [InlineData(Constants.ERROR_LEVEL.WARNING, "WARN")]
    [InlineData(Constants.ERROR_LEVEL.ERROR, "ERROR")]
    [InlineData(Constants.ERROR_LEVEL.FATAL, "FATAL")]
    public void StepLogger_WritesEachLevelToTheLogFile(Constants.ERROR_LEVEL level, string logLevel)
    {
        var message = "logged at " + level;
        StepLogger.LogMessage(message, level);
        // NLog names WARNING as WARN, and entries appear as level|logger|message.
        Assert.Contains(logLevel + "|Step.Utils.StepLogger|" + message, LogText());
    }

    [Theory]
    [InlineData(Constants.ERROR_LEVEL.INFO, "Info!")]
    [InlineData(Constants.ERROR_LEVEL.WARNING, "Warning!")]
    [InlineData(Constants.ERROR_LEVEL.ERROR, "Error!")]
    public void ManageError_LogsAndPublishesTheMessage(Constants.ERROR_LEVEL level, string title)
    {
        var message = "reported at " + level;
        var published = Published(() => ExceptionManager.ManageError(level, message));
        var error = Assert.Single(published);
        Assert.Equal(title, error.Title);
        Assert.Equal(message, error.Message);
        Assert.Equal(level, error.ErrorLevel);
        Assert.Contains("|" + message, LogText());
    }

    static void ReadSettings()
    {
        throw new InvalidOperationException("outer failure", new IOException("inner failure"));
    }

    [Fact]
    public void ManageException_ReportsTheInnerMessageAndTheMethod()
    {
        var published = Published(() =>
        {
            try { ReadSettings(); }
            catch (Exception exception) { ExceptionManager.ManageException(Constants.ERROR_LEVEL.WARNING, exception); }
        });
        // The published message joins the outer message, the inner exception's message and the
        // throwing method's name with " | ".
        Assert.Equal("outer failure | inner failure | ReadSettings", Assert.Single(published).Message);
    }

    [Fact]
    public void ManageError_PublishesAFatalErrorOnce()
    {
        var published = Published(() =>
        {
            ExceptionManager.ManageError(Constants.ERROR_LEVEL.FATAL, "first fatal");
            ExceptionManager.ManageError(Constants.ERROR_LEVEL.FATAL, "second fatal");
        });
        // Only the first fatal error is published; the second is still written to the log at
        // FATAL.
        Assert.Equal("Fatal Error!", Assert.Single(published).Title);
        Assert.Contains("FATAL|Step.Utils.StepLogger|second fatal", LogText());
    }
}
