using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// The game as the program runs it: one DinosaurGame for the whole run, stepped frame by frame, with an SDL
    /// virtual game controller as the player's pad (MonoGame reads it as it reads a real one).
    /// </summary>
    public sealed unsafe class Play
    {
        /// <summary>
        /// One game for the whole process: the tests share its window, content and SDL.
        /// </summary>
        private static Play instance;

        /// <summary>
        /// The game, started (window, content, intro) on first use.
        /// </summary>
        public static Play Game { get { return instance ?? (instance = new Play()); } }

        public readonly DinosaurGame Dino;
        private readonly object platform;
        private readonly MethodInfo pumpEvents;
        private readonly delegate* unmanaged<int, int, int, int, int> attach;
        private readonly delegate* unmanaged<int, int> detach;
        private readonly delegate* unmanaged<int, IntPtr> open;
        private readonly delegate* unmanaged<IntPtr, int, byte, int> setButton;
        private readonly delegate* unmanaged<IntPtr, int, short, int> setAxis;
        private IntPtr pad;
        private int device;
        private int frame;

        // SDL's game controller button order, which its mapping of a virtual controller follows.
        private static readonly Buttons[] order =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
        };

        /// <summary>
        /// Linux only: dlopen is used to find the SDL copy already loaded.
        /// </summary>
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        private Play()
        {
            // Relative paths, such as content, resolve against the test output folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The storage device stand-in is the user's data folder: a fresh one for the tests
            string dataHome = Directory.CreateTempSubdirectory("dinosaur-tests").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            // The temporary data folder is removed when the process ends.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(dataHome, true);
            Dino = new DinosaurGame();
            // With no inactive sleep, the game does not pause every frame when its window lacks
            // focus.
            Dino.InactiveSleepTime = TimeSpan.Zero;
            // "Platform" is declared on MonoGame's Game, so that type is given; DinosaurGame's own
            // type does not list the base class's non-public fields.
            platform = Get(Dino, "Platform", typeof(Game));
            // SdlRunLoop pumps SDL's events; without it the virtual pad's changes never reach
            // MonoGame's input state.
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            // One frame first, so MonoGame has loaded and started SDL before its exports are
            // looked up.
            Dino.RunOneFrame();

            // The SDL that MonoGame loaded (RTLD_LAZY | RTLD_NOLOAD: never a second copy)
            IntPtr sdl = dlopen("libSDL2-2.0.so.0", 1 | 4);
            attach = (delegate* unmanaged<int, int, int, int, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtual");
            detach = (delegate* unmanaged<int, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickDetachVirtual");
            open = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");
            setButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
            setAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis");
            Plug();
        }

        /// <summary>
        /// Reads a non-public field.
        /// </summary>
        public static object Get(object owner, string name, Type type = null)
        {
            // The type is needed for a field declared on a base class. A wrong name makes GetField
            // return null, and the call throws.
            return (type ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Writes a non-public field.
        /// </summary>
        public static void Set(object owner, string name, object value)
        {
            // Only finds fields declared on the owner's own type.
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }

        /// <summary>
        /// Empties the dictionary's letter bag: it is filled anew from Letters.xml on the next letter dealt.
        /// </summary>
        public static void EmptyLetterBag()
        {
            ((List<char>)Get(Dictionary.Instance, "consonantLetters")).Clear();
            ((List<char>)Get(Dictionary.Instance, "vowelLetters")).Clear();
        }

        /// <summary>
        /// The level (or menu screen) the game shows.
        /// </summary>
        public Level Level { get { return (Level)Get(Dino, "level"); } }

        public string Transition { get { return Get(Dino, "transitionState").ToString(); } }

        /// <summary>
        /// Whether the game has asked MonoGame to close the program.
        /// </summary>
        public int Exits
        {
            // The platform keeps this flag as an int.
            get { return (int)Get(platform, "_isExiting"); }
            set { platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(platform, value); }
        }

        /// <summary>
        /// Runs frames as the program's loop does: SDL events, then update and draw (one frame in eight drawn:
        /// a software-rendered frame is slow).
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
                // The counter runs across calls, so every eighth frame overall is drawn;
                // SuppressDraw skips only the next frame's draw.
                if (++frame % 8 != 0)
                    Dino.SuppressDraw();
                Dino.RunOneFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given number of frames.
        /// </summary>
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            // The condition is checked before each frame: if it already holds, no frame runs;
            // after maxFrames frames without it, this throws.
            for (int i = 0; !condition(); i++)
            {
                if (i == maxFrames)
                    throw new TimeoutException("condition not met in " + maxFrames + " frames");
                Frames(1);
            }
        }

        /// <summary>
        /// Attaches the pad (SDL virtual game controller: 6 axes, 15 buttons) with its sticks and triggers at rest.
        /// </summary>
        public void Plug()
        {
            // Type 1 is SDL's game controller type; no hats. The returned device index is what
            // detach takes.
            device = attach(1, 6, 15, 0);
            pad = open(device);
            Stick(0, 0);
            // Axes 4 and 5 are the triggers, which rest at the axis minimum.
            setAxis(pad, 4, short.MinValue);
            setAxis(pad, 5, short.MinValue);
            // Two frames let MonoGame see the device arrive.
            Frames(2);
        }

        public void Unplug()
        {
            detach(device);
            Frames(2);
        }

        public void Hold(Buttons button, bool down)
        {
            // The SDL button index is the button's place in order: Back is 4, DPadDown 12.
            setButton(pad, Array.IndexOf(order, button), (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Taps each button: held for two frames, then released for six (menus take no press within 100 ms
        /// of a change).
        /// </summary>
        public void Press(params Buttons[] buttons)
        {
            foreach (Buttons button in buttons)
            {
                Hold(button, true);
                Frames(2);
                Hold(button, false);
                // Six released frames keep the next press out of the menu's 100 ms of ignoring
                // input.
                Frames(6);
            }
        }

        /// <summary>
        /// Moves the left stick (-1..1, y up).
        /// </summary>
        public void Stick(float x, float y)
        {
            setAxis(pad, 0, (short)(x * 32767));
            // SDL's y axis grows downward, hence the negation; 1 gives 32767 and -1 gives -32767,
            // never short.MinValue.
            setAxis(pad, 1, (short)(-y * 32767));
        }

        /// <summary>
        /// Moves the menu selection down to the option with the tag.
        /// </summary>
        public void Choose(string tag)
        {
            for (int i = 0; Level.ActiveMenu.SelectedOption.Tag != tag; i++)
            {
                // Gives up after eight presses down.
                if (i == 8)
                    throw new InvalidOperationException("no option " + tag);
                Press(Buttons.DPadDown);
            }
        }

        /// <summary>
        /// Lets the fades of a change of screen run to their end.
        /// </summary>
        public void Settle()
        {
            // Settled only when no change of state is pending and no transition runs.
            Until(() => Level.CurrentNextState == Level.NextState.None && Transition == "None");
        }

        /// <summary>
        /// From wherever the game is, to the start screen (as a lost sign-in does).
        /// </summary>
        public void ToStartScreen()
        {
            // Back skips the intro, which would otherwise still be running.
            if (Transition == "IntroSequence")
                Press(Buttons.Back);
            if (Level.CurrentState != Level.State.ShowingStartScreen)
                Level.CurrentNextState = Level.NextState.StartScreen;
            Settle();
        }

        /// <summary>
        /// From wherever the game is, to the main menu with a signed-in player.
        /// </summary>
        public void ToMainMenu()
        {
            ToStartScreen();
            Press(Buttons.Start);
            Settle();
            // Six frames keep the caller's first press clear of the new menu's 100 ms of ignoring
            // input.
            Frames(6);
        }

        /// <summary>
        /// Starts the given level as Continue Game and Next Level do, for a freshly signed-in player; with a seed,
        /// the level and its letters (from a new letter bag) are made from that seed.
        /// </summary>
        public Level StartLevel(int number, Difficulty difficulty = Difficulty.Normal, int? seed = null)
        {
            ToMainMenu();
            if (seed != null)
            {
                // The level and the refilled letter bag both draw from this shared Random, so one
                // seed makes them repeatable.
                Globals.Instance.Random = new Random(seed.Value);
                EmptyLetterBag();
            }
            // Set before the level is requested, as Continue Game does from the player's data.
            GameData.CurrentPlayer.CurrentLevel = number;
            GameData.CurrentPlayer.CurrentDifficulty = difficulty;
            Level.CurrentNextState = Level.NextState.Level;
            Settle();
            return Level;
        }
    }
}
