/*
 * Holds one language pack's ISO identifier and display name.
 */
namespace Step.Model.DTOModels
{
    public class DTOLanguageModel
    {
        public string IsoId { get; set; }
        public string Name { get; set; }
    }
}
