/*
 * Writes the application version, prefixed with a lowercase v, into the TextMeshProUGUI on this
 * GameObject at Start. If that component is missing, it logs an error and leaves the text alone.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
    public class VersionLabel : MonoBehaviour
    {
        void Start()
        {
            var textMeshProElement = GetComponent<TextMeshProUGUI>();
            if (textMeshProElement == null)
            {
                Debug.LogError("Cannot fint TextMesh", this);
                return;
            }
            textMeshProElement.text = "v" + Application.version;
        }
    }
}
