/// <summary>
/// Unknown is 100, so None, Moderate and Strict stay 0, 1 and 2.
/// </summary>
public enum ProfanityFilterType
{
    Unknown = 100,
    None = 0,
    Moderate,
    Strict
}
