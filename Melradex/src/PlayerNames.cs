/*
 * Keeps one display name per controller slot, taken from signed-in gamertags and cleaned so every
 * character can be drawn by both game fonts. LoadPlayerNames waits until Draw2D and both its fonts
 * exist before cleaning. Slots with no signed-in gamer keep the default name. PlayerName reads the
 * slot of the current input player.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melradex
{
    public class PlayerNames // Loaded at startup, can change on the fly without being updated
    {
        static string[] playerNames = new string[4] { "PLAYER", "PLAYER", "PLAYER", "PLAYER" };

        public static string PlayerName { get { return playerNames[(int)MelradexGame.Input.PlayerIndex]; } }

        public static void LoadPlayerNames()
        {
            foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
            {
                playerNames[(int)gamer.PlayerIndex] = gamer.Gamertag;
            }

            // Stripping un-printable keys
            while (MelradexGame.Draw2D == null || MelradexGame.Draw2D.Font == null || MelradexGame.Draw2D.FontTitle == null)
            { }
            {
                for (int P = 0; P < playerNames.Length; P++)
                {
                    string playerName = playerNames[P];
                    List<char> PlayerName_Chars = playerName.ToCharArray().ToList();
                    // A second copy is edited so that the foreach over the first list is never
                    // changed while it is being enumerated.
                    List<char> PlayerName_Chars_Resulting = playerName.ToCharArray().ToList();
                    char BlankChar = '_';
                    // A slot is only rewritten when '_' can be drawn by both fonts; otherwise
                    // loading stops with NotSupportedException.
                    if (!MelradexGame.Draw2D.Font.Characters.Contains(BlankChar) || !MelradexGame.Draw2D.FontTitle.Characters.Contains(BlankChar))
                    {
                        throw new System.NotSupportedException();
                    }
                    foreach (char Char in PlayerName_Chars)
                    {
                        if (MelradexGame.Draw2D.Font.Characters.Contains(Char) && MelradexGame.Draw2D.FontTitle.Characters.Contains(Char))
                        {
                            continue;
                        }

                        // Each pass replaces the last remaining copy until none are left, so "éxé"
                        // becomes "_x_" when é is missing from either font. Later visits to the
                        // same character find nothing to replace.
                        while (PlayerName_Chars_Resulting.Contains(Char))
                        {
                            PlayerName_Chars_Resulting[PlayerName_Chars_Resulting.LastIndexOf(Char)] = BlankChar;
                        }
                    }
                    playerNames[P] = new string(PlayerName_Chars_Resulting.ToArray());
                }
            }
        }
    }
}
