using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework.Graphics;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using GameGlobals;
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    /// <summary>
    /// A letter that the player shoots at buildings.  The bubble's
    /// letter is determined by the character received upon construction.
    /// </summary>
    public class Bubble : Connector
    {
        /// <summary>
        /// Constants.
        /// </summary>
        public const float RADIUS = 25f;
        /// <summary>
        /// Times are in milliseconds: Update compares this with TotalMilliseconds, so a bubble
        /// explodes after 18 s of flight.
        /// </summary>
        public const float MAX_FLYING_TIME = 18000f;
        public const float FIRE_EATER_DURATION = 18000f;
        public const float DOUBLE_DAMAGE_DURATION = 50000f;
        /// <summary>
        /// Milliseconds over which the word flash in Draw grows from scale 0 to 1.
        /// </summary>
        public const float FX_DURATION = 500;

        /// <summary>
        /// Enums.
        /// </summary>
        public enum State
        {
            Inactive,
            Flying,
            CollidedWithBuilding,
            InBuilding,
            WaitingForExplosion,
            Exploding,
            SmokeCloud,
            FallingBeforeShowingWord,
            ShowingWord,
            Disappearing,
            Destroyed,
            FlyingFromExplosion,
            InChopper
        }

        public enum Power
        {
            None,
            Time,
            Explosives,
            FireEater,
            DoubleDamage,
            OhTehNos
        }

        /// <summary>
        /// Deletegates and events.
        /// </summary>
        public event OnBubbleStateChange OnStateChange;

        /// <summary>
        /// One candidate word: a bubble chain with the letters of one of its prefixes, forward and
        /// reversed. Entries from the same chain share one list object, so trimming or reversing it
        /// for one entry changes it for all of them.
        /// </summary>
        private struct BubbleWordInfo
        {
            public List<Bubble> bubbles;
            public string word;
            public string reverseWord;

            public BubbleWordInfo(List<Bubble> bubbles, string word, string reverseWord)
            {
                this.bubbles = bubbles;
                this.word = word;
                this.reverseWord = reverseWord;
            }
        }

        /// <summary>
        /// Instance members.
        /// </summary>
        private Building collidedBuilding;
        private Connector collidedConnector;
        private Vector2 collisionPosition;
        /// <summary>
        /// The WordBubbles list that this bubble is a member of.
        /// </summary>
        private List<Bubble> wordBubbles;

        private Color tintColor;
        private Color letterTintColor;
        private Color letterShadowTintColor;
        private Color letterPowerTintColor;
        private Color powerTintColor;
        private Color fxTintColor;

        private State currentState;
        private float letterPowerRotation;

        private int wordIndex;
        private char letter;
        private Vector2 letterDimensions;

        private DateTime eventStartTime;
        private DateTime stateChangeTime;

        private float eventDuration;
        private float explosionRadius;

        private DateTime fxStartTime;

        private FixedLinearSpring showingSpring;

        private Power currentPower;

        /// <summary>
        /// The particle explosion.
        /// </summary>
        private ParticleEffect explosionParticleEffect;

        /// <summary>
        /// The wordIndex is the index at which to draw this Bubble's letter in the set 
        /// of letters that are queue up to reveal a word.  A wordIndex of -1 
        /// means the Bubble is not currently revealing a word.
        /// </summary>
        public int WordIndex {
            get { return wordIndex; }
            set {
                this.wordIndex = value;
                // Any index from 0 tints the bubble red and binds it to level.WordBubbles. -1
                // clears both the tint and the link.
                if (wordIndex >= 0) {
                    tintColor = Color.Red;
                    wordBubbles = level.WordBubbles;
                } else {
                    tintColor = Color.White;
                    wordBubbles = null;
                }
            }
        }
        
        /// <summary>
        /// The letter that this Bubble shows for the player in the flying and 
        /// rest states.  There is never a change in the letter represented, 
        /// only in how its shown and which word is being revealed.
        /// </summary>
        public char Letter {
            get { return letter; }
            set { 
                this.letter = value;
                // The letter is measured once per change; Draw uses the size to centre it.
                this.letterDimensions = Globals.Instance.Fonts["TahomaBig"].MeasureString(letter+"");
            }
        }

        /// <summary>
        /// The bubble's current state.
        /// </summary>
        public State CurrentState {
          get { return currentState; }
          set {
              // Every assignment, even of the same state, restarts stateChangeTime and raises
              // OnStateChange, and the Flying timeout counts from here. InChopper is only ever set
              // here, never cleared.
              currentState = value;
              if (currentState == State.InChopper) {
                  Scale = 0.75f;
                  InChopper = true;
              }
              this.stateChangeTime = DateTime.Now;
              if (OnStateChange != null) OnStateChange(this);
          } 
        }

        /// <summary>
        /// The bubble's current power.
        /// </summary>
        public Power CurrentPower {
            get { return currentPower; }
            set { currentPower = value; }
        }

        public Color PowerTintColor {
            get { return powerTintColor; }
            set { powerTintColor = value; }
        }

        /// <summary>
        /// The bubble's ParticleEffect for the explosion.
        /// </summary>
        public ParticleEffect ExplosionParticleEffect {
            get { return explosionParticleEffect; }
            set { explosionParticleEffect = value; }
        }

        /// <summary>
        /// TRUE if the bubble is in the basket being carried around by the chopper.
        /// </summary>
        public bool InChopper { get; set; }

        public float Scale { get; set; }

        public bool Connected { get; set; }

        /// <summary>
        /// Creates the circular physics body and geometry for a Bubble.
        /// </summary>
        public static Body CreateBody()
        {
            // The body has radius 25 and mass 10; the geometry is a 16-sided circle.
            Body body = BodyFactory.Instance.CreateCircleBody(RADIUS, 10);
            GeomFactory.Instance.CreateCircleGeom(body, RADIUS, 16, 10);
            return body;
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="level">The level that this bubble belongs to</param>
        /// <param name="letter">The letter shown by the bubble</param>
        public Bubble(Level level, char letter)
            : base(level)
        {
            this.Letter = letter;
            this.CurrentPower = Power.None;

            body = CreateBody();

            body.Geoms[0].OnCollision += OnGeometryCollision;
            // Bubbles are Cat1 and hit other bubbles and Cat3 geometry. Explode later moves them
            // to Cat2.
            body.Geoms[0].CollisionCategories = CollisionCategory.Cat1;
            body.Geoms[0].CollidesWith = CollisionCategory.Cat1 | CollisionCategory.Cat3;  

            // Reset also takes the body out of the physics simulator, so a new bubble starts
            // outside the simulation.
            Reset();
        }

        /// <summary>
        /// Resets bubble to pre-death state
        /// </summary>
        public void Reset()
        {
            this.CurrentPower = Power.None;

            this.tintColor = Color.White;
            // Letter colour follows points: 1 is black, 2 to 3 firebrick, 4 to 5 red. A letter
            // missing from LetterInfos is black, and any other point value keeps the previous
            // colour.
            if (Dictionary.Instance.LetterInfos.ContainsKey(Letter))
                switch (Dictionary.Instance.LetterInfos[Letter].Points)
                {
                    case 1: this.letterTintColor = Color.Black; break;
                    case 2:
                    case 3: this.letterTintColor = Color.Firebrick; break;
                    case 4:
                    case 5: this.letterTintColor = Color.Red; break;
                }
                else 
                    this.letterTintColor = Color.Black;

            this.letterShadowTintColor = Color.DarkRed;

            this.letterPowerTintColor = Color.White;

            this.PowerTintColor = Color.White;

            this.wordIndex = -1;

            this.Scale = 0.5f;

            this.Connected = false;

            body.ResetDynamics();
            level.PhysicsSimulator.Remove(body);
        }

        public override void AddToLevel()
        {
            base.AddToLevel();
            
            // Setting Flying through the CurrentState setter starts the flight timer.
            CurrentState = State.Flying;
        }

        /// <summary>
        /// When an attach occurs, results in this bubble being included
        /// in the list attachedBubbles of that building.  The method then calls itself
        /// for any Bubbles attached to this one are included (and whoever they connect to).
        /// </summary>
        /// <param name="building">The building it was attached to</param>
        /// <param name="bubble">This bubble.</param>
        void AddBubblesToBuilding(Building building, Bubble bubble)
        {
            // Connections can form cycles; the Contains check stops the recursion at a bubble
            // already counted.
            if (building.AttachedBubbles.Contains(bubble)) 
                return;

            building.AttachedBubbles.Add(bubble);
            // Once attached, the bubble is no longer in the dinosaur's ShotBubbles list.
            level.Dinosaur.ShotBubbles.Remove(bubble);

            foreach (Connector connector in bubble.Connections)
                if (connector is Bubble) 
                    AddBubblesToBuilding(building, (Bubble) connector);
        }

        /// <summary>
        /// This tells the Bubble what to do when a collision occurs with something.
        /// The handler is registered on the body's geometry.
        /// </summary>
        bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            // We're not interested in anything but flying Bubbles here
            if (CurrentState != State.Flying)
                return true;

            // Clear the word revelation queue, unless the chopper was hit
            if (level.WordBubbles != null && level.Chopper.Body.Geoms[0] != geometry2)
            {
                foreach (Bubble bubble in level.WordBubbles)
                    bubble.WordIndex = -1;
                level.WordBubbles.Clear();
            }

            switch (CurrentPower)
            {
                case Power.None: break;
                // An Explosives bubble explodes on its first contact and leaves the simulation
                // before it can attach to a building.
                case Power.Explosives : level.Explode(this, null, false, Vector2.Zero); level.PhysicsSimulator.Remove(body); return true;
            }

            // If the Bubble hits a building, attach the Bubble to it
            foreach (Building building in level.Buildings)
            {
                // A non-null result is the part of this building that was hit.
                if ((collidedConnector = building.GetGeometryOwner(geometry2)) != null)
                {
                    collidedBuilding = building;
                    eventStartTime = DateTime.Now;

                    CurrentState = State.CollidedWithBuilding;

                    // The contact with the smallest Separation, the deepest one, is kept as the
                    // anchor point for a joint to a column.
                    float maxSeparation = float.MaxValue;
                    foreach (Contact contact in contactList)
                    {
                        if (contact.Separation < maxSeparation) 
                        {
                            maxSeparation = contact.Separation;
                            collisionPosition = contact.Position;
                        }
                    }

                    // Connections are kept in both directions; Sever relies on this to unlink a
                    // bubble from each neighbour.
                    collidedConnector.Connections.Add(this);
                    this.Connections.Add(collidedConnector);

                    AddBubblesToBuilding(collidedBuilding, this);

                    if (level.WordBubbles != null)
                        foreach (Bubble bubble in level.WordBubbles)
                            bubble.WordIndex = -1;

                    // If the building now has three or more attachments, see if any are bubbles + bubbles that form a word
                    if (building.AttachedBubbles.Count > 2)
                    {
                        // The search starts with a chain holding only this bubble, the one that
                        // just attached.
                        List<List<Bubble>> searchedBubbles = new List<List<Bubble>>();
                        searchedBubbles.Add(new List<Bubble>());
                        searchedBubbles[0].Add(this);
                        SearchForWords(searchedBubbles, new List<List<Bubble>>());
                    }

                    // This plays one of five touch sounds, BubbleTouch1 to BubbleTouch5.
                    Globals.Instance.PlayFX("BubbleTouch" + (Globals.Instance.Random.Next(5) + 1), 0.3f);

                    return true;
                }
            }

            // If the Bubble hits a border, let the collision happen
            foreach (Body borderBody in level.ScreenBorder.BorderBodies)
                if (borderBody.Geoms[0] == geometry2)
                    return true;

            return true;
        }

        public void DrawPower(SpriteBatch spriteBatch, Vector2 position, float scale)
        {
            // The texture index is CurrentPower - 1, so Time uses BubblePower0. This needs a power
            // other than None, and Draw only calls it then.
            spriteBatch.Draw(Globals.Instance.Textures["BubblePower" + ((int)CurrentPower - 1)].texture, position, null, powerTintColor, body.Rotation, Globals.Instance.Textures["BubblePower" + ((int)CurrentPower - 1)].origin * Scale, scale, SpriteEffects.None, 0.5f);
        }

        /// <summary>
        /// Draws the Bubble.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to draw with</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (CurrentPower != Power.None)
            {
                DrawPower(spriteBatch, body.Position - level.ScreenOffset, Scale);
                return;
            }

            // The 2x texture shows while DoubleDamage is active, except for bubbles in the
            // chopper. The origin follows Scale.
            spriteBatch.Draw(Globals.Instance.Textures["Bubble" + ((level.ActivePower == Power.DoubleDamage && !InChopper) ? "2x" : "")].texture, body.Position - level.ScreenOffset, null, tintColor, body.Rotation, Globals.Instance.Textures["Bubble"].origin * Scale, Scale, SpriteEffects.None, 0.5f);

            // Draw the connections
            if (this.CurrentState == State.InBuilding || 
                this.CurrentState == State.Flying || 
                this.CurrentState == State.CollidedWithBuilding ||
                this.CurrentState == State.InBuilding) 
            {
                foreach (Connector connector in Connections) {
                    Vector2 position;
                    // A line to a column ends on this bubble's rim. It aims at the column's X, at
                    // whichever Y is larger: the column's last block or this bubble.
                    if (connector is Column)
                    {
                        Column column = (Column)connector;
                        position = column.GetBlockPosition(column.Blocks.Count - 1);
                        position = new Vector2(connector.Body.Position.X, (position.Y >= body.Position.Y) ? position.Y : body.Position.Y);
                        position -= body.Position;
                        position.Normalize();
                        position = body.Position + position * RADIUS - level.ScreenOffset;
                    }
                    else
                    {
                        position = (body.Position + connector.Body.Position) / 2 - level.ScreenOffset;
                    }
                    Vector2 direction = body.Position - connector.Body.Position;
                    // The line stretches with distance and is capped at 1. Two bubbles 50 apart
                    // give 0.5 × 50 / 35 ≈ 0.71.
                    spriteBatch.Draw(Globals.Instance.Textures["Connection"].texture, position, null, tintColor, (float)Math.Atan2(direction.Y, direction.X), Globals.Instance.Textures["Connection"].origin, MathHelper.Min(0.5f * (body.Position - ((connector is Column) ? position : connector.Body.Position)).Length() / (Bubble.RADIUS + ((connector is Column) ? -10 : 10)), 1), SpriteEffects.None, 0.4f);
                }
            }

            if (this.CurrentState != State.InChopper) {
                int points = Dictionary.Instance.LetterInfos[Letter].Points;
                // Letters worth more than 1 point get one mark per point, spread evenly and
                // turning with letterPowerRotation; 3 points put marks 120° apart.
                if (points > 1) for (int i = 1; i <= points; i++)
                    spriteBatch.Draw(Globals.Instance.Textures["LetterPower"].texture, body.Position - level.ScreenOffset, null, letterPowerTintColor, letterPowerRotation + MathHelper.TwoPi * i / points, Globals.Instance.Textures["LetterPower"].origin, 1, SpriteEffects.None, 0.5f);
            }

            // The letter is hidden while paused. It is centred using letterDimensions and scaled
            // with the bubble.
            if (level.CurrentState != Level.State.Paused) spriteBatch.DrawString(Globals.Instance.Fonts["TahomaBig"], "" + Letter, body.Position - (((CurrentState == State.InChopper) ? new Vector2(-4, 0) : new Vector2(-1, -1)) + letterDimensions / 2) * this.Scale  - level.ScreenOffset, letterTintColor, 0, Vector2.Zero, 0.9f, SpriteEffects.None,  0.4f);

            // The word flash grows over FX_DURATION while its alpha drops by 6 per drawn frame, so
            // it is gone within 43 frames of OnFxPlay.
            if (fxTintColor.A > 0 && wordIndex >= 0) {
                TimeSpan elapsedTime = DateTime.Now - fxStartTime;
                spriteBatch.Draw(Globals.Instance.Textures["BubbleWordFx"].texture, body.Position - level.ScreenOffset, null, fxTintColor, 0, Globals.Instance.Textures["BubbleWordFx"].origin, MathHelper.Min(1, (float)elapsedTime.TotalMilliseconds / FX_DURATION), SpriteEffects.None, 0.5f);
                fxTintColor.A = (byte)MathHelper.Max(0, fxTintColor.A - 6);
            }
        }

        public void DrawParticles()
        {
            if (ExplosionParticleEffect != null)
                Globals.Instance.ParticleRenderer.RenderEffect(explosionParticleEffect);
        }

        /// <summary>
        /// Searches the joints in the physics simulator for a RevoluteJoint that connects
        /// the two passed bodies.
        /// </summary>
        /// <param name="jointList">Either the real joint list or queued adds</param>
        /// <param name="body1">The first body</param>
        /// <param name="body2">The second body</param>
        RevoluteJoint SearchJointList(List<Joint> jointList, Body body1, Body body2)
        {
            RevoluteJoint revoluteJoint;
            foreach (Joint joint in jointList)
            {
                // The cast requires every joint in the list to be a RevoluteJoint; any other joint
                // type throws InvalidCastException. Either body order matches.
                revoluteJoint = (RevoluteJoint) joint;
                if ((revoluteJoint.Body1 == body1 && revoluteJoint.Body2 == body2) || (revoluteJoint.Body2 == body1 && revoluteJoint.Body1 == body2))
                    return revoluteJoint;
            }
            return null;
        }

        /// <summary>
        /// Sets the state of all the Bubbles connected to this one to InBuilding.
        /// </summary>
        /// <param name="bubble">This starts the recursive call.  All depending 
        /// on this call are the other attached Bubbles.</param>
        void SetBubblesInBuilding(Bubble bubble) {
            // The state is set before the recursion, so this check ends walks around cycles.
            if (bubble.CurrentState == State.InBuilding) 
                return;
            
            bubble.CurrentState = State.InBuilding;
            RevoluteJoint joint;

            foreach (Connector connector in bubble.Connections)
                if (connector is Bubble)
                {
                    Bubble b = (Bubble)connector;
                    if (b != this)
                    {
                        // JointAddList is searched too, so a joint already queued in this step is
                        // not added a second time.
                        if (SearchJointList(level.PhysicsSimulator.JointList, bubble.Body, b.Body) == null &&
                            SearchJointList(level.PhysicsSimulator.JointAddList, bubble.Body, b.Body) == null) 
                        {
                            joint = new RevoluteJoint(bubble.Body, b.Body, (bubble.Body.Position + b.Body.Position) / 2);
                            level.PhysicsSimulator.Add(joint);
                        }
                    }

                    SetBubblesInBuilding(b);
                }
        }

        void StartShowingWord()
        {
            // Slot i of an n-letter word sits at X 640 + 50i - 25n in screen space, on Y 650; for
            // three letters that is 565, 615 and 665. ScreenOffset.X turns this into world space.
            // This reads wordBubbles, so wordBubbles must be non-null here.
            showingSpring = new FixedLinearSpring(body, Vector2.Zero, new Vector2(640 + wordIndex * RADIUS * 2 - wordBubbles.Count * RADIUS + level.ScreenOffset.X, 650), 160, 80f);

            // Modify the spring
            showingSpring.RestLength = 0f;

            level.PhysicsSimulator.Add(showingSpring);

            // The word stays on show for 3000 ms before the reverse check.
            eventDuration = 3000;
            eventStartTime = DateTime.Now;
        }
        
        /// <summary>
        /// Updates the Bubble's action and graphics state
        /// </summary>
        /// <param name="gameTime">Elapsed game time</param>
        public override void Update(GameTime gameTime)
        {
            letterPowerRotation += 0.05f;

            // Starting from Reset's 0.5, growing by 0.012 per update reaches 1 after 42 updates.
            if (this.Scale < 1) this.Scale += 0.012f;
            
            switch (CurrentState)
            {
                case State.Flying:
                    // The bubble is lost once it is more than one radius past the left edge of the
                    // view, or below Y 770.
                    if ((body.Position.X - level.ScreenOffset.X) < -RADIUS || (body.Position.Y) > 770)
                    {
                        CurrentState = State.Destroyed;
                        break;
                    }
                    else if ((DateTime.Now - stateChangeTime).TotalMilliseconds >= MAX_FLYING_TIME)
                    {
                        // A bubble left flying for MAX_FLYING_TIME explodes alone.
                        Explode();
                    }
                    break;
                case State.CollidedWithBuilding:
                    // After half a second, or once the bubble has drifted too far away,
                    // fix the bubble to what it collided with.
                    if ((DateTime.Now - eventStartTime).TotalMilliseconds > 500 ||
                        (collidedConnector is Bubble && (body.Position - collidedConnector.Body.Position).Length() > RADIUS * 2 + 8) ||
                        (collidedConnector is Column && (body.Position - collidedConnector.Body.Position).Length() > RADIUS * 2 + 4))
                                        {
                        // The joint is made after 500 ms, or once the bubble drifts past 58 from a
                        // bubble or 54 from a column. A bubble joint sits midway between the
                        // centres. A column joint sits midway between this bubble and the deepest
                        // contact point.
                        RevoluteJoint joint = new RevoluteJoint(body, collidedConnector.Body, (collidedConnector is Column) ? (body.Position + collisionPosition) / 2 : (body.Position + collidedConnector.Body.Position) / 2);
                        level.PhysicsSimulator.Add(joint);

                        // Spread the word that all the attached Bubbles are flown and now can't be
                        // destroyed until the building itself is destroyed.  
                        SetBubblesInBuilding(this);

                        // This is reset after the state change above, so InBuilding's 3000 ms wait
                        // counts from the joint.
                        eventStartTime = DateTime.Now;
                        this.Connected = true;
                    }
                    break;
                case State.InBuilding:
                    // After a few seconds in the building, make sure it's static 
                    // so that it requires an explosion to knock it over.
                    // Then, remove any joints between the Bubble and its static attachements.
                    if (!body.IsStatic && (DateTime.Now - eventStartTime).TotalMilliseconds > 3000)
                    {
                        // The body.IsStatic test means this happens only once, after 3000 ms.
                        body.IsStatic = true;
                        // A bubble that settles within 80 (3.2 radii) of the dinosaur's mouth
                        // loses the level.
                        if ((body.Position - level.Dinosaur.GetMouthPosition()).Length() < RADIUS * 3.2f)
                        {
                            level.CurrentState = Level.State.LevelLost;
                            level.EndMessage = "You suffocated on a bubble.";
                            level.Dinosaur.CurrentState = Dinosaur.State.Dying;
                        }
                        foreach (Connector connector in Connections)
                        {
                            Body connectedBody;
                            // Connections hold only columns and bubbles; any other connector type
                            // would fail the cast.
                            if (connector is Column) 
                                connectedBody = ((Column)connector).Body;
                            else 
                                connectedBody = ((Bubble)connector).Body;
                            // Joints to a static body are removed once this body is static too.
                            if (connectedBody.IsStatic) 
                            {
                                RevoluteJoint joint = SearchJointList(level.PhysicsSimulator.JointList, this.body, connectedBody);
                                if (joint != null)
                                    level.PhysicsSimulator.Remove(joint);
                            }
                            
                        }
                    }
                    break;
                case State.WaitingForExplosion:
                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= eventDuration)
                    {
                        this.eventDuration = 60;
                        eventStartTime = DateTime.Now;

                        // Only the first, middle and last letters of a word take an explosion
                        // effect from the cache, as does a bubble with no word; for five letters
                        // that is indices 0, 2 and 4.
                        if (wordBubbles == null || this.WordIndex == 0 || this.WordIndex == wordBubbles.Count / 2 || this.WordIndex == wordBubbles.Count - 1)
                        {
                            explosionParticleEffect = Level.ExplosionParticleEffectCache.Dequeue();
                            // Term is set proportional to explosionRadius, 0.001 per unit.
                            explosionParticleEffect["Explosion Smoke Trail"].Term = 0.001f * explosionRadius;
                        }
                        // Exploding lasts 60 ms, then SmokeCloud lasts 100 ms.
                        CurrentState = State.Exploding;
                    }
                    break;
                case State.Exploding:
                    if (explosionParticleEffect != null)
                    {
                        explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
						explosionParticleEffect.Trigger(body.Position - level.ScreenOffset);
                    }

                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= eventDuration)
                    {
                        eventDuration = 100;
                        eventStartTime = DateTime.Now;
                        CurrentState = State.SmokeCloud;
                    }
                    break;
                case State.SmokeCloud:
                    if (explosionParticleEffect != null)
                    {
                        explosionParticleEffect["Explosion Smoke Trail"].Trigger(body.Position - level.ScreenOffset);
                        explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    }

                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= eventDuration)
                    {
                        eventDuration = 1000;
                        eventStartTime = DateTime.Now;

                        // If the bubble is part of a word, fall and start showing the word
                        // Otherwise, just disappear
                        if (wordIndex >= 0)
                        {
                            // Word letters fade to half alpha and drop for 1000 ms before lining
                            // up.
                            tintColor = new Color(110, 62, 62, 128);
                            letterPowerTintColor.A = tintColor.A;
                            // The body is made dynamic again so the letter can fall and be pulled
                            // by the spring.
                            body.IsStatic = false;
                            CurrentState = State.FallingBeforeShowingWord;
                        }
                        else
                            CurrentState = State.Disappearing;
                    }
                    break;
                case State.FallingBeforeShowingWord:
                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= eventDuration)
                    {
                        // Start moving the word across the screen
                        CurrentState = State.ShowingWord;
                        StartShowingWord();
                    }
                    if (this.explosionParticleEffect != null) this.explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    break;
                case State.ShowingWord:
                    if (this.explosionParticleEffect != null) this.explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= eventDuration)
                    {
                        level.PhysicsSimulator.Remove(showingSpring);

                        string reversedWord = "", 
                               shownWord = "";
                        // wordBubbles is walked backwards to build both the reversed and the shown
                        // word in one pass.
                        if (wordBubbles != null)
                            for (int i = wordBubbles.Count - 1; i >= 0; i--)
                            {
                                reversedWord += wordBubbles[i].Letter;
                                shownWord = wordBubbles[i].Letter + shownWord;
                            }

                        // A word whose reverse is also in the dictionary is shown a second time,
                        // mirrored; palindromes are shown once. In a four-letter word, index 0
                        // moves to 3.
                        if (reversedWord != "" && reversedWord != shownWord && Dictionary.Instance.Contains(reversedWord))
                        {
                            wordIndex = reversedWord.Length - 1 - wordIndex;
                            StartShowingWord();
                            // This is cleared after StartShowingWord, which still needs
                            // wordBubbles.Count. With it null, the next check finds an empty
                            // reversedWord and the bubble disappears.
                            wordBubbles = null;
                        }
                        else
                        {
                            // With a zero duration, Disappearing starts fading on the next update.
                            eventDuration = 0;
                            eventStartTime = DateTime.Now;
                            CurrentState = State.Disappearing;
                        }
                    }
                    break;
                case State.Disappearing:
                    if (explosionParticleEffect != null) explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    // The bubble fades by 4 alpha per update and is destroyed below 15; from 128
                    // that takes 29 updates, from 255 it takes 61.
                    tintColor.A = (byte)MathHelper.Max(0, tintColor.A - 4);
                    letterTintColor.A = letterShadowTintColor.A = letterPowerTintColor.A = tintColor.A;

                    // A bubble carried in the chopper with a power keeps fading its letter but is
                    // never destroyed here.
                    if (!InChopper || CurrentPower == Power.None)
                    {
                        this.powerTintColor.A = tintColor.A;
                        if (tintColor.A < 15)
                        {
                            tintColor.A = letterTintColor.A = letterPowerTintColor.A = this.powerTintColor.A = 0;
                            CurrentState = State.Destroyed;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Severs the connection of this bubble to it buildings and others.
        /// </summary>
        public void Sever()
        {
            // Remove any connections between this bubble and others
            foreach (Connector connector in Connections)
                connector.Connections.Remove(this);
            // Neighbours lose this bubble first, since connections are kept in both directions.
            Connections.Clear();

            // Remove any building-bubble dependencies
            foreach (Building building in level.Buildings)
                building.AttachedBubbles.Remove(this);

            // Remove any joints attached to this bubble
            foreach (Joint joint in level.PhysicsSimulator.JointList) 
                if (joint is RevoluteJoint)
                {
                    RevoluteJoint revoluteJoint = (RevoluteJoint)joint;
                    if (revoluteJoint.Body1 == this.Body || revoluteJoint.Body2 == this.Body)
                        level.PhysicsSimulator.Remove(joint);
            }
        }

        public void ExplodeAlone(float eventDuration, float explosionRadius)
        {
            this.Explode(eventDuration, explosionRadius);

            // A lone bubble is wrapped as a one-letter ExplodingWord for the level's list.
            List<Bubble> trigger = new List<Bubble>();
            trigger.Add(this);
            level.ExplodingWords.Add(new ExplodingWord(this.level, trigger));
        }

        public void Explode()
        {
            // No delay, and an explosion radius of 1.
            this.ExplodeAlone(0, 1);
        }

        public void Explode(float eventDuration, float explosionRadius)
        {
            this.eventDuration = eventDuration;
            this.explosionRadius = explosionRadius;
            eventStartTime = DateTime.Now; 
            // From here the bubble is Cat2 and meets only Cat3, so it no longer hits other bubbles
            // or planes.
            body.Geoms[0].CollisionCategories = CollisionCategory.Cat2;
            body.Geoms[0].CollidesWith = CollisionCategory.Cat3;

            // The bubble is severed before the state change, so the building and its neighbours no
            // longer hold it.
            Sever();

            CurrentState = State.WaitingForExplosion;
        }

        /// <summary>
        /// Disposes of the Bubble, releasing its word list and its collision handler.
        /// </summary>
        public void Dispose()
        {
            wordBubbles = null;
            // Assigning null drops every handler on the geometry, not only this bubble's.
            body.Geoms[0].OnCollision = null;
        }
        
        /// <summary>
        /// Sets the Bubbles up to light up when they're in the word display line.
        /// </summary>
        /// <param name="bubbles">The bubbles forming the word</param>
        /// <param name="word">The word</param>
        private void AnnounceWord(List<Bubble> bubbles, string word)
        {
            // bubbles must hold at least word.Length entries. Each letter gets a sound 300 ms
            // after the previous one (the fourth at 900 ms): Conga1 for vowels, Conga2 for the
            // rest. Its flash starts with its sound.
            level.WordBubbles = bubbles;

            FxInstance fxInstance;

            for (int i = 0; i < word.Length; i++)
            {
                fxInstance = new FxInstance(Dictionary.Instance.IsVowel(word[i]) ? "Conga1" : "Conga2", 1, i * 300);
                fxInstance.OnPlay += bubbles[i].OnFxPlay;
                level.FxSequencePlayer.FxInstances.Add(fxInstance);

                bubbles[i].WordIndex = i;
            }
        }

        private void OnFxPlay()
        {
            fxStartTime = DateTime.Now;
            fxTintColor = Color.White;
        }
        
        /// <summary>
        /// Tries to find words formed by connected bubbles.  The first time this method is called, it 
        /// is called from the Bubble's Flying state, in particular, the current Bubble is contained
        /// in this searchedBubbles set, and it is what attaches to the building (which is the 3rd or 
        /// more Bubble attached to that Building.  From there, the chains are extended round by round
        /// to ensure that all paths are covered.  We have to check all paths to make sure all 
        /// cycles are covered - actually a hack since only simple cycles are allowed and connections
        /// can come from both direction and form two different words.
        /// </summary>
        public void SearchForWords(List<List<Bubble>> searchedBubbles, List<List<Bubble>> finishedBubbles) {
            // Each chain is a simple path, since a bubble already in it is never added again. The
            // first new neighbour extends the chain in place. Each further one starts, at the
            // front of the list, a copy of the chain before this round's extension, ending in that
            // neighbour; i is moved on to keep pointing at the same chain.
            int foundMore = 1;
            // Just finishes when nothing was added in one round, this is, there's no more words to find
            while (foundMore > 0) {
                foundMore = 0;
                // The searchedBubbles stack consists of chains connect Bubbles (as Bubble objects)
                // Each chain is checked to see if the last Bubble to attach has any other viable 
                // Bubbles, in which case, it adds more chains as appropriate.
                for (int i = 0; i < searchedBubbles.Count; i++) {
                    List<Bubble> bubbles = searchedBubbles[i];
                    Bubble bubble = bubbles[bubbles.Count - 1];
                    bool foundNewPath = false;
                    foreach (Connector connector in bubble.Connections) {
                        if (connector is Bubble) {
                            Bubble next = (Bubble)connector;
                            // Ignore the connections that are already searched for - 
                            // this won't be added to the stack
                            if (!bubbles.Contains(next)) {
                                if (!foundNewPath) {
                                    bubbles.Add(next);
                                } else {
                                    List<Bubble> newBubbles = new List<Bubble>();
                                    for (int j = 0; j < bubbles.Count - 1; j++)
                                        newBubbles.Add(bubbles[j]);
                                    newBubbles.Add(next);
                                    searchedBubbles.Insert(0, newBubbles);
                                    // Make sure the original isn't used again for searching
                                    i++;
                                }
                                foundNewPath = true;
                                // Ensure that another round will be triggered
                                foundMore++;
                            }
                            // If no additional connections were made, then the bubble chains
                            // are complete and the search is terminated for these ones.
                            if (!foundNewPath) {
                                finishedBubbles.Add(bubbles);
                            }
                        }
                    }
                } 
            }
            // The bubble chains that have been finished are now checked to see if they contain a word
            // It's important that the longest word is picked first, so make the search a descending search
            List<BubbleWordInfo> wordInfos = new List<BubbleWordInfo>();
            // Every prefix of three or more letters becomes a candidate. The chain A, B, S, O
            // gives ABS and ABSO, with reverses SBA and OSBA.
            foreach (List<Bubble> chain in finishedBubbles)
            {
                String word = "";
                String reverseWord = "";
                // Collect the letter sequences of the chain.
                // Letter bubbles start with index 0 coming from the building - these are the 
                // far right side letters.  Translates into the regular word composition.
                // By starting with index 0 in the word composition, we only build words from the right 
                // to the left, so the reverse composition is needed as well.
                foreach (Bubble bubble in chain) {
                    word += bubble.Letter;
                    reverseWord = bubble.Letter + reverseWord;
                    if (word.Length > 2)
                        wordInfos.Add(new BubbleWordInfo(chain, word, reverseWord));
                }
            }

            // Sort the strings by length; they are checked from the longest down
            wordInfos.Sort(delegate(BubbleWordInfo a, BubbleWordInfo b) { return a.word.Length.CompareTo(b.word.Length); });

            // The list is sorted by ascending length and read from the end, so the longest word
            // wins. List.Sort is not stable, so order among equal lengths is not fixed. For each
            // entry, the forward spelling is tried before the reverse one.
            for (int i = wordInfos.Count - 1; i >= 0; i--)
            {
                BubbleWordInfo wordInfo = wordInfos[i];
                if (wordInfo.word.Length < 3)
                    break;
		
                // If any word was selected to be announced, that will automatically cancel previous announcements
                if (Dictionary.Instance.Contains(wordInfo.word))
                {
                    // Remove any Bubbles for this word that are left over, which may happen if two words from
                    // the same chain are discovered, e.g., column composed of ABS -> abs and absorb - by checking
                    // for the longest word first, we can make sure that these words are checked for in order.
                    if (wordInfo.bubbles.Count > wordInfo.word.Length)
                        wordInfo.bubbles.RemoveRange(wordInfo.word.Length, wordInfo.bubbles.Count - wordInfo.word.Length);

                    // Pass down the Bubbles and the word to be announced.
                    AnnounceWord(wordInfo.bubbles, wordInfo.word);
                    // Only one word is announced per search.
                    break;
                }
                else if (Dictionary.Instance.Contains(wordInfo.reverseWord))
                {
                    if (wordInfo.bubbles.Count > wordInfo.word.Length)
                        wordInfo.bubbles.RemoveRange(wordInfo.word.Length, wordInfo.bubbles.Count - wordInfo.word.Length);
		
                    // Since this word is being announced reverse, e.g., the reverse of abs is sba, 
                    // the bubbles need to be reversed to maintain the right order.
                    wordInfo.bubbles.Reverse();
                    // This reverses the list shared with other entries from the same chain; the
                    // loop stops right after.
                    AnnounceWord(wordInfo.bubbles, wordInfo.reverseWord);
                    break;
                }
            }

        }
    }
}
