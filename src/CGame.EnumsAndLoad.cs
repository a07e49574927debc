using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal partial class CGame : MonoBehaviour
{
	// Player Controll
	enum ControlMode
	{
		// Do not change.
		CONTROLL = 0,
		CONTROLL_PAD = 1,
		CONTROLL_MAX = 2
	};

	//====================================
	// Cursor
	//------------------------------------
	internal enum CursorMode
	{
		// Do not change.
		CURSOR_NONE = 0,
		CURSOR_PLAY = 1,
		CURSOR_MAX = 2
	};

	//====================================
	// GameMessage
	//------------------------------------
	internal enum GameMessage
	{
		// Do not change.
		GAME_MESSAGE_NONE = 0,
		GAME_MESSAGE_OPEN_DIALOG = 1,
		GAME_MESSAGE_LOAD_FILE = 2,
		GAME_MESSAGE_INIT_GAME = 3,
		GAME_MESSAGE_MAX = 4,
	}

	//====================================
	// CSCHEDULE
	//------------------------------------
	internal enum Schedule
	{
		// Do not change.
		CSCHEDULE_NONE = 0,
		CSCHEDULE_NEW_GAME = 1,
		CSCHEDULE_OPEN_SHOP = 2,
		CSCHEDULE_OPEN_FLEOR_UP = 3,
		CSCHEDULE_OPEN_FLEOR_DOWN = 4
	};

	//====================================
	// ActiveMenu
	//------------------------------------
	internal enum ActiveMenu
	{
		// Do not change.
		ACTIVATE_MENU_BUTTON = 0,
		ACTIVATE_MENU_MESSAGE_WINDOW,
		ACTIVATE_MENU_MAX
	};

	//====================================
	// EScene
	//------------------------------------
	enum SceneState
	{
		SCENE_NONE = 0,
		SCENE_INIT = 1,
		SCENE_RELEASE = 2,
		SCENE_CHANGE = 3
	};

	//
	// Chunk
	//
	internal enum ChunkId
	{
		/// <summary>
		/// Chunk ids start at 16384 and count up by one, so CHUNK_31 is 16415.
		/// </summary>
		CHUNK_LOAD_BEGIN = 1 << 14,
		CHUNK_1 = CHUNK_LOAD_BEGIN + 1,
		CHUNK_2 = CHUNK_1 + 1,
		CHUNK_3 = CHUNK_2 + 1,
		CHUNK_4 = CHUNK_3 + 1,
		CHUNK_5 = CHUNK_4 + 1,
		CHUNK_6 = CHUNK_5 + 1,
		CHUNK_7 = CHUNK_6 + 1,
		CHUNK_8 = CHUNK_7 + 1,
		CHUNK_9 = CHUNK_8 + 1,
		CHUNK_10 = CHUNK_9 + 1,
		CHUNK_11 = CHUNK_10 + 1,
		CHUNK_12 = CHUNK_11 + 1,
		CHUNK_13 = CHUNK_12 + 1,
		CHUNK_14 = CHUNK_13 + 1,
		CHUNK_15 = CHUNK_14 + 1,
		CHUNK_16 = CHUNK_15 + 1,
		CHUNK_17 = CHUNK_16 + 1,
		CHUNK_18 = CHUNK_17 + 1,
		CHUNK_19 = CHUNK_18 + 1,
		CHUNK_20 = CHUNK_19 + 1,
		CHUNK_21 = CHUNK_20 + 1,
		CHUNK_22 = CHUNK_21 + 1,
		CHUNK_23 = CHUNK_22 + 1,
		CHUNK_24 = CHUNK_23 + 1,
		CHUNK_25 = CHUNK_24 + 1,
		CHUNK_26 = CHUNK_25 + 1,
		CHUNK_27 = CHUNK_26 + 1,
		CHUNK_28 = CHUNK_27 + 1,
		CHUNK_29 = CHUNK_28 + 1,
		CHUNK_30 = CHUNK_29 + 1,
		CHUNK_31 = CHUNK_30 + 1
	};

	// *******************************************
	// Public member data
	// *******************************************
	internal struct ItemStack
	{
		internal CItem A;
		internal int aqg;
	};

	IEnumerator SequentialLoad(CTooFile file, string fileName)
	{
		long size = file.GetSize();
		long position = file.GetPosition();

		// Reads chunks until the position reaches the file size; an empty file skips straight to
		// the final steps.
		while (position < size)
		{
			if (SequentialLoadingInProgress())
			{
				do
				{
					// Yields one frame at a time so sequential loading can finish before this
					// loader touches the file.
					yield return null;
				}
				while (SequentialLoadingInProgress());

				// Other loading may have moved the shared file cursor while this coroutine
				// yielded, so the read position is restored before the next chunk is read.
				file.SetPosition(position);
			}

			long start = position;
			try
			{
				LoadChunkWithPos(file, out position, EChunk.None, null, null, EChunk.None, 0);
			}
			catch (Exception)
			{
				// A chunk that throws after its header was read has set position to its end, so
				// the loop goes on with the next chunk; a header cut off by the end of the file
				// leaves position unchanged, and the loop stops. The error is logged and the flag set.
				file.SetPosition(position);
				UnityEngine.Debug.LogError(string.Format("LoadChunk Failed Crashed!"));
				s = true;
				if (position == start)
					break;
			}
		}

		if (!T)
		{
			aqb = (int)GameMessage.GAME_MESSAGE_INIT_GAME;

			// A value of -1 means nothing was saved, so the current value is kept.
			if (apx != -1)
			{
				CEntity.afo = apx;
			}

			if (apy != -1)
			{
				CLevel.J.A = apy;
			}

			apz = null;
			aqa = null;
		}
		else
		{
			aqb = (int)GameMessage.GAME_MESSAGE_INIT_GAME;
		}

		aqe = null;
		aqc = null;
		aqd = null;

		akq.AddNotification("GameLoaded", new string[] { CTooFile.PutExt(CTooFile.GetName(fileName), string.Empty) });
		file.Close();

		if (aqf != null)
		{
			akq.LoadDialog(aqf, ako.aso, 0, 0.0f, true);
			aqf = null;
		}

		// Runs after the file is closed and the notification is shown, so a save with zero health
		// ends the game at once.
		if (ako.NbAlive == 0)
		{
			GameOver();
		}

		SetActivePause(alm, true, true);
	}
}
