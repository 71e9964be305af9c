/*
 * Holds match-wide data in a scene singleton: a player list set from outside and a four-entry
 * colour palette; a second instance destroys its own GameObject on Awake.
 */
using System.Collections.Generic;
using Elbevo.Core.Networking.Types.Types;
using UnityEngine;

namespace Elbevo.Game
{
    public class MatchData : MonoBehaviour
    {
        public static MatchData Instance { get; set; }

        public void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
        }

        public List<PlayerData> PlayerData { get; set; }

        public Color[] colors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
    }
}
