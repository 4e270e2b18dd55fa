/*
 * A tutorial step that starts the chopper, keeps the arrow on it and ends once the chopper is
 * crashing with a big word found, while clearing away shot bubbles that fly off to the right.
 */
using Microsoft.Xna.Framework;
using DinosaurVocabularySlaughter.Data;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
    /// <summary>
    /// The chopper tip
    /// </summary>
    public class TutorialTipChopper : TutorialTip
    {
        #region  Initialization

        public TutorialTipChopper(Level level, string id, string[] textLines, System.Collections.Generic.List<TutorialImage> images) : base(level, id, textLines, images) { }
        
        #endregion

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Chopper starts its work
            if (level.Chopper.CurrentState == Chopper.State.Inactive || level.Chopper.CurrentState == Chopper.State.Waiting)
            {
                // Moving the chopper out of Inactive or Waiting makes it produce bubbles as soon
                // as this tip runs.
                level.Chopper.CurrentState = Chopper.State.CreatingBubbles;
            }
            // If a big word has been found
            else if (level.Chopper.CurrentState == Chopper.State.Crashing && level.Chopper.WordFound)
            {
                 // The tip is finished
                IsFinished = true;
            }
            else
            {
                // Subtracting (70, -50) puts the arrow 70 to the left of and 50 below the
                // chopper's body position.
                ArrowPosition = level.Chopper.Body.Position - new Vector2(70, -50);
            }

            // Checked on every update, and only bubbles still in the Flying state are exploded.
            foreach (Bubble bubble in level.Dinosaur.ShotBubbles)
            {
                // If a dinosaur's bubble flies too far
                if (bubble.CurrentState == Bubble.State.Flying && bubble.Body.Position.X > 1330)
                {
                    // It explodes
                    bubble.Explode();
                }
            }
        }
    }
}
