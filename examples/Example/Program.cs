/*
 * Prints what the Step libraries report for language packs, a licence password and the PC licence
 * stored in the registry. Console handlers are subscribed on the message bus first, so messages
 * published later, such as the warning for a refused password, reach them. The culture and the
 * password come from the first two arguments and default to en-US and an empty password.
 */
using System;
using System.Linq;
using Step.Model;
using Step.Utils;
using TeamDev.SDK.MVVM;

namespace Step.Example
{
    static class Program
    {
        //Usage: Example.exe [culture] [licence password] [--fatal]
        static void Main(string[] args)
        {
            MessageServices.Current.Subscribe("SEND_MESSAGE", (sender, payload) =>
            {
                // Every SEND_MESSAGE payload is cast to ErrorMessageModel, so publishing any other
                // type under this key throws inside this handler.
                var error = (ErrorMessageModel)payload;
                Console.WriteLine($"SEND_MESSAGE: {error.Title} {error.Message}");
            });
            MessageServices.Current.Subscribe("SEND_STOP_THREADS", (sender, payload) => Console.WriteLine("SEND_STOP_THREADS"));
            MessageServices.Current.Subscribe("STOP_SERVER", (sender, payload) => Console.WriteLine("STOP_SERVER"));

            foreach (var pack in LanguageController.GetLanguageListFromDirectory())
                Console.WriteLine($"Language pack: {pack.IsoId} {pack.Name}");
            var language = args.Length > 0 ? args[0] : "en-US";
            if (LanguageController.LanguageIsAvailable(language))
                foreach (var translation in LanguageController.GetTranslationsFromFile(language))
                    Console.WriteLine($"{translation.Key} = {translation.Value}");
            else Console.WriteLine($"No language pack for {language}");

            var password = args.Length > 1 ? args[1] : "";
            // The numeric serial is discarded. A refused password goes to ExceptionManager at
            // WARNING level, which publishes a SEND_MESSAGE that the handler above prints.
            if (CandiesController.LincensePasswordDecode(password, out var serial, out _, out var command, out var parameter))
                Console.WriteLine($"Licence password: serial {serial}, command {command}, parameter {parameter}");
            else ExceptionManager.ManageError(Constants.ERROR_LEVEL.WARNING, "Licence password refused: " + password);

            if (CandiesController.GetPCLincense(false, out _, out var pcSerial, out var days))
                Console.WriteLine($"PC licence: serial {pcSerial}, {days} days from 01/01/2000");
            else Console.WriteLine("No PC licence in the registry");

            // Contains scans every argument, so --fatal works in any position; given first, it is
            // also taken as the culture name.
            if (args.Contains("--fatal"))
                ExceptionManager.ManageError(Constants.ERROR_LEVEL.FATAL, "Fatal error before the form is ready", true);
        }
    }
}
