/*
 * Wraps a named sound effect as a cut-sequence step that draws nothing: the constructor creates
 * the sound instance, Update starts it once the base state reaches FadingIn, and Skip stops it if
 * it is playing.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class FxCutObject : CutObject
    {
        private SoundEffectInstance fxInstance;
        private string name;

        public string Name { get { return name; } set { name = value; } }

        public FxCutObject(string name, CutObject previousCutObject, float startDelay)
            : base(Vector2.Zero, previousCutObject, startDelay, 10f)
        {
            this.name = name;

            fxInstance = GameGlobals.Globals.Instance.CreateFxInstance(name);
        }

        public override void Draw(SpriteBatch spriteBatch) { }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Checking the sound state keeps the effect from restarting on every frame spent in
            // FadingIn.
            if (CurrentState == State.FadingIn)
                if (fxInstance.State != SoundState.Playing)
                    fxInstance.Play();
        }

        public override void Skip()
        {
 	        base.Skip();
            
            // The base Skip runs first, then any effect still playing is silenced.
            if (fxInstance.State == SoundState.Playing)
                fxInstance.Stop();

        }
    }
}
