/*
 * Catch zone for things that fall out of the map. Collisions and trigger entries both go to one
 * handler. That handler respawns a Player, leaves objects carrying EnviroManager or UseTool alone,
 * and destroys everything else. SceneLoadingManager can move this object to a depth set by the map
 * definition.
 */
using UnityEngine;

using FireworksMania.Interactions.Tools;

using Enviro;

namespace FireworksMania.Common
{
	public class ObjectCatcher : MonoBehaviour
    {
        void OnCollisionEnter(Collision collision)
        {
            Handle(collision.gameObject);
        }

        void OnTriggerEnter(Collider other)
        {
            Handle(other.gameObject);
        }

        void Handle(GameObject caughtGameObject)
        {
            // The Player check comes first, so the player is always respawned and never reaches
            // Destroy.
            var isPlayer = caughtGameObject.GetComponent<Player>() != null;

            if (isPlayer)
            {
                caughtGameObject.GetComponent<Player>().RespawnAtStartPosition();
                return;
            }

            var isEnviroManager = caughtGameObject.GetComponent<EnviroManager>() != null;
            if (isEnviroManager)
                return;

            var isToolHandler = caughtGameObject.GetComponent<UseTool>() != null;
            if (isToolHandler)
                return;

            // Destroys only the GameObject that owns the entering collider, along with its
            // children. A parent object is not touched.
            Destroy(caughtGameObject);
        }
    }
}
