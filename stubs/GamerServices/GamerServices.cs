// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices, written from the game's call sites.
// Sign-in, the Guide overlay and the marketplace were Xbox services and are not rebuilt: a local profile named
// after the operating-system user signs in, the Guide is never visible, and the game stays in trial (unpaid).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Icon of a Guide message box.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Error
    }

    /// <summary>
    /// Thrown when a Guide call is made while the Guide is showing (never here: the Guide is never visible).
    /// </summary>
    public class GuideAlreadyVisibleException : Exception
    {
    }

    /// <summary>
    /// Plain game component; the Xbox services it pumped are not rebuilt.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// A gamer profile.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();
        private static readonly ReadOnlyCollection<SignedInGamer> signedInGamers = signedIn.AsReadOnly();

        /// <summary>
        /// The profiles signed in on this machine, in sign-in order.
        /// </summary>
        public static ReadOnlyCollection<SignedInGamer> SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; internal set; }

        internal static void SignIn(SignedInGamer gamer)
        {
            signedIn.Add(gamer);
        }
    }

    /// <summary>
    /// A profile signed in at a controller.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }

    /// <summary>
    /// The Xbox Guide: sign-in, storage device selector, marketplace and message boxes.
    /// </summary>
    public static class Guide
    {
        private static bool isTrialMode = true;

        /// <summary>
        /// The purchase check: true (trial, unpaid). Only a test's own call sets it otherwise.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
            set { isTrialMode = value; }
        }

        /// <summary>
        /// Whether the Guide overlay is showing; it never shows here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs one local profile (gamertag: the operating-system user name) in per pane, at the connected
        /// controllers that have none yet, in PlayerIndex order. Local profiles are never online.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four && paneCount > 0; index++)
            {
                if (!GamePad.GetState(index).IsConnected || IsSignedIn(index))
                    continue;

                Gamer.SignIn(new SignedInGamer(Environment.UserName, index));
                paneCount--;
            }
        }

        /// <summary>
        /// The marketplace is an Xbox service: nothing is bought, the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.Error.WriteLine("Marketplace: not available, the game stays in trial mode.");
        }

        /// <summary>
        /// Selects the one storage device (the user's data folder); completes at once.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        /// <summary>
        /// The device selected, or null if the selection was cancelled.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// Writes the message to stderr and completes at once with the focused button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.Error.WriteLine("{0}: {1}: {2} [{3}]", icon, title, text, string.Join(", ", buttons));
            return Complete<int?>(focusButton, callback, state);
        }

        private static bool IsSignedIn(PlayerIndex index)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == index)
                    return true;
            return false;
        }

        private static IAsyncResult Complete<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }
    }
}
