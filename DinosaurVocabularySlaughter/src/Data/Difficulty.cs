/*
 * Difficulty levels; the current player's level sets the missile's flying speed.
 */
namespace DinosaurVocabularySlaughter.Data
{
    public enum Difficulty { Easy, Normal, Hard }
}
