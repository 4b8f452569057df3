/*
 * Lists the three spawn places a value can name: Indoor, Outdoor or Both.
 */
namespace LethalMinExtras;

public enum SpawnLocation
{
    Indoor,
    Outdoor,
    Both
}
