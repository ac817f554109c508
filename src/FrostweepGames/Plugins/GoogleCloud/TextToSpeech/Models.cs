/*
 * Plain data classes for the Text-to-Speech REST payloads. Voice listings, synthesis results and
 * errors each carry a requestId, and VoiceConfig selects a voice by language code, name and
 * gender.
 */
using UnityEngine;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Voice
    {
        /// <summary>
        /// A single voice can serve several language codes.
        /// </summary>
        public string[] languageCodes;
        public string name;
        public Enumerators.SsmlVoiceGender ssmlGender;
        public double naturalSampleRateHertz;
    }

    public class GetVoicesResponse
    {
        public long requestId;
        public Voice[] voices;
    }
    public class PostSynthesizeResponse
    {
        public long requestId;
        public string audioContent;
    }
    public class ErrorReponse
    {
        public long requestId;
        public string error;
    }
    public class VoiceConfig
    {
        public string languageCode;
        public string name;
        public Enumerators.SsmlVoiceGender gender;
    }
}
