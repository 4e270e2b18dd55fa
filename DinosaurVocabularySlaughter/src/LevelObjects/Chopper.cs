/*
 * Runs a helicopter bonus that carries a partial word across the screen. It waits a random 50 to
 * just under 80 seconds of unpaused time, then builds a word of 4 to 8 letters whose first letter
 * matches a plain letter the dinosaur holds, and flies left towing one bubble per letter. When a
 * shot bubble hits, the shot letter replaces the first letter and the result is looked up in the
 * dictionary. A valid word explodes the bubbles and grants the first bubble's power; otherwise the
 * bubbles and chopper fall. Update moves through Waiting, CreatingBubbles, Flying and Crashing,
 * and bubbles are recycled through a fixed cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;
using DinosaurVocabularySlaughter.Data;
using GameGlobals;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.LevelObjects
{
	public class Chopper : LevelObject
	{
		#region Enumerations

		public enum State
		{
			Inactive,
			Waiting,
			CreatingBubbles,
			Flying,
			Crashing
		}

		#endregion

		#region Constants

		public const float CHOPPER_POS_Y = 90;

		/// <summary>
		/// Longest word accepted; the cache holds one more bubble than this, nine in all.
		/// </summary>
		private const int MAX_LETTER_COUNT = 8;
		/// <summary>
		/// The gap before the next flight is this many milliseconds plus a random 0 to
		/// RANDOM_APPEARANCE_INTERVAL - 1.
		/// </summary>
		private const int MINIMUM_APPEARANCE_INTERVAL = 50000;
		private const int RANDOM_APPEARANCE_INTERVAL = 30000;

		#endregion

		#region Fields

		State currentState;

		/// <summary>
		/// Spare bubbles; they move between this queue and the active list instead of being created
		/// for each flight.
		/// </summary>
		Queue<Bubble> bubbleCache;
		List<Bubble> bubbles;
		Body body;

		DateTime lastAppearanceTime;
		DateTime crashTime;
		float nextAppearanceInterval;
		/// <summary>
		/// Milliseconds spent paused while waiting, subtracted from wall-clock time so pauses don't
		/// count toward the next appearance.
		/// </summary>
		float pausedTime;

		string randomWord;
		string word;
		bool wordFound;
		/// <summary>
		/// When Crash sets this, Reset goes straight back to CreatingBubbles, and CreateBubbles
		/// reuses the same word and previousPower.
		/// </summary>
		bool showImmediately = false;
		Bubble.Power previousPower;

		/// <summary>
		/// rotorTipPosition.X swings between -32 and 22, one pixel per flying update.
		/// </summary>
		Vector2 rotorTipPosition;
		Vector2 backRotorPosition;
		float backRotorRotation;
		bool goingUp;
		bool rotorTipGoingLeft;
		float chopperSpeed;

		SoundEffectInstance chopperFx;

		#endregion

		#region Properties

		public State CurrentState
		{
			get { return currentState; }
			set { currentState = value; }
		}

		public Body Body
		{
			get { return body; }
		}

		public bool WordFound
		{
			get { return wordFound; }
		}

		#endregion

		#region Initialization Methods

		public Chopper(Level level)
			: base(level)
		{
			FillBubbleCache();

			body = BodyFactory.Instance.CreateCircleBody(25, 10);
			Geom bodyGeom;
			bodyGeom = GeomFactory.Instance.CreateCircleGeom(body, 25, 16, 10);
			bodyGeom.OnCollision += new CollisionEventHandler(OnGeometryCollision);
			bodyGeom.CollisionCategories = CollisionCategory.Cat1;
			bodyGeom.CollidesWith = CollisionCategory.Cat1 | CollisionCategory.Cat3;
			level.PhysicsSimulator.Add(body);

			chopperFx = Globals.Instance.CreateFxInstance("Chopper");

			// Reset runs before bubbles is created, which is why Reset checks bubbles for null.
			Reset();

			bubbles = new List<Bubble>();

			rotorTipPosition = new Vector2(-32, -21);
			backRotorPosition = new Vector2(30, -9);
			// Pixels moved left per update: 0.5 on Easy, 1 on Normal, 1.5 otherwise; the vertical
			// bob uses 60% of this.
			chopperSpeed = GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Easy ? 0.5f : GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Normal ? 1f : 1.5f;
			lastAppearanceTime = System.DateTime.Now;
			nextAppearanceInterval = GetNextAppearanceInterval();
			CurrentState = State.Waiting;
		}
		void FillBubbleCache()
		{
			bubbleCache = new Queue<Bubble>();
			Bubble bubble;
			for (int i = 1; i <= MAX_LETTER_COUNT + 1; i++)
			{
				bubble = new Bubble(level, ' ');
				ResetBubble(bubble);
				bubbleCache.Enqueue(bubble);
			}
		}
		/// <summary>
		/// Puts a bubble back into its in-chopper state and hands any explosion effect back to the
		/// level's cache so the effect can be reused.
		/// </summary>
		void ResetBubble(Bubble bubble)
		{
			bubble.Reset();
			bubble.Body.IgnoreGravity = true;
			bubble.Body.Geoms[0].CollisionEnabled = true;
			bubble.CurrentState = Bubble.State.InChopper;
			bubble.Body.Geoms[0].OnCollision -= OnGeometryCollision;
			if (bubble.ExplosionParticleEffect != null)
			{
				Level.ExplosionParticleEffectCache.Enqueue(bubble.ExplosionParticleEffect);
				bubble.ExplosionParticleEffect = null;
			}
		}
		/// <summary>
		/// Ends a flight or crash: stops and restores the sound, restarts the appearance timer and
		/// clears the first bubble's power, unless the same flight is to repeat at once.
		/// </summary>
		void Reset()
		{
			body.ResetDynamics();
			body.IgnoreGravity = true;
			body.Geoms[0].CollisionEnabled = true;
			chopperFx.Volume = 0.5f;
			chopperFx.Stop();
			if (bubbles != null && bubbles.Count > 0 && !showImmediately)
			{ bubbles[0].CurrentPower = Bubble.Power.None; }
			wordFound = false;
			lastAppearanceTime = System.DateTime.Now;
			pausedTime = 0;
			if (showImmediately)
			{
				CurrentState = State.CreatingBubbles;
			}
			else
			{ CurrentState = State.Waiting; }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Registered on the chopper body and the first bubble; acts only while Flying, and only
		/// for bubbles the dinosaur has shot. The shot letter plus letters 1 onward form the word:
		/// with randomWord "range", a shot 'm' gives "mange", which is then looked up.
		/// </summary>
		bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
		{
			if (CurrentState != State.Flying)
			{ return false; }
			foreach (Bubble bubble in level.Dinosaur.ShotBubbles)
			{
				if (bubble.Body.Geoms[0] == geometry2)
				{
					word = bubble.Letter.ToString();
					for (int i = 1; i < bubbles.Count; i++)
					{ word += bubbles[i].Letter; }
					bubbles[0].Body.Geoms[0].CollisionEnabled = false;
					bubbles[0].Body.Geoms[0].OnCollision -= OnGeometryCollision;
					wordFound = Dictionary.Instance.Contains(word);
					if (wordFound)
					{
						bubbles[0].Letter = bubble.Letter;
						Globals.Instance.PlayFX("ChopperRight", 0.5f);
					}
					else
					{
						// On a miss the word's own first letter is shown and the power is removed,
						// so Crash grants nothing.
						bubbles[0].Letter = randomWord[0];
						bubbles[0].CurrentPower = Bubble.Power.None;
						Globals.Instance.PlayFX("ChopperWrong", 0.5f);
					}
					Crash(false);
					bubble.Explode();
				}
			}
			return false;
		}
		float GetNextAppearanceInterval()
		{ return MINIMUM_APPEARANCE_INTERVAL  + Globals.Instance.Random.Next(RANDOM_APPEARANCE_INTERVAL); }
		/// <summary>
		/// Returns true once the bubbles are placed. On false the state stays CreatingBubbles and
		/// the next Update tries again, drawing a new word unless the tutorial or showImmediately
		/// fixes it.
		/// </summary>
		bool CreateBubbles()
		{
			if (level.CurrentState == Level.State.Tutorial)
			{ randomWord = "range"; }
			else if (!showImmediately)
			{ randomWord = Dictionary.Instance.GetRandomWord(); }
			if (randomWord.Length <= 3 || randomWord.Length > MAX_LETTER_COUNT)
			{ return false; }
			Bubble bubble;
			List<char> possibleLetters = new List<char>();
			// Only letters from slots whose bubble has no power count, so the player holds a plain
			// bubble with the word's first letter.
			foreach (LetterSlot letterSlot in level.Dinosaur.LetterSlots)
			{
				if (letterSlot.CurrentBubble.CurrentPower == Bubble.Power.None)
				{ possibleLetters.Add(letterSlot.CurrentBubble.Letter); }
			}
			int i;
			// Tries the candidates in random order, dropping each one that doesn't match the first
			// letter; if none match, no flight starts.
			while (possibleLetters.Count > 0)
			{
				i = Globals.Instance.Random.Next(possibleLetters.Count);
				if (randomWord[0] == possibleLetters[i])
				{
					body.Position = new Vector2(1330, CHOPPER_POS_Y) + level.ScreenOffset;
					// The previous flight's bubbles go back into the cache before new ones are
					// taken.
					while (bubbles.Count > 0)
					{
						ResetBubble(bubbles[0]);
						bubbleCache.Enqueue(bubbles[0]);
						bubbles.RemoveAt(0);
					}
					for (i = 0; i < randomWord.Length; i++)
					{
						bubble = bubbleCache.Dequeue();
						if (i == 0)
						{
							bubble.Body.Geoms[0].OnCollision += OnGeometryCollision;
							// A repeated flight keeps the earlier power; otherwise one of the
							// Bubble.Power values 1 to 5 is drawn.
							if (!showImmediately)
							{
								bubble.CurrentPower = (Bubble.Power)(Globals.Instance.Random.Next(5)+1);
								previousPower = bubble.CurrentPower;
							}
							else
							{ bubble.CurrentPower = previousPower; }
						}
						else
						{ bubble.Letter = randomWord[i]; }
						bubble.Body.Geoms[0].CollisionEnabled = false;
						// Bubbles sit 60 px right of the chopper and 38 px apart, so the fifth
						// letter is at +212.
						bubble.Body.Position = body.Position + new Vector2(60 + 38 * i, 0);
						level.PhysicsSimulator.Add(bubble.Body);
						bubbles.Add(bubble);
					}
					return true;
				}
				possibleLetters.RemoveAt(i);
			}
			return false;
		}

		#endregion

		#region Public Methods

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (CurrentState != State.Flying && CurrentState != State.Crashing)
			{ return; }
			spriteBatch.Draw(Globals.Instance.Textures["Chopper"].texture, body.Position - level.ScreenOffset, null, Color.White, 0, Globals.Instance.Textures["Chopper"].origin, 1, SpriteEffects.None, 0);
			spriteBatch.Draw(Globals.Instance.Textures["ChopperRotorTip"].texture, body.Position + rotorTipPosition - level.ScreenOffset, null, Color.White, 0, Globals.Instance.Textures["ChopperRotorTip"].origin, 1, SpriteEffects.None, 0);
			spriteBatch.Draw(Globals.Instance.Textures["ChopperBackRotor"].texture, body.Position + backRotorPosition - level.ScreenOffset, null, Color.White, backRotorRotation, Globals.Instance.Textures["ChopperBackRotor"].origin, 1, SpriteEffects.None, 0);
			foreach (Bubble bubble in bubbles)
			{ bubble.Draw(spriteBatch); }
			if (CurrentState == State.Crashing && wordFound)
			{
				string powerName;
				// Any power not listed, including Time, is labelled Extra Time.
				switch (bubbles[0].CurrentPower)
				{
					case Bubble.Power.Explosives:
						powerName = "TNT";
						break;
					case Bubble.Power.FireEater:
						powerName = "Fire Eater";
						break;
					case Bubble.Power.DoubleDamage:
						powerName = "Double Damage";
						break;
					case Bubble.Power.OhTehNos:
						powerName = "OH TEH NOS!";
						break;
					default:
						powerName = "Extra Time";
						break;
				}
				Color fontColor = Color.DarkRed;
				// The text alpha follows the first bubble's tint, so the labels fade along with
				// it.
				fontColor.A = bubbles[0].PowerTintColor.A;
				Color shadowColor = Color.Black;
				shadowColor.A = fontColor.A;
				Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["LevelInfo"], "Word found: " + word + "!", bubbles[0].Body.Position - level.ScreenOffset + new Vector2(-30, -90), fontColor, shadowColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 1, 1);
				Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["LevelInfo"], powerName, bubbles[0].Body.Position - level.ScreenOffset + new Vector2(38, -31), fontColor, shadowColor, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1, 1);
			}
		}
		public override void Update(GameTime gameTime)
		{
			// Crash handling runs before the dinosaur check, so a crash plays out even while the
			// dinosaur is outside its normal states.
			if (CurrentState == State.Crashing)
			{
				// After 8 seconds Reset changes the state, so the switch below then acts on
				// Waiting or CreatingBubbles.
				if ((System.DateTime.Now - crashTime).TotalMilliseconds >= 8000)
				{ Reset(); }
				if (wordFound)
				{
					// The first bubble moves 8 px per update toward screen point (490, 360). Once
					// it is within 5 px and 3 s have passed, its tint alpha drops; the byte cast
					// makes it fall by 2 per update, as in 255, 253, 251.
					Vector2 direction = new Vector2(490, 360) + level.ScreenOffset - bubbles[0].Body.Position;
					if (direction.Length() > 5)
					{
						direction.Normalize();
						bubbles[0].Body.Position += direction * 8;
					}
					else if ((System.DateTime.Now - crashTime).TotalMilliseconds >= 3000)
					{
						Color newColor = bubbles[0].PowerTintColor;
						newColor.A = (byte)MathHelper.Max(0, newColor.A - 1.5f);
						bubbles[0].PowerTintColor = newColor;
					}
				}
				if (chopperFx.Volume > 0)
				{ chopperFx.Volume = MathHelper.Max(0, chopperFx.Volume - 0.002f); }
			}
			if (level.Dinosaur.CurrentState != Dinosaur.State.Normal &&
					level.Dinosaur.CurrentState != Dinosaur.State.Advancing)
			{ return; }
			switch (CurrentState)
			{
				case State.Waiting:
					if (level.CurrentState == Level.State.Paused)
					{ pausedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds; }
					if ((System.DateTime.Now - lastAppearanceTime).TotalMilliseconds - pausedTime >= nextAppearanceInterval)
					{
						nextAppearanceInterval = GetNextAppearanceInterval();
						CurrentState = State.CreatingBubbles;
					}
					break;
				case State.CreatingBubbles:
					if (CreateBubbles())
					{
						chopperFx.Play();
						CurrentState = State.Flying;
					}
					break;
				case State.Flying:
					// Keeps flying until the last bubble is 50 px past the left edge of the view,
					// then resets to wait for the next appearance.
					if (bubbles[bubbles.Count - 1].Body.Position.X - level.ScreenOffset.X >= -50)
					{
						body.Position = new Vector2(body.Position.X - chopperSpeed, body.Position.Y);
						// Bobs between CHOPPER_POS_Y - 10 and CHOPPER_POS_Y + 10, turning at each
						// bound.
						if (goingUp)
						{
							if (body.Position.Y <= CHOPPER_POS_Y - 10)
							{ goingUp=false; }
							else
							{ body.Position = new Vector2(body.Position.X, body.Position.Y - chopperSpeed * 0.6f); }
						}
						else
						{
							if (body.Position.Y >= CHOPPER_POS_Y + 10)
							{ goingUp=true; }
							else
							{ body.Position = new Vector2(body.Position.X, body.Position.Y + chopperSpeed * 0.6f); }
						}
						for (int i = 0; i < bubbles.Count; i++)
						{ bubbles[i].Body.Position = new Vector2(bubbles[i].Body.Position.X - chopperSpeed, bubbles[i].Body.Position.Y + (goingUp ? 1 : -1)); }
					}
					else
					{
						chopperFx.Stop();
						Reset();
					}
					if (rotorTipGoingLeft)
					{
						if (rotorTipPosition.X > -32)
						{ rotorTipPosition.X--; }
						else
						{ rotorTipGoingLeft = !rotorTipGoingLeft; }
					}
					else
					{
						if (rotorTipPosition.X < 22)
						{ rotorTipPosition.X++; }
						else
						{ rotorTipGoingLeft = !rotorTipGoingLeft; }
					}
					backRotorRotation -= 0.1f;
					break;
			}
		}
		/// <summary>
		/// Shifts the chopper and its bubbles by the same offset, keeping their spacing.
		/// </summary>
		public void Move(Vector2 position)
		{
			body.Position += position;
			foreach (Bubble bubble in bubbles)
			{ bubble.Body.Position += position; }
		}
		/// <summary>
		/// With a found word every bubble explodes and the first bubble's power is granted;
		/// otherwise the bubbles get gravity, a leftward push and no collisions. The chopper body
		/// falls in both cases. showImmediately is kept for the Reset that Update makes 8 s later.
		/// </summary>
		public void Crash(bool showImmediately)
		{
			this.showImmediately = showImmediately;
			for (int i = 0; i < bubbles.Count; i++)
			{
				if (wordFound)
				{ bubbles[i].Explode(0, 100); }
				else
				{
					bubbles[i].Body.IgnoreGravity = false;
					// The force is -100000 minus 0 to 49999, so the pieces get different pushes.
					bubbles[i].Body.ApplyForce(new Vector2(-100000 - Globals.Instance.Random.Next(50000), 0));
					level.PhysicsSimulator.Add(bubbles[i].Body);
					bubbles[i].Body.Geoms[0].CollisionEnabled = false;
				}
			}
			body.IgnoreGravity = false;
			body.ApplyForce(new Vector2(-100000 - Globals.Instance.Random.Next(50000), 0));
			body.Geoms[0].CollisionEnabled = false;
			if (wordFound)
			{
				level.ExplodingWords.Add(new ExplodingWord(level, bubbles));
				switch (bubbles[0].CurrentPower)
				{
					case Bubble.Power.Time:
						// Time adds 60000 ms only when the level has an info manager.
						if (level.LevelInfoManager != null)
						{ level.LevelInfoManager.AddTime(60000); }
						break;
					case Bubble.Power.Explosives:
						// Explosives is put on the next bubble of the selected slot rather than
						// being activated now.
						level.Dinosaur.LetterSlots[level.Dinosaur.SelectedIndex].NextBubble.CurrentPower = Bubble.Power.Explosives;
						break;
					case Bubble.Power.FireEater:
						level.SetActivePower(Bubble.Power.FireEater, Bubble.FIRE_EATER_DURATION);
						break;
					case Bubble.Power.DoubleDamage:
						level.SetActivePower(Bubble.Power.DoubleDamage, Bubble.DOUBLE_DAMAGE_DURATION);
						break;
					case Bubble.Power.OhTehNos:
						level.SetActivePower(Bubble.Power.OhTehNos, 0);
						break;
				}
			}
			CurrentState = State.Crashing;
			crashTime = DateTime.Now;
		}

		/// <summary>
		/// Pauses only a playing sound, and OnResume resumes only a paused one, so a stopped sound
		/// stays stopped across a pause.
		/// </summary>
		public void OnPause()
		{
			if (chopperFx.State == SoundState.Playing)
			{ chopperFx.Pause(); }
		}
		public void OnResume()
		{
			if (chopperFx.State == SoundState.Paused)
			{ chopperFx.Resume(); }
		}
		/// <summary>
		/// Unhooks the body's handler and disposes every cached and active bubble and the sound
		/// instance.
		/// </summary>
		public void Dispose()
		{
			body.Geoms[0].OnCollision -= OnGeometryCollision;
			Bubble bubble;
			while (bubbleCache.Count > 0)
			{
				bubble = bubbleCache.Dequeue();
				bubble.Dispose();
			}
			bubbleCache = null;
			foreach (Bubble chopperBubble in bubbles)
			{ chopperBubble.Dispose(); }
			bubbles = null;
			chopperFx.Dispose();
		}
		#endregion
	}
}
