/*
 * Plays a scripted tutorial demo by steering the dinosaur's aim and firing without player input.
 * Each Update turns the mouth toward a target angle; on arrival it fires, changes the selected
 * letter and moves to the next state. At the end it aims away without firing and marks itself
 * finished.
 */
using Microsoft.Xna.Framework;
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
	public class TutorialBubbleShootAnimation : TutorialObject
	{
		public enum State
		{
			PointingFirstBubble,
			PointingSecondBubble,
			PointingThirdBubble,
			PointingAway
		}

		#region Fields

		private State currentState;

		#endregion

		#region Properties

		public State CurrentState
		{
			get { return currentState; }
			set { currentState = value; }
		}

		#endregion

		#region Initialization Methods

		public TutorialBubbleShootAnimation(Level level, string id)
			: base(level, id)
		{
			CurrentState = State.PointingFirstBubble;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns true once the mouth rotation is within 0.01 of angle, firing first if shoot is
		/// set; otherwise it nudges the pointer by 0.1 toward the angle and returns false.
		/// </summary>
		private bool PointAndShoot(float angle, bool shoot)
		{
			float rotation = angle - level.Dinosaur.MouthRotation;
			if (rotation > 0.01f)
			{ level.Dinosaur.MovePointer(0.1f, false); }
			else if (rotation < -0.01f)
			{ level.Dinosaur.MovePointer(0.1f, true); }
			else
			{
				if (shoot)
				{ level.Dinosaur.ShootBubble(); }
				return true;
			}
			return false;
		}

		#endregion

		#region Inherited Methods

		public override void Update(GameTime gameTime)
		{
			// The script waits whenever the dinosaur isn't in its normal state.
			if (level.Dinosaur.CurrentState != Dinosaur.State.Normal)
			{ return; }
			switch (CurrentState)
			{
				case State.PointingFirstBubble:
					if (PointAndShoot(0, true))
					{
						// Three steps forward here and two back later leave the selection one slot
						// past the letter fired first.
						level.Dinosaur.SelectNextLetter();
						level.Dinosaur.SelectNextLetter();
						level.Dinosaur.SelectNextLetter();
						CurrentState = State.PointingSecondBubble;
					}
					break;
				case State.PointingSecondBubble:
					if (PointAndShoot(0.12f, true))
					{
						level.Dinosaur.SelectPreviousLetter();
						level.Dinosaur.SelectPreviousLetter();
						CurrentState = State.PointingThirdBubble;
					}
					break;
				case State.PointingThirdBubble:
					if (PointAndShoot(0.32f, true))
					{ CurrentState = State.PointingAway; }
					break;
				case State.PointingAway:
					if (PointAndShoot(0.14f, false))
					{ IsFinished = true; }
					break;
			}
		}

		#endregion
	}
}
