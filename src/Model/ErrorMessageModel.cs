/*
 * Carries a titled message and its severity as a bus payload.
 */
namespace Step.Model
{
    public class ErrorMessageModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Constants.ERROR_LEVEL ErrorLevel { get; set; }
    }
}
