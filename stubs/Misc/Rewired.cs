// Stand-in for the input library (Rewired): a player whose button presses are fed in.
using System.Collections.Generic;

namespace Rewired
{
    public class Player
    {
        /// <summary>Actions pressed this frame.</summary>
        public readonly HashSet<string> pressed = new HashSet<string>();

        public bool GetButtonDown(string actionName) => pressed.Contains(actionName);
    }
}
