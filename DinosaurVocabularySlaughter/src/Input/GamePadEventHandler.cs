/*
 * Callback signatures for gamepad connect or disconnect events and for per-frame state reports,
 * with a flag telling whether input changed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.Input
{
    public delegate void GamepadConnectionEventHandler(GamePadState gamePadState, PlayerIndex playerIndex);
    public delegate void GamepadStateEventHandler(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged);
}
