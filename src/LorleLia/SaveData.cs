/*
 * Stores play counters and a level index as fields of an AutosaveComponent subclass, adding no
 * logic.
 */
using LorleLia;
using UnityEngine;

namespace LorleLia
{
    public class SaveData:AutosaveComponent
    {
        public int hotseatGamesPlayed;
        public int singleGamesPlayed;
        public int roundsPlayed;

        [Space(20)]
        public int levelIndex;
    }
}
