/*
 * Checks that a dub's voice gender and time window come from the clip's name: once through the dub
 * block that SRTParser gives for a named clip, and once through Utils.GetClipInfo when the name
 * has no dub tag.
 */
using System.Globalization;
using Crosstales.RTVoice.Model.Enum;
using Xunit;

public class SubtitleTests
{
	[Fact]
	public void ShippedSrtHasItsDubBlock()
	{
		var parser = new SRTParser("SpaceDetective_0_12_40-f-2.00-4.5.mp4");
		var dub = parser.GetDubBlock();
		Assert.NotNull(dub);
		Assert.Equal(2.0, dub.From, 3);
		Assert.Equal(4.5, dub.To, 3);
		Assert.Equal(Gender.FEMALE, dub.Gender);
	}

	/// <summary>
	/// A name with only a start time must give a null end time.
	/// </summary>
	[Theory]
	[InlineData("Untagged_0_01_02-f-1.5-3.25.mp4", Gender.FEMALE, 1.5f, 3.25f)]
	[InlineData("Untagged_0_01_02-m-2.mp4", Gender.MALE, 2f, null)]
	public void WithoutADubTagTheClipNameGivesGenderAndWindow(string clip, Gender gender, float start, float? end)
	{
		// Parsed under German culture, so a name holding 1.5 must still give 1.5 and not 15, as a
		// dot-as-thousands parse would.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");  // a comma for decimals, a dot between thousands
		var info = Utils.GetClipInfo(clip);
		CultureInfo.CurrentCulture = culture;
		Assert.Equal(gender, info.gender);
		Assert.Equal(start, info.startTime, 3);
		Assert.Equal(end, info.endTime);
	}
}
