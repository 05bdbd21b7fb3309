// Stand-in for Steamworks.NET and its SteamManager: no Steam client here, so Steam never initializes and no licence is granted.
using UnityEngine;

namespace Steamworks
{
    public enum EUserHasLicenseForAppResult
    {
        k_EUserHasLicenseResultHasLicense = 0,
        k_EUserHasLicenseResultDoesNotHaveLicense = 1,
        k_EUserHasLicenseResultNoAuth = 2
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1
    }

    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID(0);
        public ulong m_SteamID;

        public CSteamID(ulong value)
        {
            m_SteamID = value;
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public static class SteamUser
    {
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            // Gives an invalid handle and a length of zero and leaves the buffer untouched; Steam
            // writes a ticket into the buffer and returns its handle.
            return HAuthTicket.Invalid;
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
        }

        public static CSteamID GetSteamID()
        {
            return CSteamID.Nil;
        }

        public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
        {
            return EUserHasLicenseForAppResult.k_EUserHasLicenseResultNoAuth;
        }

        public static void EndAuthSession(CSteamID steamID)
        {
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return string.Empty;
        }
    }
}

public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// Always false here, so no Steam call is ever made through it; the Steamworks.NET SteamManager
    /// reports true once SteamAPI.Init succeeds.
    /// </summary>
    public static bool Initialized => false;
}
