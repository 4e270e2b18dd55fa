/*
 * Holds the data shared by tutorial steps: an id, which player inputs are allowed, whether
 * skipping is allowed, whether the step is finished, and a rollback state string that subclasses
 * set by name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
	public abstract class TutorialObject : LevelObject
	{
		private string id;

		public string Id
		{
			get { return id; }
		}

		[Flags]
		public enum Inputs
		{
			/// <summary>
			/// Every value is a separate power of two, and None is 1 rather than 0, so None
			/// combines with the others like any flag.
			/// </summary>
			None = 1,
			SelectLetter = 2,
			PointHead = 4,
			ShootBubble = 8,
			ShootFireball = 16
		}

		private Inputs allowedInputs;

		public Inputs AllowedInputs
		{
			get { return allowedInputs; }
			set { allowedInputs = value; }
		}

		private bool allowSkip;

		public bool AllowSkip
		{
			get { return allowSkip; }
			set { allowSkip = value; }
		}

		private bool isFinished;

		public bool IsFinished
		{
			get { return isFinished; }
			set { isFinished = value; }
		}

		private string rollbackState;

		public string RollbackState
		{
			get { return rollbackState; }
			set { rollbackState = value; }
		}


		public TutorialObject(Level level, string id)
			: base(level)
		{
			this.id = id;
			// Steps start with only None allowed. AllowSkip and IsFinished start false until set.
			this.AllowedInputs = Inputs.None;
		}
	}
}
