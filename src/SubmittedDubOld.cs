/*
 * Older dub model that carries recorded voice-over bytes. The constructor decodes the bytes in the
 * background, so decodedVoiceOver remains null until the decode callback runs. If no bytes are
 * supplied, it stays null.
 */
using UnityEngine;

public class SubmittedDubOld
{
    public string id;
    public string userId;
    public string movie;
    public string dub;
    public byte[] encodedVoiceOver;
    public float[] decodedVoiceOver;

    public SubmittedDubOld()
    {
        
    }
    
    public SubmittedDubOld(string id, string userId, string movie, string dub, byte[] encodedVoiceOver)
    {
        this.id = id;
        this.userId = userId;
        this.movie = movie;
        this.dub = dub;
        this.encodedVoiceOver = encodedVoiceOver;
        
        if (this.encodedVoiceOver != null)
        {
            AudioUtil.Decode(this.encodedVoiceOver, floats =>
            {
                decodedVoiceOver = floats;
            });
        }
    }
}
