/*
 * Hooks Steam callbacks when SteamManager is initialized. The game is paused while the overlay is
 * open by saving Time.timeScale and setting it to 0, and the saved scale is restored when the
 * overlay closes. CheckAuth validates the user's own session ticket and logs the license result.
 * FinishAuth then cancels the ticket held in the static s_AuthTicket and ends the session, either
 * at once when BeginAuthSession fails or later from the validation callback.
 */
using UnityEngine;
using Steamworks;

public class CSteam : MonoBehaviour
{
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
	protected Callback<ValidateAuthTicketResponse_t> m_ValidateAuthTicketResponse;
	static HAuthTicket s_AuthTicket;

	/// <summary>
	/// Starts at 1 so a close event without a prior open restores normal speed.
	/// </summary>
	private float m_SavedTimeScale = 1;

	void OnEnable()
	{
		if (SteamManager.Initialized)
		{
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
			m_ValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create(OnValidateAuthTicketResponse);
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		if (pCallback.m_bActive != 0)
		{
			m_SavedTimeScale = Time.timeScale;
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = m_SavedTimeScale;
		}
	}

	private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t pCallback)
	{
		var id = SteamUser.GetSteamID();
		if (pCallback.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK)
		{
			Debug.Log(string.Format("Auth CallBack {0} => {1}", id, SteamUser.UserHasLicenseForApp(id, CToo.cgc)));
		}
		else
		{
			Debug.Log(string.Format("Auth NoTicket {0} => {1}", id, pCallback.m_eAuthSessionResponse));
		}
		FinishAuth();
	}

	internal static void CheckAuth()
	{
		if (!SteamManager.Initialized) return;
		var id = SteamUser.GetSteamID();

		byte[] t = new byte[2048];
		uint s;
		// s receives the ticket's actual length, which is what BeginAuthSession is given, not the
		// 2048-byte buffer size.
		s_AuthTicket = SteamUser.GetAuthSessionTicket(t, t.Length, out s);
		if (SteamUser.BeginAuthSession(t, (int)s, id) != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
		{
			Debug.Log(string.Format("Auth Wrong Ticket {0}", id));
			FinishAuth();
		}
		else
		{
			Debug.Log(string.Format("Auth Direct {0} => {1}", id, SteamUser.UserHasLicenseForApp(id, CToo.cgc)));
		}
	}

	private static void FinishAuth()
	{
		SteamUser.CancelAuthTicket(s_AuthTicket);
		SteamUser.EndAuthSession(SteamUser.GetSteamID());
	}
}
