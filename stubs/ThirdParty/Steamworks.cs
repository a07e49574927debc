// Stand-in for the Steamworks.NET wrapper (the Steam client is not here): the calls CSteam makes; no callback ever fires, no licence is ever found.
namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct HAuthTicket
	{
		public uint m_HAuthTicket;

		public HAuthTicket(uint value) { m_HAuthTicket = value; }
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public override string ToString() { return m_AppId.ToString(); }
	}

	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK = 0,
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
	}

	public enum EUserHasLicenseForAppResult
	{
		k_EUserHasLicenseResultHasLicense = 0,
		k_EUserHasLicenseResultDoesNotHaveLicense = 1,
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct ValidateAuthTicketResponse_t
	{
		public EAuthSessionResponse m_eAuthSessionResponse;
	}

	// Keeps the handler so the caller's field holds it alive, as in the wrapper; nothing ever dispatches to it.
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate m_Func;

		private Callback(DispatchDelegate func) { m_Func = func; }

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
	}

	// No Steam user is logged on: a nil id, an empty ticket, a refused session and no licence.
	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(0); }

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return new HAuthTicket(0);
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }

		public static void EndAuthSession(CSteamID steamID) { }

		public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
		{
			return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
		}
	}
}
