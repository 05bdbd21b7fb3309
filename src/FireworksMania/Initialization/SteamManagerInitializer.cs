/*
 * Adds a SteamManager in builds, and in the editor only when the serialized flag is set. At Start
 * it checks that the signed-in Steam user holds a license for the app. If Steam did not initialize
 * or the license check fails, it broadcasts a message to load the "UnableToConnect" scene. The
 * component is added in Awake so it exists before Start reads SteamManager.Initialized.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using Steamworks;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class SteamManagerInitializer : MonoBehaviour
    {
        [Header("SteamManager")]
        [Tooltip("If true, adds SteamManager component to this gameobject")]
        [SerializeField]
        private bool _loadSteamManagerInEditor;

        void Awake()
        {
            if (IsSteamManagerEnabled_Really())
            {
                gameObject.AddComponent<SteamManager>();
            }
        }

        void Start()
        {
            if (IsSteamManagerEnabled_Really())
            {
                if (SteamManager.Initialized)
                {
                    // The ticket is written into the 1024-byte buffer; ticketSize reports how many
                    // bytes were used, and only that many go to BeginAuthSession.
                    byte[] ticket = new byte[1024];
                    uint ticketSize;
                    HAuthTicket authTicket = SteamUser.GetAuthSessionTicket(ticket, 1024, out ticketSize);
                    // An auth session is begun for the user's own ID so that the following
                    // UserHasLicenseForApp query can be answered for that ID.
                    SteamUser.BeginAuthSession(ticket, (int)ticketSize, SteamUser.GetSteamID());

                    if (SteamUser.UserHasLicenseForApp(SteamUser.GetSteamID(), new AppId_t(1079260)) == EUserHasLicenseForAppResult.k_EUserHasLicenseResultHasLicense)
                    {

                        // Both branches end the session and cancel the ticket before going on, so
                        // nothing stays open after the check.
                        SteamUser.EndAuthSession(SteamUser.GetSteamID());
                        SteamUser.CancelAuthTicket(authTicket);

                        // Sweet you have license

                    }
                    else // User does not have a license to this app ID!
                    {

                        SteamUser.EndAuthSession(SteamUser.GetSteamID());
                        SteamUser.CancelAuthTicket(authTicket);

                        HandleSteamInitializationFailed();
                    }
                }
                else
                {
                    HandleSteamInitializationFailed();
                }
            }
        }

        private bool IsSteamManagerEnabled_Really()
        {
            // This reduces to: any non-editor run, or the editor with _loadSteamManagerInEditor
            // set.
            return !Application.isEditor || (Application.isEditor && _loadSteamManagerInEditor);
        }

        private void HandleSteamInitializationFailed()
        {
            Messenger.Broadcast(new MessengerEventLoadScene("UnableToConnect", false));
        }
    }
}
