/*
 * Enumerations of the Text-to-Speech REST API, each value named as the service spells it.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Enumerators
    {
        public enum AudioEncoding
        {
            LINEAR16
        }

        public enum SsmlVoiceGender
        {
            MALE,
            FEMALE
        }
    }
}
