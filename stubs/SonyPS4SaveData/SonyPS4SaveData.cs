// Stand-in for the Sony PS4 save-data plug-in: only its namespace, which the game imports and never uses on PC.
namespace SonyPS4SaveData
{
	internal static class Placeholder { }
}
