/*
 * Message payload announcing a newly spawned Player. SceneLoadingManager broadcasts it right after
 * it instantiates the player prefab.
 */
using UnityEngine;

namespace FireworksMania.Common
{
	internal class MessengerEventPlayerSpawned
    {
        public MessengerEventPlayerSpawned(Player player)
        {
            this.Player = player;
        }

        public Player Player { get; }
    }
}
