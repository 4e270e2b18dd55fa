/*
 * Tutorial step that marks itself finished as soon as the dinosaur's selected index equals 6,
 * checked each frame after the base tip's own update.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
    public class TutorialTipSelectLetter : TutorialTip
    {
        public TutorialTipSelectLetter(Level level, string id, string[] textLines, List<TutorialImage> images)
            : base(level, id, textLines, images)
        {
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (level.Dinosaur.SelectedIndex == 6)
            {
                IsFinished = true;
            }
        }
    }
}
