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

        void Handle(GameObject catchedGameObject)
        {
            var isPlayer = catchedGameObject.GetComponent<Player>() != null;

            if (isPlayer)
            {
                catchedGameObject.GetComponent<Player>().RespawnAtStartPosition();
                return;
            }

            var isletItOnlyFloat = catchedGameObject.GetComponent<EnviroManager>() != null;
            if (isletItOnlyFloat)
                return;

            var isToolHandler = catchedGameObject.GetComponent<UseTool>() != null;
            if (isToolHandler)
                return;

            Destroy(catchedGameObject);
        }
    }
}
