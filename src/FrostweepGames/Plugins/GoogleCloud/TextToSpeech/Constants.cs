/*
 * Endpoint URLs and request defaults for the Text-to-Speech REST API. Both URLs are built from
 * API_VERSION at compile time, so one edit changes them together.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Constants
    {
        public const string   API_VERSION = "v1";
        public const string   POST_TEXT_SYNTHESIZE = "https://texttospeech.googleapis.com/" + API_VERSION + "/text:synthesize";
        public const string   GET_LIST_VOICES = "https://texttospeech.googleapis.com/" + API_VERSION + "/voices";
        public const string   API_KEY_PARAM = "?key=";
        public const Enumerators.AudioEncoding DEFAULT_AUDIO_ENCODING = Enumerators.AudioEncoding.LINEAR16;
        /// <summary>
        /// The float literal widens exactly to double.
        /// </summary>
        public const double DEFAULT_SAMPLE_RATE = 16000f;
        public const double DEFAULT_VOLUME_GAIN_DB = 0f;
    }
}
