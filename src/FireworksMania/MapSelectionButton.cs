/*
 * A map list entry that fills its label and thumbnail from one MapData. When clicked through
 * LoadMap, it broadcasts a load request for that same MapData. Setup checks the built-in, mod.io
 * and local sources in that order and uses the first one that is not null.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Modding;
using ModIO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania
{
    public class MapSelectionButton : MonoBehaviour
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private TMP_Text _nameLabel;

        private MapData _mapModData;

        public void Setup(MapData mapData)
        {
            _mapModData = mapData;

            // Only one source is used, so a built-in map wins over a mod. A local mod gets a name
            // but no thumbnail and keeps the prefab's sprite.
            if (mapData.BuildIn != null)
            {
                _nameLabel.text = mapData.BuildIn.MapDefinition.MapName;
                _image.sprite = mapData.BuildIn.MapDefinition.Thumbnails.FirstOrDefault();
            }
            else if (mapData.ModIoMod != null)
            {
                _nameLabel.text = mapData.ModIoMod.ModProfile.name;
                ModIO.ModManager.GetModLogo(mapData.ModIoMod.ModProfile, LogoSize.Original, texture2d =>
                {
                    // The logo arrives asynchronously. If the button was destroyed in the
                    // meantime, Unity's null check on _image is true and the sprite is skipped.
                    if (_image == null)
                    {
                        return;
                    }

                    // The rect covers the whole texture, so a 512x512 logo gives Rect(0, 0, 512,
                    // 512), and the (0.5, 0.5) pivot centres the sprite.
                    _image.sprite = Sprite.Create(texture2d, new Rect(0f, 0f, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
                }, webException => { Debug.LogError(webException); });
            }
            else if (mapData.LocalMod != null)
            {
                _nameLabel.text = mapData.LocalMod.ModInfo.NameInfo.ModName;
            }
        }

        public void LoadMap()
        {
            Messenger.Broadcast(new MessengerEventLoadMap(_mapModData));
        }
    }
}
