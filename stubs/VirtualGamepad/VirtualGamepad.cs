// Stand-in for a physical Xbox-style gamepad (a device these machines lack), driven by a command script.
// A .NET startup hook (DOTNET_STARTUP_HOOKS=/path/VirtualGamepad.dll): once MonoGame has initialised SDL's
// joystick and game controller subsystems, it attaches an SDL virtual game controller in the same SDL library
// and sets its buttons, sticks and triggers from commands read one per line from the file named by
// VIRTUAL_GAMEPAD_SCRIPT, or else from standard input:
//   A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown,
//   DPadLeft, DPadRight   tap the button (held 100 ms, then released for 100 ms)
//   hold NAME / release NAME          press or release a button
//   LeftStick x y / RightStick x y    move a stick (-1..1, y up is positive as in XNA)
//   LeftTrigger v / RightTrigger v    pull a trigger (0..1)
//   wait MS                           pause; '#' starts a comment, blank lines are skipped
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Startup hook that attaches the virtual gamepad and plays the command script on a background thread.
/// </summary>
public static unsafe class StartupHook
{
    const uint SdlInitJoystick = 0x200, SdlInitGameController = 0x2000;
    const int SdlJoystickTypeGameController = 1;
    const int RtldLazy = 1, RtldNoLoad = 4;

    // SDL's game controller button order, which its automatic mapping for virtual game controllers follows
    static readonly string[] buttonNames =
    {
        "A", "B", "X", "Y", "Back", "Guide", "Start", "LeftStick", "RightStick",
        "LeftShoulder", "RightShoulder", "DPadUp", "DPadDown", "DPadLeft", "DPadRight",
    };

    static IntPtr joystick;
    static delegate* unmanaged<IntPtr, int, short, int> setAxis;
    static delegate* unmanaged<IntPtr, int, byte, int> setButton;

    [DllImport("libdl.so.2")]
    static extern IntPtr dlopen(string file, int mode);

    /// <summary>
    /// Called by the runtime before the game's Main.
    /// </summary>
    public static void Initialize()
    {
        new Thread(Run) { IsBackground = true, Name = "VirtualGamepad" }.Start();
    }

    static void Run()
    {
        // Bind to the SDL instance MonoGame loaded (matched by soname), never load a second one
        IntPtr sdl;
        while ((sdl = dlopen("libSDL2-2.0.so.0", RtldLazy | RtldNoLoad)) == IntPtr.Zero)
            Thread.Sleep(50);
        var wasInit = (delegate* unmanaged<uint, uint>)NativeLibrary.GetExport(sdl, "SDL_WasInit");
        var attach = (delegate* unmanaged<int, int, int, int, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtual");
        var open = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");
        var getError = (delegate* unmanaged<IntPtr>)NativeLibrary.GetExport(sdl, "SDL_GetError");
        setAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis");
        setButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
        while (wasInit(SdlInitJoystick | SdlInitGameController) != (SdlInitJoystick | SdlInitGameController))
            Thread.Sleep(50);

        // The virtual joystick calls lock SDL's joysticks, so they are safe beside MonoGame's event loop
        joystick = open(attach(SdlJoystickTypeGameController, 6, 15, 0));
        if (joystick == IntPtr.Zero)
        {
            Console.Error.WriteLine("VirtualGamepad: " + Marshal.PtrToStringUTF8(getError()));
            return;
        }
        SetTrigger(4, 0f);
        SetTrigger(5, 0f);

        string script = Environment.GetEnvironmentVariable("VIRTUAL_GAMEPAD_SCRIPT");
        using (TextReader reader = string.IsNullOrEmpty(script) ? Console.In : File.OpenText(script))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int hash = line.IndexOf('#');
                string[] words = (hash >= 0 ? line.Substring(0, hash) : line)
                    .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                bool done;
                try
                {
                    done = words.Length == 0 || Execute(words);
                }
                catch (FormatException)
                {
                    done = false;
                }
                if (!done)
                    Console.Error.WriteLine("VirtualGamepad: cannot do '" + line.Trim() + "'");
            }
        }
    }

    static bool Execute(string[] words)
    {
        string command = words[0].ToLowerInvariant();
        int button = words.Length == 2 && (command == "hold" || command == "release") ? ButtonIndex(words[1]) : -1;
        if (button >= 0)
        {
            setButton(joystick, button, (byte)(command == "hold" ? 1 : 0));
        }
        else if (command == "wait" && words.Length == 2)
        {
            Thread.Sleep((int)Number(words[1]));
        }
        else if ((command == "leftstick" || command == "rightstick") && words.Length == 3)
        {
            int axis = command == "leftstick" ? 0 : 2;
            setAxis(joystick, axis, (short)(Math.Clamp(Number(words[1]), -1f, 1f) * 32767));
            setAxis(joystick, axis + 1, (short)(-Math.Clamp(Number(words[2]), -1f, 1f) * 32767));
        }
        else if ((command == "lefttrigger" || command == "righttrigger") && words.Length == 2)
        {
            SetTrigger(command == "lefttrigger" ? 4 : 5, Number(words[1]));
        }
        else if ((button = ButtonIndex(words[0])) >= 0 && words.Length == 1)
        {
            setButton(joystick, button, 1);
            Thread.Sleep(100);
            setButton(joystick, button, 0);
            Thread.Sleep(100);
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// SDL's virtual game controller maps a trigger's full axis range to its travel: released is -32768.
    /// </summary>
    static void SetTrigger(int axis, float value)
    {
        setAxis(joystick, axis, (short)(-32768 + Math.Clamp(value, 0f, 1f) * 65535));
    }

    static int ButtonIndex(string name)
    {
        return Array.FindIndex(buttonNames, b => string.Equals(b, name, StringComparison.OrdinalIgnoreCase));
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
