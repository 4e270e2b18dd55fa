/*
 * Checks each update, in order, that the dinosaur has letter index 6 selected and its mouth
 * rotation within 0.05 of 0.46. If a check fails, RollbackState is set to the earlier step. The
 * step finishes when the first building has exactly 4 bubbles attached.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
	public class TutorialTipShootBubble : TutorialTip
	{
		public TutorialTipShootBubble(Level level, string id, string[] textLines, List<TutorialImage> images)
			: base(level, id, textLines, images)
		{ }

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			if (this.level.Dinosaur.SelectedIndex != 6)
			{
				this.RollbackState = "SelectLetter";
			}
			else if (Math.Abs(this.level.Dinosaur.MouthRotation - 0.46f) >= 0.05f)
			{
				this.RollbackState = "PointHead";
			}
			else if (this.level.Buildings[0].AttachedBubbles.Count == 4)
			{
				this.IsFinished = true;
			}
		}
	}
}
