/*
 * Screen transition phases: intro, idle, and fading a black screen in or out.
 */
namespace DinosaurVocabularySlaughter
{
    public enum TransitionState { IntroSequence, None, FadingBlackScreenIn, FadingBlackScreenOut }
}
