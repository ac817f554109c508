/*
 * Builds two lookup tables for sound effects that can be written inline in text, using clips
 * assigned in the Unity Inspector. SetupInlineSfxForFrontEnd returns plain string pairs: a menu
 * label and a bracketed token such as "(Cat)". SetupInlineSfx returns AudioManager.SfxReplacement
 * entries, each pairing a lowercase phrase with the text to show and the clip or clip array to
 * play. Every front-end token, lowercased and with its parentheses removed, equals one of the
 * phrases in the second table, so the two lists must be edited together. Both methods build new
 * lists on every call and keep no copy, apart from the gasp array that SetupInlineSfx refreshes
 * each time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only serialized clip references, one derived array and the two table builders; nothing
/// here plays audio itself.
/// </summary>
public class InlineSfxV2 : Singleton<InlineSfxV2>
{

    /// <summary>
    /// Single-clip effects, filled in the Inspector; a slot left empty stays null and is passed
    /// into the replacement table unchanged.
    /// </summary>
    [SerializeField] private AudioClip alert;
    [SerializeField] private AudioClip bombDrop;
    [SerializeField] private AudioClip catMeow;
    [SerializeField] private AudioClip clockTicking;
    [SerializeField] private AudioClip crowdExcited;
    /// <summary>
    /// Array fields carry several variants of one effect, and SetupInlineSfx hands the whole array
    /// to SfxReplacement rather than one chosen clip.
    /// </summary>
    [SerializeField] private AudioClip[] crowdLaughing;
    [SerializeField] private AudioClip[] dogBark;
    [SerializeField] private AudioClip explosion;
    [SerializeField] private AudioClip gaspFemale;
    [SerializeField] private AudioClip gaspMale;
    [SerializeField] private AudioClip kiss;
    [SerializeField] private AudioClip peelOut;
    [SerializeField] private AudioClip recordScratch;
    [SerializeField] private AudioClip splat;
    [SerializeField] private AudioClip thunder;
    [SerializeField] private AudioClip tireScreech;
    [SerializeField] private AudioClip vomit;
    [SerializeField] private AudioClip zombie;
    /// <summary>
    /// The Header attribute only adds a heading above the following fields in the Inspector; it has
    /// no effect at runtime.
    /// </summary>
    [Header("V2.0")]
    [SerializeField] private AudioClip airHorn;
    [SerializeField] private AudioClip[] carBrakes;
    /// <summary>
    /// Used for the "silence" phrase, whose display text is "..." rather than a bracketed label.
    /// </summary>
    [SerializeField] private AudioClip silence;
    [SerializeField] private AudioClip chainsaw;
    [SerializeField] private AudioClip crickets;
    [SerializeField] private AudioClip[] gunCocking;
    [SerializeField] private AudioClip musicDramaticReveal;
    [SerializeField] private AudioClip musicFogHorn;
    [SerializeField] private AudioClip musicMoreYouKnow;
    [SerializeField] private AudioClip danceMusic;
    [SerializeField] private AudioClip suspenseMusic;
    [SerializeField] private AudioClip jazzBass;
    [SerializeField] private AudioClip noisemaker;
    [SerializeField] private AudioClip[] punch;
    [SerializeField] private AudioClip rimshot;
    [SerializeField] private AudioClip bite;
    [SerializeField] private AudioClip bruh;
    [SerializeField] private AudioClip buzzer;
    [SerializeField] private AudioClip[] glassBreaking;
    [SerializeField] private AudioClip cartoonBong;
    [SerializeField] private AudioClip cartoonLaugh;
    [SerializeField] private AudioClip cartoonRun;
    [SerializeField] private AudioClip cartoonSlip;
    [SerializeField] private AudioClip cartoonFall;
    [SerializeField] private AudioClip cartoonSquirt;
    [SerializeField] private AudioClip cartoonWow;
    [SerializeField] private AudioClip cartoonYay;
    [SerializeField] private AudioClip cartoonYeeHaw;
    [SerializeField] private AudioClip drumRoll;
    [SerializeField] private AudioClip fartReverb;
    [SerializeField] private AudioClip fishGag;
    [SerializeField] private AudioClip finishHim;
    [SerializeField] private AudioClip voGameOver;
    [SerializeField] private AudioClip voReadyFight;
    [SerializeField] private AudioClip voYouLose;
    [SerializeField] private AudioClip[] machineGun;
    [SerializeField] private AudioClip phone;
    [SerializeField] private AudioClip[] gunRicochet;
    [SerializeField] private AudioClip sadTrombone;
    [SerializeField] private AudioClip slideWhistleUp;
    [SerializeField] private AudioClip slideWhistleDown;
    [SerializeField] private AudioClip yeet;

    /// <summary>
    /// Not serialized; it combines gaspFemale and gaspMale into one array for the plain "gasp"
    /// phrase. It stays null until SetupInlineSfx has run at least once.
    /// </summary>
    private AudioClip[] gasp;

    /// <summary>
    /// Produces the list a user-facing picker can show: each entry has exactly two keys, "display"
    /// for the label and "replacement" for the token inserted into text. Nothing here touches
    /// clips, so it can be called before the Inspector fields are checked.
    /// </summary>
    public List<Dictionary<string, string>> SetupInlineSfxForFrontEnd()
    {
        // A new list per call, so callers may sort or trim their copy without affecting later
        // calls.
        List<Dictionary<string, string>> inlineSounds = new List<Dictionary<string, string>>();
        // Entries are appended in a fixed order and returned in that same order; the list is not
        // sorted.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Alert" },
            { "replacement", "(Alert)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Bomb Dropping" },
            { "replacement", "(Bomb Dropping)" }
        });
        // The label and the token may differ: "Cat Meowing" inserts "(Cat)", and lowercasing and
        // dropping the parentheses gives "cat", a phrase that SetupInlineSfx maps to catMeow.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cat Meowing" },
            { "replacement", "(Cat)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Clock" },
            { "replacement", "(Clock)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Crowd Excited" },
            { "replacement", "(Crowd Excited)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Crowd Laughing" },
            { "replacement", "(Crowd Laughing)" }
        });
        // Same pattern as the cat entry: the token "(Dog)" corresponds to the "dog" phrase, one of
        // several aliases tied to the dogBark array.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Dog Barking" },
            { "replacement", "(Dog)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Explosion" },
            { "replacement", "(Explosion)" }
        });
        // The two gasp entries point at the gender-specific phrases "female gasp" and "male gasp";
        // the combined "gasp" phrase has no menu entry of its own.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Gasp - Female" },
            { "replacement", "(Female Gasp)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Gasp - Male" },
            { "replacement", "(Male Gasp)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Kiss" },
            { "replacement", "(Kiss)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Car Peels Out" },
            { "replacement", "(Peel Out)" }
        });
        // The short token "(Record)" corresponds to the alias "record" rather than to "record
        // scratch"; both reach the same clip.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Record Scratch" },
            { "replacement", "(Record)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Splat" },
            { "replacement", "(Splat)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Thunder" },
            { "replacement", "(Thunder)" }
        });
        // This entry and "Car Tires Screech" below are separate effects: "tire screech" uses the
        // tireScreech clip, while "tires screech" uses the carBrakes array.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Tire Screech" },
            { "replacement", "(Tire Screech)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Vomit" },
            { "replacement", "(Vomit)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Zombie" },
            { "replacement", "(Zombie)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Air Horn" },
            { "replacement", "(Air Horn)" }
        });
        // The label is lowercase "silence", unlike the other labels; its token "(Silence)"
        // corresponds to the "silence" phrase, whose display text in the second table is "...".
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "silence" },
            { "replacement", "(Silence)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Car Tires Screech" },
            { "replacement", "(Tires Screech)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Chainsaw" },
            { "replacement", "(Chainsaw)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Crickets" },
            { "replacement", "(Crickets)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Gun Cocking" },
            { "replacement", "(Gun Cocking)" }
        });
        // Menu tokens can be shorter than the label: "(Dramatic)" corresponds to the phrase
        // "dramatic", which shows as "(Dramatic Reveal Music)".
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - Dramatic Reveal" },
            { "replacement", "(Dramatic)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - Foghorn" },
            { "replacement", "(Foghorn Music)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - Dance" },
            { "replacement", "(Dance Music)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - Suspense" },
            { "replacement", "(Suspense)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - Jazz Bass" },
            { "replacement", "(Jazz Bass)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Music - The More You Know" },
            { "replacement", "(More You Know)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Party Noisemaker" },
            { "replacement", "(Noisemaker)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Punch" },
            { "replacement", "(Punch)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Rim Shot" },
            { "replacement", "(Rim Shot)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Bite" },
            { "replacement", "(Bite)" }
        });
        // The escaped quotes put literal quotation marks into the label only; the token stays
        // "(Bruh)" with no quotes.
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "\"Bruh\"" },
            { "replacement", "(Bruh)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Buzzer" },
            { "replacement", "(Buzzer)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Glass Breaking" },
            { "replacement", "(Glass Breaking)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Bong" },
            { "replacement", "(Cartoon Bong)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Laugh" },
            { "replacement", "(Cartoon Laugh)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Run" },
            { "replacement", "(Cartoon Run)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Slip" },
            { "replacement", "(Cartoon Slip)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Fall" },
            { "replacement", "(Cartoon Fall)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon Squirt" },
            { "replacement", "(Cartoon Squirt)" }
        });
        // Same escaping as above: the label reads Cartoon "Wow", while the token "(Wow)"
        // corresponds to the phrase "wow".
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon \"Wow\"" },
            { "replacement", "(Wow)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon \"Yay\"" },
            { "replacement", "(Yay)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Cartoon \"YeeHaw\"" },
            { "replacement", "(YeeHaw)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Drum Roll" },
            { "replacement", "(Drum Roll)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Fart with Reverb" },
            { "replacement", "(Fart Reverb)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Fish Gag" },
            { "replacement", "(Fish Gag)" }
        });
        // The "Video Game" prefix is only part of the label; the token "(Finish Him)" corresponds
        // to the plain phrase "finish him".
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Video Game - \"Finish Him\"" },
            { "replacement", "(Finish Him)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Video Game - \"Game Over\"" },
            { "replacement", "(Game Over)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Video Game - \"Ready Fight\"" },
            { "replacement", "(Ready Fight)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Video Game - \"You Lose\"" },
            { "replacement", "(You Lose)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Machine Gun" },
            { "replacement", "(Machine Gun)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Phone Ringing" },
            { "replacement", "(Phone)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Gun Ricochet" },
            { "replacement", "(Ricochet)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Sad Trombone" },
            { "replacement", "(Sad Trombone)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "\"Yeet\"" },
            { "replacement", "(Yeet)" }
        });
        // "(Whistle Up)" and "(Whistle Down)" correspond to the phrases "whistle up" and "whistle
        // down", not to the longer display texts "(Slide Whistle Up)" and "(Slide Whistle Down)".
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Slide Whistle Up" },
            { "replacement", "(Whistle Up)" }
        });
        inlineSounds.Add(new Dictionary<string, string>()
        {
            { "display", "Slide Whistle Down" },
            { "replacement", "(Whistle Down)" }
        });
        // The caller receives the only reference to this list; no field keeps it.
        return inlineSounds;
    }

    /// <summary>
    /// Builds the full phrase-to-sound table from the current Inspector clips. It should be called
    /// after the serialized fields are set, because it copies their current references into the
    /// entries and into gasp. Several phrases may share one clip and one display text, and a phrase
    /// may name a single clip or an array.
    /// </summary>
    public List<AudioManager.SfxReplacement> SetupInlineSfx()
    {
        // Rebuilt on each call, so reassigning gaspFemale or gaspMale later takes effect only on
        // the next call. If either slot is empty, the array holds a null in that position.
        gasp = new AudioClip[] { gaspFemale, gaspMale };
        // Entries are appended in source order, and no check here stops two entries from using the
        // same phrase.
        List<AudioManager.SfxReplacement> replacements = new List<AudioManager.SfxReplacement>();
        /* Single Sfx Clip along with multiple synonyms (aliases) that can be passed in */
        replacements.Add(new AudioManager.SfxReplacement("air horn", "(Air Horn)", airHorn));
        // "air horn" and "airhorn" are two spellings of one effect and share the same clip and
        // display text, so a change to one should be mirrored in the other.
        replacements.Add(new AudioManager.SfxReplacement("airhorn", "(Air Horn)", airHorn));
        replacements.Add(new AudioManager.SfxReplacement("alert", "(Alert)", alert));
        replacements.Add(new AudioManager.SfxReplacement("bomb drop", "(Bomb Dropping)", bombDrop));
        replacements.Add(new AudioManager.SfxReplacement("bomb dropping", "(Bomb Dropping)", bombDrop));
        // Aliases of one clip need not share display text: "cat" shows "(Cat Meow)", while "meow"
        // and "cat meows" show "(Cat Meows)".
        replacements.Add(new AudioManager.SfxReplacement("cat", "(Cat Meow)", catMeow));
        replacements.Add(new AudioManager.SfxReplacement("meow", "(Cat Meows)", catMeow));
        replacements.Add(new AudioManager.SfxReplacement("cat meows", "(Cat Meows)", catMeow));
        replacements.Add(new AudioManager.SfxReplacement("clock", "(Clock Ticking)", clockTicking));
        replacements.Add(new AudioManager.SfxReplacement("clock ticking", "(Clock Ticking)", clockTicking));
        // crowdLaughing is an array, so this call uses the SfxReplacement form that takes
        // AudioClip[]; single-clip fields use the other form.
        replacements.Add(new AudioManager.SfxReplacement("crowd laughs", "(Crowd Laughing)", crowdLaughing));
        replacements.Add(new AudioManager.SfxReplacement("crowd laughing", "(Crowd Laughing)", crowdLaughing));
        replacements.Add(new AudioManager.SfxReplacement("crowd excited", "(Crowd Excited)", crowdExcited));
        // Five phrases, from "dog" to "barking", all lead to the dogBark array with the display
        // text "(Dog Barking)".
        replacements.Add(new AudioManager.SfxReplacement("dog", "(Dog Barking)", dogBark));
        replacements.Add(new AudioManager.SfxReplacement("dog bark", "(Dog Barking)", dogBark));
        replacements.Add(new AudioManager.SfxReplacement("dog barking", "(Dog Barking)", dogBark));
        replacements.Add(new AudioManager.SfxReplacement("bark", "(Dog Barking)", dogBark));
        replacements.Add(new AudioManager.SfxReplacement("barking", "(Dog Barking)", dogBark));
        replacements.Add(new AudioManager.SfxReplacement("explosion", "(Explosion)", explosion));
        // "female gasp" and "male gasp" each pass a single clip, while "gasp" below passes the
        // combined array built at the top of this method; all three show "(Gasp)".
        replacements.Add(new AudioManager.SfxReplacement("female gasp", "(Gasp)", gaspFemale));
        replacements.Add(new AudioManager.SfxReplacement("male gasp", "(Gasp)", gaspMale));
        // This is the only use of the gasp field, which is why it must be assigned before this
        // line runs.
        replacements.Add(new AudioManager.SfxReplacement("gasp", "(Gasp)", gasp));
        replacements.Add(new AudioManager.SfxReplacement("kiss", "(Kiss)", kiss));
        replacements.Add(new AudioManager.SfxReplacement("peel out", "(Car Peels Out)", peelOut));
        replacements.Add(new AudioManager.SfxReplacement("car peels out", "(Car Peels Out)", peelOut));
        replacements.Add(new AudioManager.SfxReplacement("record scratch", "(Record Scratch)", recordScratch));
        replacements.Add(new AudioManager.SfxReplacement("record", "(Record Scratch)", recordScratch));
        replacements.Add(new AudioManager.SfxReplacement("splat", "(Splat)", splat));
        replacements.Add(new AudioManager.SfxReplacement("thunder", "(Thunder)", thunder));
        replacements.Add(new AudioManager.SfxReplacement("tire screech", "(Tire Screech)", tireScreech));
        // Six phrases (vomit, vomits, vomiting, barf, barfs, barfing) map to one clip with the
        // display text "(Vomiting)".
        replacements.Add(new AudioManager.SfxReplacement("vomit", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("vomits", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("vomiting", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("barf", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("barfs", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("barfing", "(Vomiting)", vomit));
        replacements.Add(new AudioManager.SfxReplacement("zombie", "(Zombie Groans)", zombie));
        replacements.Add(new AudioManager.SfxReplacement("zombie groans", "(Zombie Groans)", zombie));
        // The field name and the phrases differ: carBrakes supplies the sound for "car tires",
        // "car tires screech" and "tires screech".
        replacements.Add(new AudioManager.SfxReplacement("car tires", "(Car Tires Screech)", carBrakes));
        replacements.Add(new AudioManager.SfxReplacement("car tires screech", "(Car Tires Screech)", carBrakes));
        replacements.Add(new AudioManager.SfxReplacement("tires screech", "(Car Tires Screech)", carBrakes));
        // The only entry whose display text is not in parentheses: "silence" shows "..." and plays
        // the silence clip.
        replacements.Add(new AudioManager.SfxReplacement("silence", "...", silence));
        replacements.Add(new AudioManager.SfxReplacement("chainsaw", "(Chainsaw)", chainsaw));
        replacements.Add(new AudioManager.SfxReplacement("crickets", "(Crickets)", crickets));
        replacements.Add(new AudioManager.SfxReplacement("gun cocking", "(Gun Cocking)", gunCocking));
        // Music entries use short phrases: "dramatic" plays musicDramaticReveal and shows
        // "(Dramatic Reveal Music)".
        replacements.Add(new AudioManager.SfxReplacement("dramatic", "(Dramatic Reveal Music)", musicDramaticReveal));
        replacements.Add(new AudioManager.SfxReplacement("foghorn music", "(Foghorn Music)", musicFogHorn));
        replacements.Add(new AudioManager.SfxReplacement("more you know", "(More You Know Music)", musicMoreYouKnow));
        replacements.Add(new AudioManager.SfxReplacement("dance music", "(Dance Music)", danceMusic));
        // "suspense" and "suspense music" share the clip and the display text "(Suspenseful
        // Music)".
        replacements.Add(new AudioManager.SfxReplacement("suspense", "(Suspenseful Music)", suspenseMusic));
        replacements.Add(new AudioManager.SfxReplacement("suspense music", "(Suspenseful Music)", suspenseMusic));
        replacements.Add(new AudioManager.SfxReplacement("jazz bass", "(Jazz Bass)", jazzBass));
        // "jazz" is a shorter alias for "jazz bass" with the same clip and display text.
        replacements.Add(new AudioManager.SfxReplacement("jazz", "(Jazz Bass)", jazzBass));
        replacements.Add(new AudioManager.SfxReplacement("noisemaker", "(Party Noisemaker)", noisemaker));
        replacements.Add(new AudioManager.SfxReplacement("punch", "(Punch)", punch));
        replacements.Add(new AudioManager.SfxReplacement("rimshot", "(Rim Shot)", rimshot));
        replacements.Add(new AudioManager.SfxReplacement("rim shot", "(Rim Shot)", rimshot));
        replacements.Add(new AudioManager.SfxReplacement("buzzer", "(Buzzer)", buzzer));
        replacements.Add(new AudioManager.SfxReplacement("bite", "(Bite)", bite));
        replacements.Add(new AudioManager.SfxReplacement("bruh", "(Bruh)", bruh));
        replacements.Add(new AudioManager.SfxReplacement("glass breaking", "(Glass Breaking)", glassBreaking));
        replacements.Add(new AudioManager.SfxReplacement("cartoon bong", "(Cartoon Bong)", cartoonBong));
        replacements.Add(new AudioManager.SfxReplacement("cartoon laugh", "(Cartoon Laugh)", cartoonLaugh));
        replacements.Add(new AudioManager.SfxReplacement("cartoon run", "(Cartoon Run)", cartoonRun));
        replacements.Add(new AudioManager.SfxReplacement("cartoon slip", "(Cartoon Slip)", cartoonSlip));
        replacements.Add(new AudioManager.SfxReplacement("cartoon fall", "(Cartoon Fall)", cartoonFall));
        replacements.Add(new AudioManager.SfxReplacement("cartoon squirt", "(Cartoon Squirt)", cartoonSquirt));
        // The cartoon interjections drop the "cartoon" prefix in their phrases: "wow", "yay" and
        // "yeehaw" map to cartoonWow, cartoonYay and cartoonYeeHaw.
        replacements.Add(new AudioManager.SfxReplacement("wow", "(Wow)", cartoonWow));
        replacements.Add(new AudioManager.SfxReplacement("yay", "(Yay)", cartoonYay));
        replacements.Add(new AudioManager.SfxReplacement("yeehaw", "(YeeHaw)", cartoonYeeHaw));
        replacements.Add(new AudioManager.SfxReplacement("drum roll", "(Drum Roll)", drumRoll));
        replacements.Add(new AudioManager.SfxReplacement("fart reverb", "(Reverberating Fart)", fartReverb));
        replacements.Add(new AudioManager.SfxReplacement("fish gag", "(Fish Gagging)", fishGag));
        // The voice-clip phrases ("finish him", "game over", "ready fight", "you lose") carry no
        // "video game" prefix, matching the front-end tokens.
        replacements.Add(new AudioManager.SfxReplacement("finish him", "(Finish Him)", finishHim));
        replacements.Add(new AudioManager.SfxReplacement("game over", "(Game Over)", voGameOver));
        // The display text adds punctuation, "(Ready, Fight)", although the phrase and the
        // front-end token have none.
        replacements.Add(new AudioManager.SfxReplacement("ready fight", "(Ready, Fight)", voReadyFight));
        replacements.Add(new AudioManager.SfxReplacement("you lose", "(You Lose)", voYouLose));
        replacements.Add(new AudioManager.SfxReplacement("machine gun", "(Machine Gun)", machineGun));
        replacements.Add(new AudioManager.SfxReplacement("phone", "(Phone Ringing)", phone));
        // "ricochet" and "gun ricochet" share the gunRicochet array and the display text
        // "(Ricochet)".
        replacements.Add(new AudioManager.SfxReplacement("ricochet", "(Ricochet)", gunRicochet));
        replacements.Add(new AudioManager.SfxReplacement("gun ricochet", "(Ricochet)", gunRicochet));
        replacements.Add(new AudioManager.SfxReplacement("sad trombone", "(Sad Trombone)", sadTrombone));
        replacements.Add(new AudioManager.SfxReplacement("yeet", "(Yeet)", yeet));
        replacements.Add(new AudioManager.SfxReplacement("whistle up", "(Slide Whistle Up)", slideWhistleUp));
        replacements.Add(new AudioManager.SfxReplacement("whistle down", "(Slide Whistle Down)", slideWhistleDown));

        // The list holds only references to the clips and arrays; reassigning a field later does
        // not change entries already returned.
        return replacements;
    }
}
