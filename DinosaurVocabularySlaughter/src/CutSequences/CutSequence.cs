/*
 * Plays a timed cutscene from a list of cut objects. Each frame every object is updated and dead
 * ones are dropped, and the rest are drawn in list order in one sprite batch. A subclass fills the
 * protected list in its constructor and may override Update to add objects as the scene goes on.
 * The sequence reports Skip once the list is empty, or when a gamepad press asks to skip, which
 * also calls Skip on every object.
 */
using DinosaurVocabularySlaughter.CutSequences;
using DinosaurVocabularySlaughter.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class CutSequence
    {
        public enum State
        {
            Normal,
            Skip,
        }
        protected List<CutObject> cutObjects;
        private SpriteBatch spriteBatch;
        private State currentState;
        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }
        public CutSequence(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent)
        {
            spriteBatch = new SpriteBatch(graphicsDeviceManager.GraphicsDevice);
            gamepadInputComponent.OnStateChange += new GamepadStateEventHandler(OnGamepadStateChange);
            cutObjects = new List<CutObject>();
            CurrentState = State.Normal;
        }
        public void Draw()
        {
            // Deferred mode draws in call order, so objects added later to the list appear over
            // earlier ones.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (CutObject cutObject in cutObjects)
            {
                cutObject.Draw(spriteBatch);
            }
            spriteBatch.End();
        }
        public virtual void Update(GameTime gameTime)
        {
            // Stepping i back after RemoveAt keeps the loop from passing over the element that
            // slid into the freed slot.
            for (int i = 0; i < cutObjects.Count; i++)
            {
                cutObjects[i].Update(gameTime);
                if (cutObjects[i].CurrentState == CutObject.State.Dead)
                {
                    cutObjects.RemoveAt(i);
                    i--;
                }
            }
            // An empty list, including one that was never filled, ends the sequence.
            if (cutObjects.Count == 0)
            {
                CurrentState = State.Skip;
            }
        }
        public void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            // Any one of Start, Back or A held down triggers the skip.
            if (gamePadState.IsButtonDown(Buttons.Start) || gamePadState.IsButtonDown(Buttons.Back) || gamePadState.IsButtonDown(Buttons.A))
            {
                CurrentState = State.Skip;
                foreach (CutObject cutObject in cutObjects)
                {
                    cutObject.Skip();
                }
            }
        }
    }
}
