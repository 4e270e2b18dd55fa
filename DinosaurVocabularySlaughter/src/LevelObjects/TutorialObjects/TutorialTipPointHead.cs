/*
 * Tutorial step that finishes once the dinosaur's selected index is 6 and its mouth rotation is
 * within 0.05 of 0.46, that is between 0.41 and 0.51; any other selection sets RollbackState to
 * "SelectLetter" instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
    public class TutorialTipPointHead : TutorialTip
    {
        public TutorialTipPointHead(Level level, string id, string[] textLines, List<TutorialImage> images)
            : base(level, id, textLines, images)
        {
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (level.Dinosaur.SelectedIndex != 6)
            {
                this.RollbackState = "SelectLetter";
            }
            else if (Math.Abs(level.Dinosaur.MouthRotation - 0.46f) < 0.05f)
            {
                IsFinished = true;
            }
        }
    }
}
