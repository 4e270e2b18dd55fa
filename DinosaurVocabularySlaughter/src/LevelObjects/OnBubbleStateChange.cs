/*
 * Signature of a callback handed one Bubble, for bubble state changes.
 */
namespace DinosaurVocabularySlaughter.LevelObjects
{
    public delegate void OnBubbleStateChange(Bubble bubble);
}
