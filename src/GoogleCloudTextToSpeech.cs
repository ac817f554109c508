/*
 * Builds HTTP POST requests for the Google Cloud Text-to-Speech synthesize endpoint and reads the
 * audio back out of the reply. GetTTs packs text, voice gender, language and sample rate into
 * nested serializable classes, which CreateApiRequest turns into a UTF-8 JSON body with
 * JsonUtility. The caller must send the returned request and, once it has finished, pass it to
 * GetAudio, which parses the JSON reply and returns its audioContent string. No state is kept
 * between calls.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class GoogleCloudTextToSpeech
{
    /// <summary>
    /// A string body is sent as is, any other object is serialized with JsonUtility, and a null or
    /// empty body gives the upload handler no data.
    /// </summary>
    private static UnityWebRequest CreateApiRequest(string url, string method, System.Object body)
    {
        string data = null;
        if (body is string)
        {
            data = (string)body;
        }
        else if (body != null)
        {
            data = JsonUtility.ToJson(body);
        }
        Debug.Log(data);
        UnityWebRequest request = new UnityWebRequest
        {
            url = url,
            method = method,
            downloadHandler = new DownloadHandlerBuffer(),
            uploadHandler = new UploadHandlerRaw(string.IsNullOrEmpty(data) ? null : Encoding.UTF8.GetBytes(data))
        };
        request.SetRequestHeader("Accept", "application/json");
        request.SetRequestHeader("Content-Type", "application/json");
        // UnityWebRequest.timeout is in seconds, so a request is aborted after one minute.
        request.timeout = 60;
        return request;
    }

    [System.Serializable]
    public class AudioResponse
    {
        public string audioContent;
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechInput
    {
        public string text;
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechAudioConfig
    {
        /// <summary>
        /// JsonUtility writes this field even when unset, so every request asks for LINEAR16;
        /// GetTTs passes 0 for sampleRateHertz unless the caller sets it.
        /// </summary>
        public string audioEncoding = "LINEAR16";
        public int sampleRateHertz;
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechVoice
    {
        public GoogleCloudTextToSpeechVoice(bool maleGender, string languageCode)
        {
            // Only en-US gets a fixed voice name, D for male and C for female; any other language
            // gets an empty name. For example, (true, "fr-FR") gives name "" and ssmlGender
            // "MALE".
            name = languageCode != "en-US" ? "" : maleGender ? "en-US-Standard-D" : "en-US-Standard-C";
            ssmlGender = maleGender ? "MALE" : "FEMALE";
            this.languageCode = languageCode;
        }

        public string name;
        public string ssmlGender;
        public string languageCode = "en-US";
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechRequestData
    {
        public GoogleCloudTextToSpeechInput input;
        public GoogleCloudTextToSpeechVoice voice;
        public GoogleCloudTextToSpeechAudioConfig audioConfig;

        public GoogleCloudTextToSpeechRequestData(string text, bool maleGender, string languageCode, int sampleRateHertz)
        {
            input = new GoogleCloudTextToSpeechInput { text = text };
            voice = new GoogleCloudTextToSpeechVoice(maleGender, languageCode);
            audioConfig = new GoogleCloudTextToSpeechAudioConfig { sampleRateHertz = sampleRateHertz };
        }
    }

    public static UnityWebRequest GetTTs(string text, bool maleGender, string languageCode = "en-US", int sampleRateHertz = 0)
    {
        GoogleCloudTextToSpeechRequestData data = new GoogleCloudTextToSpeechRequestData(text, maleGender, languageCode, sampleRateHertz);
        return CreateApiRequest("https://texttospeech.googleapis.com/v1/text:synthesize?key=YOUR_GOOGLE_API_KEY", "POST", data);
    }

    public static string GetAudio(UnityWebRequest request)
    {
        // Reads the downloaded body, so call this only after the request has completed; the audio
        // is returned still encoded as the API sent it, and decoding is left to the caller.
        return JsonUtility.FromJson<AudioResponse>(request.downloadHandler.text).audioContent;
    }
}
