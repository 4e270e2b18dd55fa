/*
 * Polls the four gamepad slots on every game update and turns what it sees into events. Each
 * slot's last known connection flag and packet number sit in parallel arrays indexed by player
 * index. A connection change raises OnConnectionStateChange once. Every connected device of the
 * standard gamepad type raises OnStateChange each frame, with a flag telling whether its packet
 * number moved. The slot that last connected, or last changed input while a listener was attached,
 * is remembered in LastPressedPlayerIndex.
 */
#region USING DIRECTIVES

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using DinosaurVocabularySlaughter.Menus;

#endregion

namespace DinosaurVocabularySlaughter.Input
{
    public class GamepadInputComponent : GameComponent
    {
        public event GamepadConnectionEventHandler OnConnectionStateChange;
        public event GamepadStateEventHandler OnStateChange;

        /// <summary>
        /// Fixed lookup from slot number to PlayerIndex; the other two arrays use the same 0–3
        /// positions.
        /// </summary>
        PlayerIndex[] playerIndexes;
        int[] previousPacketNumbers;
        bool[] connectedControllers;

        PlayerIndex? lastPressedPlayerIndex;
        public PlayerIndex? LastPressedPlayerIndex { get { return lastPressedPlayerIndex; } }

        public GamepadInputComponent(Game game)
            : base(game)
        {

            // Allocate all remaining data
            playerIndexes = new PlayerIndex[4];

            for (int playerIndexCounter = 0; playerIndexCounter < playerIndexes.Length; playerIndexCounter++)
                playerIndexes[playerIndexCounter] = (PlayerIndex)playerIndexCounter;

            previousPacketNumbers = new int[4];

            connectedControllers = new bool[4];

            lastPressedPlayerIndex = null;
        }

        #region INITIALIZATION

        public override void Initialize()
        {
            base.Initialize();
        }

        #endregion

        #region UPDATE

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            GamePadState gamePadState;
            GamePadCapabilities gamePadCapabilities;
            PlayerIndex playerIndex;
            int playerIndexAsInt;
            bool stateChanged;

            for (int playerIndexCounter = 0; playerIndexCounter < playerIndexes.Length; playerIndexCounter++)
            {
                playerIndex = playerIndexes[playerIndexCounter];

                gamePadCapabilities = GamePad.GetCapabilities(playerIndex);

                playerIndexAsInt = Convert.ToInt32(playerIndex);

                gamePadState = GamePad.GetState(playerIndex);

                // Compared with the stored flag so the event fires only on the frame a controller
                // appears or disappears; flags start false, so a pad already plugged in fires it
                // on the first update.
                if (gamePadState.IsConnected != connectedControllers[playerIndexAsInt])
                {
                    if (OnConnectionStateChange != null)
                        OnConnectionStateChange(gamePadState, playerIndex);

                    connectedControllers[playerIndexAsInt] = gamePadState.IsConnected;

                    if (gamePadState.IsConnected)
                    {
                        lastPressedPlayerIndex = playerIndex;
                    }
                }

                // Devices of any other type still get connection events above, but no state events
                // or packet tracking.
                if (gamePadCapabilities.GamePadType != GamePadType.GamePad)
                    continue;

                if (gamePadState.IsConnected)
                {
                    if (OnStateChange != null)
                    {
                        // An unchanged packet number means the controller's input is the same as
                        // on the previous frame.
                        stateChanged = gamePadState.PacketNumber != previousPacketNumbers[playerIndexAsInt];

                        if (stateChanged)
                        {
                            lastPressedPlayerIndex = playerIndex;
                        }

                        OnStateChange(gamePadState, playerIndex, stateChanged);
                    }

                    // Stored even with no listener attached, so a listener added later is not
                    // handed a stale change.
                    previousPacketNumbers[playerIndexAsInt] = gamePadState.PacketNumber;
                }
            }
        }

        #endregion

        #region HELPER METHODS FOR DERIVING CLASSES WHICH NEED ADVANCED FUNCTIONALITY

        /// <summary>
        /// Checks buttons in a fixed priority order and returns only the first one held, so X beats
        /// Y, A and B when several are down. D-pad, sticks and triggers are ignored, and null means
        /// none of these eight is held.
        /// </summary>
        public static Buttons? GetPressedButton(GamePadState gamePadState)
        {
            if (gamePadState.IsButtonDown(Buttons.X))
                return Buttons.X;
            else if (gamePadState.IsButtonDown(Buttons.Y))
                return Buttons.Y;
            else if (gamePadState.IsButtonDown(Buttons.A))
                return Buttons.A;
            else if (gamePadState.IsButtonDown(Buttons.B))
                return Buttons.B;
            else if (gamePadState.IsButtonDown(Buttons.LeftShoulder))
                return Buttons.LeftShoulder;
            else if (gamePadState.IsButtonDown(Buttons.RightShoulder))
                return Buttons.RightShoulder;
            else if (gamePadState.IsButtonDown(Buttons.Start))
                return Buttons.Start;
            else if (gamePadState.IsButtonDown(Buttons.Back))
                return Buttons.Back;
            else
                return null;
        }

        public void ClearActions()
        {
            OnStateChange = null;
            OnConnectionStateChange = null;
        }

        /// <summary>
        /// Returns the lowest-numbered connected slot other than the given one. For example, with
        /// slots One and Three connected, asking for One returns Three; the result is null when no
        /// other slot is connected.
        /// </summary>
        public PlayerIndex? GetOtherConnectedControllerIndex(PlayerIndex playerIndex)
        {
            for (int index = 0; index < playerIndexes.Length; index++)
            {
                if (playerIndexes[index] != playerIndex && connectedControllers[index])
                {
                    return playerIndexes[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Reflects the flag as of the last Update, not a fresh poll.
        /// </summary>
        public bool IsConnected(PlayerIndex playerIndex)
        {
            return connectedControllers[(int)playerIndex];
        }

        #endregion
    }
}
