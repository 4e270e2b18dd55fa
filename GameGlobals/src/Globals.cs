/*
 * Holds the game's shared content and state in one object that other code reaches through the
 * static Instance property. The constructor stores the content manager, creates the random
 * generator and an invariant culture, and then loads every texture, font, sound effect and song
 * into dictionaries keyed by short names. After loading, it sets up the particle renderer, the
 * song shuffle list and the storage state. The playback helpers look up those dictionaries by key,
 * and PlayRandomSong draws songs without repeats until all have played. GetSignedInGamer reads
 * Globals.Instance rather than the current object, and the constructor does not assign Instance
 * itself, so callers must assign it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using ProjectMercury.Renderers;


namespace GameGlobals
{
    /// <summary>
    /// A singleton class. Holds loaded content and shared game state.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// These are const values, so the compiler copies them into every assembly that uses them.
        /// A changed value only takes effect in those assemblies after they are rebuilt.
        /// </summary>
        public const int SCREEN_RESOLUTION_X = 1280;
        public const int SCREEN_RESOLUTION_Y = 720;
        public const int LEVEL_COUNT = 30;

        // Singleton stuff.
        public static Globals Instance { get; set; }
       
        // Songs left to play.
        List<int> randomSongsLeft;

        // Game content manager.
        private ContentManager contentManager;
        /// <summary>
        /// Must be set before any Load method runs, because each of them calls ContentManager.Load
        /// through this property.
        /// </summary>
        public ContentManager ContentManager
        {
          get { return contentManager; }
          set { contentManager = value; }
        }

        // Storage of all loaded textures.
        Dictionary<string, GameTexture> textures;

        /// <summary>
        /// All loaded textures.
        /// </summary>
        public Dictionary<string, GameTexture> Textures
        {
          // The setter replaces the whole dictionary. LoadTextures also assigns a new dictionary,
          // so any code still holding the old dictionary will not see entries loaded later.
          get { return textures; }
          set { textures = value; }
        }
 
        // Storage of all loaded fonts.
        Dictionary<string, SpriteFont> fonts;

        /// <summary>
        /// All loaded fonts.
        /// </summary>
        public Dictionary<string, SpriteFont> Fonts
        {
          // Like Textures, this is replaced wholesale by LoadFonts. Lookups with an unknown key
          // throw KeyNotFoundException rather than returning null.
          get { return fonts; }
          set { fonts = value; }
        }

        // Storage of all loaded sound effects.
        Dictionary<string, SoundEffect> soundEffects;

        /// <summary>
        /// All loaded sound effects.
        /// </summary>
        public Dictionary<string, SoundEffect> SoundEffects
        {
          // PlayFX and CreateFxInstance index this dictionary directly by name, so a misspelled or
          // unloaded key throws KeyNotFoundException at the call.
          get { return soundEffects; }
          set { soundEffects = value; }
        }

        // Storage of all loaded songs.
        Dictionary<string, Song> songs;

        /// <summary>
        /// All loaded songs.
        /// </summary>
        public Dictionary<string, Song> Songs
        {
          // PlaySong indexes this dictionary by name. PlayRandomSong builds its keys as "Song1"
          // through "Song7", so those seven keys must exist.
          get { return songs; }
          set { songs = value; }
        }

        // The random number generator.
        Random random;

        /// <summary>
        /// This single generator is shared by PlayRandomSong and any other caller. Replacing it
        /// through the setter changes the random sequence for all of them.
        /// </summary>
        public Random Random
        {
          get { return random; }
          set { random = value; }
        }

        // The culture info.
        CultureInfo invariantCultureInfo;

        /// <summary>
        /// Built from the empty culture name, which .NET resolves to the invariant culture. It
        /// gives number and date formatting that does not depend on the machine's regional
        /// settings.
        /// </summary>
        public CultureInfo InvariantCultureInfo
        {
          get { return invariantCultureInfo; }
          set { invariantCultureInfo = value; }
        }

        // The particle renderer for all stuff.
        PointSpriteRenderer particleRenderer;

        /// <summary>
        /// Created and loaded at the end of the constructor, after all other content. It is null
        /// until then.
        /// </summary>
        public PointSpriteRenderer ParticleRenderer
        {
          get { return particleRenderer; }
          set { particleRenderer = value; }
        }

        // The player index that has should be using the stuff currently.
        PlayerIndex? playerIndex;

        /// <summary>
        /// Nullable; null means no player has been chosen yet. GetSignedInGamer compares against
        /// this value, and a null here never equals a gamer's index, so that method then returns
        /// null.
        /// </summary>
        public PlayerIndex? PlayerIndex
        {
          get { return playerIndex; }
          set { playerIndex = value; }
        }

        // Current storage device.
        private StorageDevice storageDevice;

        /// <summary>
        /// Stays null until other code selects a device. Its state is tracked separately in
        /// StorageDeviceState.
        /// </summary>
        public StorageDevice StorageDevice
        {
          get { return storageDevice; }
          set { storageDevice = value; }
        }

        // Current storage device state.
        private StorageDeviceState storageDeviceState;

        /// <summary>
        /// The constructor starts this at NoSelection. Other code is expected to move it on as a
        /// device is chosen.
        /// </summary>
        public StorageDeviceState StorageDeviceState
        {
          get { return storageDeviceState; }
          set { storageDeviceState = value; }
        }
        
        // Array of messages to display to the player at the start of stage choosing.
        private string[] startScreenMessage;

        /// <summary>
        /// The constructor sets this to null, so any reader must handle the null case before
        /// indexing the array.
        /// </summary>
        public string[] StartScreenMessage
        {
          get { return startScreenMessage; }
          set { startScreenMessage = value; }
        }

        /// <summary>
        /// Debug string. Set to "" to hide the debug.
        /// </summary>
        public string DebugString { get; set; }

        /// <summary>
        /// Loads all content at construction, so creating this object does blocking file and
        /// content reads. The order of steps matters: ContentManager first, then the content
        /// dictionaries, then the renderer.
        /// </summary>
        public Globals(ContentManager contentManager, GraphicsDeviceManager graphicsDeviceManager)
        {
            // This is assigned first because every Load method below reads the ContentManager
            // property, not the constructor parameter.
            ContentManager = contentManager;

            // Create miscellaneous.
            Random = new Random();
            // An empty culture name gives the invariant culture, the same one
            // CultureInfo.InvariantCulture returns.
            InvariantCultureInfo = new CultureInfo("");

            // Load content.
            LoadTextures();
            // Each Load call builds a fresh dictionary, so calling any of them again later
            // discards earlier entries for that content type.
            LoadFonts();
            LoadSoundEffects();
            LoadSongs();

            // ShaderContentPath and GraphicsDeviceService are set before LoadContent, which needs
            // both to load the point-sprite shader through the given content manager.
            ParticleRenderer = new PointSpriteRenderer();
            ParticleRenderer.ShaderContentPath = "PointSprite";
            ParticleRenderer.GraphicsDeviceService = graphicsDeviceManager;
            // This uses the constructor parameter, which is the same object just stored in
            // ContentManager.
            ParticleRenderer.LoadContent(contentManager);

            // The list starts empty, so the first PlayRandomSong call fills it with 1 to 7.
            randomSongsLeft = new List<int>();

            // Marks that no storage device has been picked yet. StorageDevice itself remains null.
            StorageDeviceState = StorageDeviceState.NoSelection;

            StartScreenMessage = null;
            // An empty string is the value the summary above describes as hiding the debug output.
            DebugString = "";
        }

        /// <summary>
        /// Builds the texture dictionary in two ways. First it scans two content folders on disk
        /// and registers each file under its name without the extension. Then it adds fixed entries
        /// by hand. Every line assigns through the indexer, so a later entry with the same key
        /// silently replaces an earlier one. For example, a file Props/Fog.xnb would be overwritten
        /// by the fixed "Fog" entry below.
        /// </summary>
        public void LoadTextures()
        {
          Textures = new Dictionary<string, GameTexture>();
          DirectoryInfo di;
          FileInfo[] rgFiles;
          string tempString;

          // Items.
          di = new DirectoryInfo("Content/Textures/Level/Props");
          // The path is relative to the process's current directory, not the content root. If the
          // folder is missing, DirectoryInfo.GetFiles throws DirectoryNotFoundException. "*.*"
          // matches every file in the folder.
          rgFiles = di.GetFiles("*.*");
          foreach (FileInfo fi in rgFiles)
          {
            // Strips the text after the last dot. For example, "Crate.xnb" becomes "Crate" and
            // "a.b.xnb" becomes "a.b". A file name with no dot makes LastIndexOf return -1, and
            // Substring then throws ArgumentOutOfRangeException.
            tempString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));
            // The content manager takes asset names without extension, relative to its root
            // directory, so the stripped name is appended to the backslash path.
            Textures[tempString] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Props\\" + tempString));
          }

          // Black screen.
          Textures["BlackScreen"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\BlackScreen"));

          // Gamepad.
          di = new DirectoryInfo("Content/Textures/Gamepad/");
          // Keys from this folder share one namespace with the Props keys above. A file with the
          // same base name in both folders keeps only the Gamepad texture.
          rgFiles = di.GetFiles("*.*");
          foreach (FileInfo fi in rgFiles)
          {
            tempString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));
            Textures[tempString] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Gamepad\\" + tempString));
          }

          // Particles.
          Textures["Fog"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Fog"));

          // Background.
          Textures["Background1"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Background1"));
          // Level backgrounds use the plain keys Background1 to Background4. The intro backgrounds
          // further down get an "Intro" prefix so the two sets do not overwrite each other.
          Textures["Background2"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Background2"));
          Textures["Background3"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Background3"));
          Textures["Background4"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Background4"));

          // Ground.
          Textures["Ground"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Ground"));

          // Images.
          Textures["Bubble"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Building\\Bubble"));
          Textures["Bubble2x"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Building\\Bubble2x"));
          Textures["BubbleWordFx"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Building\\BubbleWordFx"));
          Textures["Connection"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Building\\Connection"));
          Textures["Fireball"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Building\\Fireball"));

          Textures["Chopper"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Chopper"));
          Textures["ChopperBackRotor"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\ChopperBackRotor"));
          Textures["ChopperRotorTip"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\ChopperRotorTip"));

          // Five separate textures keyed BubblePower0 through BubblePower4, so valid numeric
          // suffixes run from 0 to 4.
          Textures["BubblePower0"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\BubblePower0"));
          Textures["BubblePower1"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\BubblePower1"));
          Textures["BubblePower2"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\BubblePower2"));
          Textures["BubblePower3"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\BubblePower3"));
          Textures["BubblePower4"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\BubblePower4"));

          // The key drops the Player subfolder from the asset path. Callers use only the short
          // name, so two assets with the same file name in different folders would need distinct
          // keys.
          Textures["Pointer"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\Pointer"));
          Textures["LetterButton"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\LetterButton"));
          Textures["BallTrajectory"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\BallTrajectory"));
          Textures["LetterPower"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\LetterPower"));
          Textures["BellyLetter"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\BellyLetter"));
            
          Textures["DinosaurBackArm"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurBackArm"));
          Textures["DinosaurBackLeg"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurBackLeg"));
          Textures["DinosaurFrontArm"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurFrontArm"));
          Textures["DinosaurFrontLeg"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurFrontLeg"));
          Textures["DinosaurHead"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurHead"));
          Textures["DinosaurHeadDead"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurHeadDead"));
          Textures["DinosaurHeadFireEater"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurHeadFireEater"));
          Textures["DinosaurTorso"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurTorso"));
          Textures["DinosaurHeadEyelid"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurHeadEyelid"));
          Textures["DinosaurHeadTickled"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\DinosaurHeadTickled"));

          Textures["ProgressMarkerBase"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\ProgressMarkerBase"));
          Textures["ProgressMarkerDinosaur"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Player\\ProgressMarkerDinosaur"));

          // The key "All" maps to a single texture in the Level folder and has no connection to
          // the folder scans above.
          Textures["All"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\All"));

          Textures["F16"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Bonus\\F16"));
          Textures["F16Crash"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Bonus\\F16Crash"));
          Textures["Missile"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Bonus\\Missile"));
          Textures["MissileFlying"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Level\\Bonus\\MissileFlying"));

          // Title.
          Textures["Title"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Title"));
          Textures["Slider"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Slider"));
          Textures["SliderPointer"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\SliderPointer"));

          // Intro.
          Textures["Paper"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Paper"));
          Textures["SplashScreen"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\SplashScreen"));
          // The key adds the "Intro" prefix while the asset name does not. This keeps these four
          // textures apart from the level's Background1 to Background4 keys.
          Textures["IntroBackground1"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Background1"));
          Textures["IntroBackground2"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Background2"));
          Textures["IntroBackground3"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Background3"));
          Textures["IntroBackground4"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Background4"));
          Textures["Meme1"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Meme1"));
          Textures["Meme2"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Meme2"));
          Textures["Meme3"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Intro\\Meme3"));

          // HUD.
          Textures["Arrow"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\Arrow"));
          Textures["ThumbstickArrows"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\ThumbstickArrows"));

          // End.
          Textures["Girl"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\End\\Girl"));
          Textures["DeadGirl"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\End\\DeadGirl"));
          Textures["Mayor"] = new GameTexture(ContentManager.Load<Texture2D>("Textures\\End\\Mayor"));
        }

        public void LoadFonts()
        {
          // Every font is loaded up front, so later lookups never touch the disk. A font missing
          // from the content build throws here, during construction.
          Fonts = new Dictionary<string, SpriteFont>();

          Fonts["Canaith"] = ContentManager.Load<SpriteFont>("Fonts\\Canaith");
          Fonts["CanaithBig"] = ContentManager.Load<SpriteFont>("Fonts\\CanaithBig");
          Fonts["CourierNew"] = ContentManager.Load<SpriteFont>("Fonts\\CourierNew");
          Fonts["Tahoma"] = ContentManager.Load<SpriteFont>("Fonts\\Tahoma");
          Fonts["TahomaBig"] = ContentManager.Load<SpriteFont>("Fonts\\TahomaBig");
          Fonts["TahomaHuge"] = ContentManager.Load<SpriteFont>("Fonts\\TahomaHuge");

          Fonts["PeopleSpeak"] = ContentManager.Load<SpriteFont>("Fonts\\PeopleSpeak");
          Fonts["LevelInfo"] = ContentManager.Load<SpriteFont>("Fonts\\LevelInfo");

          Fonts["MainMenu"] = ContentManager.Load<SpriteFont>("Fonts\\MainMenu");
          Fonts["Intro"] = ContentManager.Load<SpriteFont>("Fonts\\Intro");
          Fonts["Highscores"] = ContentManager.Load<SpriteFont>("Fonts\\Highscores");
          Fonts["HighscoresBig"] = ContentManager.Load<SpriteFont>("Fonts\\HighscoresBig");
          Fonts["Credits"] = ContentManager.Load<SpriteFont>("Fonts\\Credits");
          Fonts["CreditsBig"] = ContentManager.Load<SpriteFont>("Fonts\\CreditsBig");

          Fonts["TutorialText"] = ContentManager.Load<SpriteFont>("Fonts\\TutorialText");
          Fonts["TutorialButtons"] = ContentManager.Load<SpriteFont>("Fonts\\TutorialButtons");
        }

        public void LoadSoundEffects()
        {
          // Keys match the asset file names, without the folder. Numbered groups such as Scream1
          // to Scream6 are stored as separate keys, not as a list.
          SoundEffects = new Dictionary<string, SoundEffect>();

          // Level.
          SoundEffects["Thump1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Thump1");

          SoundEffects["LevelWon1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon1");
          SoundEffects["LevelWon2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon2");
          SoundEffects["LevelWon3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon3");
          SoundEffects["LevelWon4"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon4");
          SoundEffects["LevelWon5"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon5");
          SoundEffects["LevelWon6"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LevelWon6");

          SoundEffects["WinningRoar1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\WinningRoar1");
          SoundEffects["WinningRoar2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\WinningRoar2");
          SoundEffects["WinningRoar3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\WinningRoar3");
          SoundEffects["WinningRoar4"] = ContentManager.Load<SoundEffect>("Sound\\FX\\WinningRoar4");

          SoundEffects["LosingRoar1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LosingRoar1");
          SoundEffects["LosingRoar2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\LosingRoar2");

          SoundEffects["Explosion1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Explosion1");
          SoundEffects["Explosion2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Explosion2");
          SoundEffects["GlassBreaking"] = ContentManager.Load<SoundEffect>("Sound\\FX\\GlassBreaking");

          SoundEffects["Scream1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream1");
          SoundEffects["Scream2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream2");
          SoundEffects["Scream3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream3");
          SoundEffects["Scream4"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream4");
          SoundEffects["Scream5"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream5");
          SoundEffects["Scream6"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Scream6");

          SoundEffects["BubbleTouch1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleTouch1");
          SoundEffects["BubbleTouch2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleTouch2");
          SoundEffects["BubbleTouch3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleTouch3");
          SoundEffects["BubbleTouch4"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleTouch4");
          SoundEffects["BubbleTouch5"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleTouch5");

          SoundEffects["BuildingFalling1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BuildingFalling1");
          SoundEffects["BuildingFalling2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BuildingFalling2");

          SoundEffects["BubbleSpit1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleSpit1");
          SoundEffects["BubbleSpit2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\BubbleSpit2");

          SoundEffects["Conga1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Conga1");
          SoundEffects["Conga2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Conga2");
          
          SoundEffects["Chopper"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Chopper");
          SoundEffects["ChopperRight"] = ContentManager.Load<SoundEffect>("Sound\\FX\\ChopperRight");
          SoundEffects["ChopperWrong"] = ContentManager.Load<SoundEffect>("Sound\\FX\\ChopperWrong");

          SoundEffects["FireballLaunch"] = ContentManager.Load<SoundEffect>("Sound\\FX\\FireballLaunch");
          
          // Menu.
          SoundEffects["MenuChange"] = ContentManager.Load<SoundEffect>("Sound\\FX\\MenuChange");

          // End-level voiceovers.
          SoundEffects["End1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Voiceovers\\End1");
          // These assets come from the Voiceovers subfolder, but the keys End1 to End4 leave the
          // folder out.
          SoundEffects["End2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Voiceovers\\End2");
          SoundEffects["End3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Voiceovers\\End3");
          SoundEffects["End4"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Voiceovers\\End4");

          // Bonus.
          SoundEffects["Missile1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Missile1");
          SoundEffects["Missile2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Missile2");
          SoundEffects["Crash"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Crash");

          // Girl.
          SoundEffects["Giggle1"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Giggle1");
          SoundEffects["Giggle2"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Giggle2");
          SoundEffects["Giggle3"] = ContentManager.Load<SoundEffect>("Sound\\FX\\Giggle3");
        }

        public void LoadSongs()
        {
          // The keys Song1 to Song7 must match the 1 to 7 loop in PlayRandomSong. Adding a Song8
          // here has no effect on random play unless that loop's bound is also changed.
          Songs = new Dictionary<string, Song>();

          Songs["MainTheme"] = ContentManager.Load<Song>("Sound\\Song\\MainTheme");
          Songs["Song1"] = ContentManager.Load<Song>("Sound\\Song\\Song1");
          Songs["Song2"] = ContentManager.Load<Song>("Sound\\Song\\Song2");
          Songs["Song3"] = ContentManager.Load<Song>("Sound\\Song\\Song3");
          Songs["Song4"] = ContentManager.Load<Song>("Sound\\Song\\Song4");
          Songs["Song5"] = ContentManager.Load<Song>("Sound\\Song\\Song5");
          Songs["Song6"] = ContentManager.Load<Song>("Sound\\Song\\Song6");
          Songs["Song7"] = ContentManager.Load<Song>("Sound\\Song\\Song7");
        }

        /// <summary>
        /// Draw string with shading.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="spriteFont">The sprite font.</param>
        /// <param name="text">The string.</param>
        /// <param name="position">The position.</param>
        /// <param name="color">The color of the string.</param>
        /// <param name="shadeColor">The color of the shade.</param>
        /// <param name="rotation">Rotation.</param>
        /// <param name="origin">Origin.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="spriteEffects">Sprite effects.</param>
        /// <param name="layerDepth">Layer depth.</param>
        /// <param name="shadeDistance">Offset of the shade.</param>
        public void DrawShadedString(SpriteBatch spriteBatch, SpriteFont spriteFont, string text, Vector2 position,
          Color color, Color shadeColor, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects,
          float layerDepth, float shadeDistance)
        {
          // Draw shade.
          spriteBatch.DrawString(spriteFont, text, position + new Vector2(shadeDistance, shadeDistance), shadeColor,
            rotation, origin, scale, spriteEffects, layerDepth);

          // Draw string.
          spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, spriteEffects, layerDepth);
        }

        /// <summary>
        /// Plays a sound effect.
        /// </summary>
        /// <param name="name">The name of the sound effect.</param>
        /// <param name="volume">The volume, between 0 and 1.</param>
        public void PlayFX(string name, float volume)
        {
          // The arguments are volume, pitch and pan, with pitch and pan fixed at 0. This is
          // fire-and-forget: no handle is returned, so the sound cannot be stopped or adjusted
          // once started.
          SoundEffects[name].Play(volume, 0.0f, 0.0f);
        }

        /// <summary>
        /// Creates a sound effect instance.
        /// </summary>
        /// <param name="name">The name of the sound effect.</param>
        /// <returns></returns>
        public SoundEffectInstance CreateFxInstance(string name)
        {
          // Returns a fresh instance that is not playing yet. The caller owns it and must call
          // Play, and can stop, loop or dispose it.
          return SoundEffects[name].CreateInstance();
        }

        /// <summary>
        /// Plays a song.
        /// </summary>
        public void PlaySong(string name)
        {
          // MediaPlayer plays one song at a time, so this replaces whatever song is currently
          // playing.
          MediaPlayer.Play(Songs[name]);
        }

        /// <summary>
        /// Pauses the song.
        /// </summary>
        public void PauseSong()
        {
          // Pauses the global media player, whichever song it was playing, including songs started
          // outside these helpers.
          MediaPlayer.Pause();
        }

        /// <summary>
        /// Resume the song.
        /// </summary>
        public void ResumeSong()
        {
          // Has an effect only when the media player is paused.
          MediaPlayer.Resume();
        }

        /// <summary>
        /// Plays a random song that has not been played yet.
        /// </summary>
        public void PlayRandomSong(bool resumeIfPaused)
        {
          // A paused song is never replaced. With resumeIfPaused false, the method just returns
          // and the song stays paused.
          if (MediaPlayer.State == MediaState.Paused)
          {
            if (resumeIfPaused)
            {
              MediaPlayer.Resume();
            }
            return;
          }

          // Check if the song list is empty; if so, refill it.
          if (randomSongsLeft.Count == 0)
          {
            // Refills with the numbers 1 to 7, one per SongN key. Right after a refill, the song
            // that just finished can be picked again immediately.
            for (int i = 1; i <= 7; i++)
            {
              randomSongsLeft.Add(i);
            }
          }

          // Random.Next(n) returns 0 to n-1, so this picks a random position in the list. For
          // example, with the list [2, 5, 7], Next(3) returning 1 gives choice 5 and plays
          // "Song5".
          int choice = randomSongsLeft[Random.Next(randomSongsLeft.Count)];
          PlaySong("Song" + choice);

          // List.Remove removes by value, not by index, so 5 is taken out and the list becomes [2,
          // 7]. After seven calls every song has played once and the list is empty again. If
          // PlaySong throws, the choice stays in the list.
          randomSongsLeft.Remove(choice);
        }

        #region Helper, display methods

        /// <summary>
        /// Gets the current signed-in gamer.
        /// </summary>
        /// <returns>Gamer, null if invalid.</returns>
        public SignedInGamer GetSignedInGamer()
        {
          // Searches the gamers currently signed in for the one bound to the chosen controller.
          // The first match wins.
          foreach (SignedInGamer signedIn in Gamer.SignedInGamers)
          {
            // This compares against Globals.Instance, not this object, so Instance must be set. A
            // null PlayerIndex never matches, so the loop then finds nothing.
            if (signedIn.PlayerIndex == Globals.Instance.PlayerIndex)
            {
              // Returns the first signed-in gamer whose controller index equals the stored
              // PlayerIndex.
              return signedIn;
            }
          }

          // if this code is reached, then the gamer signed in on our gamer profile isn't
          // signed in on the current screen any more, so return null
          return null;
        }

        #endregion
    }
}
