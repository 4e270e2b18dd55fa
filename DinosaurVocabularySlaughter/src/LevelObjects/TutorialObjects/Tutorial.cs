/*
 * Runs the in-game tutorial as a fixed sequence of steps, each a TutorialObject stored under a
 * string id. The constructor creates every step, sets which inputs it accepts, whether it can be
 * skipped and where its arrow points, and records the ids in play order. Each Update forwards to
 * the current step, then either advances when that step reports finished or jumps back to an
 * earlier id when the step asks for a rollback. Once the last step finishes, Draw and Update no
 * longer touch any step. TutorialTipShootFireball is a step that completes when the first building
 * has lost all its attached bubbles.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
  /// <summary>
  /// Tutorial class.
  /// </summary>
  public class Tutorial
  {
    /// <summary>
    /// Steps keyed by id; a step is only reached if its key also appears in sequence.
    /// </summary>
    private Dictionary<string, TutorialObject> tutorialObjects;

    /// <summary>
    /// Play order as ids; currentTipIndex points into this list and reaches sequence.Count when the
    /// tutorial is over.
    /// </summary>
    private List<string> sequence;
    private int currentTipIndex;

    /// <summary>
    /// Looks up the id at the current index; after the final Advance the index is past the end, so
    /// callers check IsFinished before using this.
    /// </summary>
    public TutorialObject CurrentObject { get { return tutorialObjects[sequence[currentTipIndex]]; } }

    #region Properties

    /// <summary>
    /// Indicates if the tutorial has finished.
    /// </summary>
    public bool IsFinished { get; set; }

    #endregion
    
    /// <summary>
    /// Constructor for Tutorial.
    /// </summary>
    /// <param name="level">Current level.</param>
    public Tutorial(Level level)
    {
      // The chopper is held inactive for the tutorial from the start.
      level.Chopper.CurrentState = Chopper.State.Inactive;

      tutorialObjects = new Dictionary<string, TutorialObject>();

      sequence = new List<string>();

      // A text-only step with no images; plain TutorialTip steps keep their default input and skip
      // settings, unlike the interactive steps below.
      tutorialObjects["Goal"] = new TutorialTip(level, "Goal", new string[] {
          "Welcome!",
          "",
          "The goal of this game is to destroy",
          "all the buildings on each level.",
          "",
          "To do that you must spit letters",
          "and then explode the words they form." }, null);
      sequence.Add("Goal");

      tutorialObjects["BubbleShootAnimation"] = new TutorialBubbleShootAnimation(level, "BubbleShootAnimation");
      sequence.Add("BubbleShootAnimation");

      TutorialTipSelectLetter tutorialTipSelectLetter = new TutorialTipSelectLetter(level, "SelectLetter",
        new string[] {
          "Complete the word by hitting the \"v\" bubble",
          "with a bubble containing the letter \"e\".",
          "",
          "Use either the shoulder buttons, the triggers",
          "or left and right on the D-Pad to select letters",
          "on the dinosaur's back. Select the \"e\" letter." },
        new List<TutorialImage> {
          new TutorialImage("xboxControllerLeftShoulder", new Vector2(225, 400)),
          new TutorialImage("xboxControllerRightShoulder", new Vector2(375, 400)) });
      // Only letter selection is accepted and skipping is off, so the player has to perform the
      // action to get past this step.
      tutorialTipSelectLetter.AllowedInputs = TutorialObject.Inputs.SelectLetter;
      tutorialTipSelectLetter.AllowSkip = false;
      tutorialTipSelectLetter.DisplayArrow = true;
      tutorialTipSelectLetter.ArrowPosition = new Vector2(182, 500);
      // ArrowRotation takes radians, hence the conversion from degrees here and in the other arrow
      // setups.
      tutorialTipSelectLetter.ArrowRotation = MathHelper.ToRadians(25);
      tutorialObjects["SelectLetter"] = tutorialTipSelectLetter;
      sequence.Add("SelectLetter");

      tutorialObjects["DinosaurLetterInfo"] = new TutorialTip(level, "DinosaurLetterInfo", new string[] {
          "The letters you employ are replaced by the ones",
          "in the dinosaur's belly.",
          "",
          "Consonants are replaced by consonants",
          "and vowels by vowels." }, null);
      sequence.Add("DinosaurLetterInfo");

      TutorialTipPointHead tutorialTipPointHead = new TutorialTipPointHead(level, "PointHead",
        new string[] {
          "Use up and down on the thumbstick to point",
          "the dinosaur's head so that the trajectory",
          "ends on the bubble with the \"a\" letter." },
        new List<TutorialImage> {
          new TutorialImage("xboxControllerLeftThumbstick", new Vector2(165, 445)),
          new TutorialImage("ThumbstickArrows", new Vector2(165, 445)) });
      tutorialTipPointHead.AllowedInputs = TutorialObject.Inputs.PointHead;
      tutorialTipPointHead.AllowSkip = false;
      tutorialTipPointHead.DisplayArrow = true;
      tutorialTipPointHead.ArrowPosition = new Vector2(480, 550);
      tutorialTipPointHead.ArrowRotation = MathHelper.ToRadians(30);
      tutorialObjects["PointHead"] = tutorialTipPointHead;
      sequence.Add("PointHead");

      TutorialTipShootBubble tutorialTipShootBubble = new TutorialTipShootBubble(level, "ShootBubble",
        new string[] {
          "Press \"a\" to shoot the bubble." },
        new List<TutorialImage> {
          new TutorialImage("xboxControllerButtonA", new Vector2(365, 445)) });
      tutorialTipShootBubble.AllowedInputs = TutorialObject.Inputs.ShootBubble;
      tutorialTipShootBubble.AllowSkip = false;
      tutorialTipShootBubble.DisplayArrow = true;
      tutorialTipShootBubble.ArrowPosition = new Vector2(480, 550);
      tutorialTipShootBubble.ArrowRotation = MathHelper.ToRadians(30);
      tutorialObjects["ShootBubble"] = tutorialTipShootBubble;
      sequence.Add("ShootBubble");

      tutorialObjects["WordInfo"] = new TutorialTip(level, "WordInfo", new string[] {
          "You formed the word \"wave\"!",
          "",
          "Words are displayed in red.",
          "When you form a word you can choose",
          "to destroy it or try to form a bigger word",
          "by appending more letter bubbles." }, null);
      sequence.Add("WordInfo");

      TutorialTip tutorialTip = new TutorialTip(level, "DamageInfo", new string[] {
          "A word causes more damage to a building",
          "if it's close to it.",
          "",
          "Bigger words and rare letters (\"x\", \"j\", etc.)",
          "cause greater damage.",
          "",
          "Rare letters have red tags circling them." }, null);
      // A non-interactive tip can still show an arrow; only its position and rotation are set,
      // leaving inputs and skipping at their defaults.
      tutorialTip.DisplayArrow = true;
      tutorialTip.ArrowPosition = new Vector2(280, 620);
      tutorialTip.ArrowRotation = MathHelper.ToRadians(180);
      tutorialObjects["DamageInfo"] = tutorialTip;
      sequence.Add("DamageInfo");

      TutorialTipShootFireball tutorialTipShootFireball = new TutorialTipShootFireball(level, "ShootFireball",
        new string[] {
          "To destroy a word you must shoot a fireball",
          "that hits any of the bubbles that form the word.",
          "",
          "Press \"b\" to shoot a fireball." },
        new List<TutorialImage> {
          new TutorialImage("xboxControllerButtonB", new Vector2(365, 445)) });
      tutorialTipShootFireball.AllowedInputs = TutorialObject.Inputs.ShootFireball;
      tutorialTipShootFireball.AllowSkip = false;
      tutorialObjects["ShootFireball"] = tutorialTipShootFireball;
      sequence.Add("ShootFireball");

      tutorialObjects["BuildingHit"] = new TutorialTip(level, "BuildingHit", new string[] {
          "Congratulations!",
          "",
          "You exploded your first word",
          "and destroyed a building!" }, null);
      sequence.Add("BuildingHit");

      tutorialObjects["ChopperIntro"] = new TutorialTip(level, "ChopperIntro", new string[] {
          "From time to time a helicopter will appear,",
          "carrying a word and a bonus.",
          "The word is missing its first letter.",
          "",
          "You get the bonus if you shoot the helicopter",
          "with a letter bubble that completes the word.",
          "",
          "Try it!" }, null);
      sequence.Add("ChopperIntro");

      TutorialTipChopper tutorialTipChopper = new TutorialTipChopper(level, "Chopper", new string[] { "" }, null);
      // The input flags are combined with bitwise OR, letting the player select letters, aim and
      // shoot freely while trying to hit the chopper.
      tutorialTipChopper.AllowedInputs = TutorialObject.Inputs.SelectLetter | TutorialObject.Inputs.PointHead | TutorialObject.Inputs.ShootBubble;
      tutorialTipChopper.AllowSkip = false;
      tutorialTipChopper.DisplayArrow = true;
      tutorialTipChopper.ArrowPosition = new Vector2(480, 550);
      tutorialTipChopper.ArrowRotation = MathHelper.ToRadians(-30);
      tutorialObjects["Chopper"] = tutorialTipChopper;
      sequence.Add("Chopper");

      tutorialObjects["ChopperDown"] = new TutorialTip(level, "ChopperDown", new string[] {
          "You guessed the word and got a power-up!",
          "",
          "Power-ups get you more time to finish each level,",
          "duplicate word damage, etc. There are 5 different",
          "power-ups, try them out!" }, null);
      sequence.Add("ChopperDown");

      tutorialObjects["End"] = new TutorialTip(level, "End", new string[] {
        "",
        "",
        "Congratulations, you finished the tutorial!",
        "",
        "Have fun!" }, null);
      sequence.Add("End");
    }

    /// <summary>
    /// Advances the tutorial at the end of each step.
    /// </summary>
    public void Advance() { currentTipIndex++; if (currentTipIndex >= sequence.Count) { IsFinished = true; } }

    /// <summary>
    /// Draws the tutorial.
    /// </summary>
    /// <param name="spriteBatch">SpriteBatch to draw the tutorial.</param>
    public void Draw(SpriteBatch spriteBatch)
    {
      // Guards against the out-of-range CurrentObject lookup once the sequence is exhausted.
      if (IsFinished == true) { return; }

      CurrentObject.Draw(spriteBatch);
    }

    /// <summary>
    /// Updates the tutorial.
    /// </summary>
    /// <param name="gameTime">Game time.</param>
    public void Update(GameTime gameTime)
    {
      if (IsFinished == true) { return; }

      // The step is updated first, so a finish or rollback it signals during this call is acted on
      // in the same frame.
      CurrentObject.Update(gameTime);
      
      // check if the current object is finished.
      if (CurrentObject.IsFinished == true)
      {
        // Stepping past the last id sets IsFinished, which stops later Draw and Update calls from
        // reaching any step.
        Advance();
      }
      // there's a rollback to an earlier state
      else if (CurrentObject.RollbackState != null)
      {
        // The request is read and cleared on the step that made it before the index moves, so it
        // is not acted on again when that step runs later. RollbackState must name an id in
        // sequence; IndexOf takes its first occurrence.
        string state = CurrentObject.RollbackState;
        CurrentObject.RollbackState = null;
        currentTipIndex = sequence.IndexOf(state);
        // CurrentObject now refers to the target step; clearing its flag lets an already completed
        // step run again instead of being passed over on the next Update.
        CurrentObject.IsFinished = false;
      }
    }
  }

  /// <summary>
  /// A fireball step that completes itself from the level's state rather than from player input.
  /// </summary>
  public class TutorialTipShootFireball : TutorialTip
  {
    public TutorialTipShootFireball(Level level, string id, string[] textLines, List<TutorialImage> images) : base(level, id, textLines, images) { }

    public override void Update(GameTime gameTime)
    {
      // The base tip logic runs first, then the completion check.
      base.Update(gameTime);

      // check if the word has been destroyed, if so, update the tip.
      if (level.Buildings[0].AttachedBubbles.Count == 0)
      {
        // Completion rests only on the attached bubble count of Buildings[0], so the tutorial
        // level needs a building at index 0.
        IsFinished = true;
      }
    }
  }
}
