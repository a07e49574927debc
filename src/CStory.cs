using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/********************************************************************
 * This class contains all Gui and script functions for stories
 * which is all the scripted parts of the game, including
 * all menus, texts, tutorials and cutscenes.
 * 
 * A story is defined in a script file located in Assets/Resources/Dialog
 * (the dialog directory).  Each Script file is a new story and
 * you can use LoadDialog() to start the execution of one such story.
 */
	public class CStory {
		private const int NotificationCount = 10;       //!< Size of the notification ring buffer
		private const int ShownNotifications = 5;       //!< Max notifications displayed at once
		private const int NotificationParams = 5;       //!< Max parameters of a notification
		internal const float NotificationTime = 4f;     //!< Display time of a notification
		internal const float NotificationFontSize = 13f;
		internal const float NotificationFadeTime = 0.5f;
		internal const float DialogFontSize = 15f;
		internal const float PortraitSize = 96f;        //!< Size of a Dialog Portrait
		internal const float DialogMargin = 8f;

		internal static CGame Game;
		private Notification[] notifications;
		private CTooIni ini;
		internal Dialog dialog;
		internal Quaternion lookTo;
		internal Quaternion lookFrom;
		internal double lookStart;
		internal double lookReserved;
		internal float lookPitch;
		internal float lookYaw;
		internal float dialogArg;
		internal bool waitingForParty;                  //!< Waiting for the party to finish its command
		private int lastNotification = -1;
		internal double lookEnd = -1;
		internal bool mouseLook = true;
		internal TopTier m_TopTier;                     //!< Timing of the top talent tier (reset by CGame.Uninit)
		internal struct TopTier { internal double m_CastTime; internal double m_RefreshTime; }

		internal CStory() {
			notifications = new Notification[NotificationCount];
			for(int i = 0; i < NotificationCount; i++) {
				notifications[i].paramCodes = new CCodeText[NotificationParams];
				notifications[i].paramTexts = new string[NotificationParams];
			}
			dialog = new Dialog(this);
			ini = new CTooIni(null, true);
			ini.SetExtend(32, 4096);
		}

		/// <summary>
		/// Store the toon and party variables in the ini. These variables are accessible from Dialog files.
		/// </summary>
		internal void UpdateIni() {
			// Publishes toon and party data as ini sections T1..Tn, Party and Arg so dialog
			// expressions and Format tags can read them.
			CParty party = Game.ako;
			CTooIni.Section section;
			for(int i = 0; i < party.bvt.Length; i++) {
				CToon toon = party.bvt[i];
				// Sections are numbered by the toon's own index plus one, not by its position in
				// the party array.
				string sectionName = "T" + (toon.cik + 1).ToString();
				section = ini.FindSection(sectionName, true, true);
				section.DoNotSave = true;
				section.SetValue("Name", toon.cio, ini);
				section.SetValue("Role", "Role" + CClassDesc.a[(int)toon.GetRole()], ini);
				section.SetValue("Class", "Class" + toon.cia.adg, ini);
				CSpecialization spec = toon.cjv.GetMainSpecialization();
				section.SetValue("Spec", spec != null ? spec.Name : "<None>", ini);
				section.SetValue("Female", toon.cis, ini);
			}
			section = ini.FindSection("Party", true, true);
			section.DoNotSave = true;
			section.SetValue("Pc", party.MainToon + 1, ini);
			CSpecialization tankSpec = party.GetBaseToon(0).cjv.GetMainSpecialization();
			section.SetValue("TankSpec", tankSpec != null ? tankSpec.Name : "<None>", ini);
			section = ini.FindSection("Arg", true, true);
			section.DoNotSave = true;
			section.SetValue("0", (double)dialogArg, ini);
			// Written every time so scripts can test the Game:Trial value.
			ini.SetValue("Game", "Trial", CToo.cfx);
		}

		internal bool LoadDialog(string Name, CLocation Location = null, int Caller = 0, float Arg0 = 0f, bool WarnIfMissing = true) {
			// The argument must be stored before UpdateIni, which publishes it as Arg:0 for the
			// script.
			dialogArg = Arg0;
			UpdateIni();
			// Set before Init so IsDialogShown first waits for the party to be idle before showing
			// any line.
			waitingForParty = true;
			if(Game.amw > 0) {
				dialog.ignoreClick = true;
			}
			bool loaded = dialog.Init(Name, Location, Caller, WarnIfMissing);
			if(loaded) {
				// Runs the script up to its first shown line or wait; the click is released so the
				// opening click does not advance the dialog.
				AdvanceToNextDialogLine(-1);
				if(CGuiItem.A != null) {
					CGuiItem.A.OnMouseUp();
				}
			}
			if(Name == "Party-20-Ending") {
				CAchievements.UnlockAchievement(global::B.l.b);
			} else if(Name == "Party-08-Exit03") {
				CAchievements.UnlockAchievement(global::B.l.m);
			}
			return loaded;
		}

		internal void SetLook(float AngX, float AngY, float DeltaTime = 0.5f) {
			// Pitch is negated to match the Euler convention of the camera angles in Game.als.
			lookPitch = -AngX;
			lookYaw = Game.ako.Turn(AngY, 45f);
			if(DeltaTime > 0.01f) {
				// Turn() may return a yaw that differs from the requested one; the camera is
				// shifted by that difference so the interpolation starts from the same view.
				Game.als.y += lookYaw - AngY;
				lookTo = Quaternion.Euler(lookPitch, lookYaw, 0f);
				lookStart = Game.ali;
				// A DeltaTime of 0.01 or less applies the angles at once instead of interpolating.
				lookEnd = lookStart + DeltaTime;
				lookFrom = Quaternion.Euler(Game.als);
			} else {
				Game.als.x = lookPitch;
				Game.als.y = lookYaw;
			}
		}

		internal bool Looking() {
			return Game.ali >= lookStart && Game.ali <= lookEnd;
		}

		internal Quaternion GetLook(double CurrentTime) {
			// Fraction of the look interval elapsed, e.g. start 10, end 10.5, time 10.25 gives
			// 0.5; callers should check Looking() first since the value is not clamped.
			return Quaternion.Lerp(lookFrom, lookTo, (float)(CurrentTime - lookStart) / (float)(lookEnd - lookStart));
		}

		internal bool AdvanceToNextDialogLine(int Choice = -1) {
			return dialog.AdvanceToNextDialogLine(Choice, false);
		}

		internal void Skip() {
			dialog.Skip();
		}

		internal bool WaitingForDialog() {
			// True only while a line is shown and the dialog is neither waiting on the party, nor
			// running the game, nor waiting on the game.
			return dialog.currentLine >= 0 && !waitingForParty && dialog.runGameUntil < Game.ale && dialog.waitMode < Dialog.WaitMode.Game;
		}

		internal bool IsDialogShown() {
			// A RunGame interval is pending: while it lasts the dialog stays hidden (except
			// credits); once it has expired, pause again and resume the script.
			if(dialog.runGameUntil > 0) {
				if(dialog.runGameUntil > Game.ale) {
					return dialog.IsRollingCredits();
				}
				if(!waitingForParty) {
					Game.SetActivePause(global::a.z.a, false, false);
				}
				dialog.runGameUntil = 0;
				// Advancing may hit another RunGame, so the time test is repeated before treating
				// the dialog as shown.
				AdvanceToNextDialogLine(-1);
				if(dialog.runGameUntil > Game.ale) {
					return dialog.IsRollingCredits();
				}
			}
			if(dialog.currentLine >= 0) {
				if(!waitingForParty) {
					// Lines waiting on credits or on the game are retried on each GUI pass until
					// their condition clears.
					if(dialog.IsRollingCredits() || dialog.waitMode != Dialog.WaitMode.None) {
						AdvanceToNextDialogLine(-1);
					}
					return dialog.waitMode < Dialog.WaitMode.Game || dialog.IsRollingCredits();
				}
				// The party has finished its queued commands, so the dialog may take over again.
				if(Game.ako.asv == 0) {
					Game.ako.HeadBobAmount = 0f;
					waitingForParty = false;
					Game.SetActivePause(global::a.z.a, false, false);
					return true;
				}
				if(dialog.IsRollingCredits()) {
					return true;
				}
				// The party is still busy and the dialog is not shown; queued commands are dropped
				// so that no new ones pile up behind the script.
				Game.ako.ClearQueuedCommand();
			}
			return false;
		}

		internal bool IsDialogRunning() {
			return dialog.currentLine >= 0;
		}

		internal bool IsDialogPreventingCommand() {
			if(dialog.runGameUntil > 0) {
				return true;
			}
			return dialog.currentLine >= 0;
		}

		internal bool HideGui() {
			return dialog.inCredits || !Game.ako.PlayerControlled;
		}

		internal void AddNotification(string TextCode, params string[] Param) {
			// Pre-increment then wrap: with a capacity of 10 the index runs 0..9 and the 11th
			// notification overwrites the oldest slot.
			if((lastNotification += 1) == NotificationCount) {
				lastNotification = 0;
			}
			// Set() stamps the entry with the current game time, which is also what OnGui uses to
			// decide whether it is still visible.
			notifications[lastNotification].Set(TextCode, Param);
		}

		internal void ClearNotification() {
			// Only resets the write index; the old entries keep their times, so the display loop
			// stops on them by age or by wrapping back to this index.
			lastNotification = -1;
		}

		internal void OnGui(Vector3 Pos, float Scale = 1f, float GlobalIconHalfWidth = 0f) {
			if(Event.current.type == EventType.Repaint) {
				dialog.FadeScreen();
			}
			if(IsDialogShown()) {
				if(dialog.ignoreClick && CInput.a) {
					dialog.ignoreClick = CInput.a = false;
				}
				if(dialog.IsRollingCredits()) {
					if(CInput.a) {
						Skip();
					}
				} else if(Event.current.type == EventType.Repaint || dialog.choiceCount > 0) {
					dialog.OnGui(Pos, Scale, GlobalIconHalfWidth);
				}
				dialog.GuiCredits();
			} else if(Event.current.type == EventType.Repaint) {
				if(lastNotification < 0) {
					return;
				}
				CGui.SetRelativeGuiMatrix(Pos, Scale);
				// Walk backwards from the newest entry so the most recent notification is drawn
				// first, stacked upwards from the anchor.
				int index = lastNotification;
				float y = 0f;
				CGui.SetFontSize(NotificationFontSize, global::b.p.b);
				for(int i = 0; i < ShownNotifications; i++) {
					// A time of 0 marks a slot never filled; an entry older than NotificationTime
					// ends the walk, since older ones behind it are older still.
					if(notifications[index].time == 0 || Game.alg > notifications[index].time + NotificationTime) {
						break;
					}
					// During the last NotificationFadeTime seconds the alpha drops linearly, e.g.
					// 0.25s left of a 0.5s fade gives alpha 0.5.
					if(Game.alg > notifications[index].time + NotificationTime - NotificationFadeTime) {
						GUI.color = CGui.GetColor(1f, 1f, 1f, (float)(notifications[index].time + NotificationTime - Game.alg) / NotificationFadeTime);
					}
					y -= 22.75f;
					CGui.Text(notifications[index].text, 0f, y, CGui.S.a, CGui.S.A, false, true);
					index--;
					if(index < 0) {
						index = NotificationCount - 1;
					}
					// Stop after a full turn of the ring so no entry is drawn twice when fewer
					// than ShownNotifications slots are filled.
					if(index == lastNotification) {
						break;
					}
				}
				// GUI.color is global state; restore it so later GUI drawing is not tinted by the
				// fade.
				GUI.color = Color.white;
				CGui.SetFontSize(0f, global::b.p.b);
			}
		}

		/// <summary>
		/// Writes the texts needing localization of all dialogs in Assets/Resources/Dialog/English.
		/// </summary>
		internal void CreateLocalization() {
			// Editor-only tool: reads the source dialogs straight from the project folder, not
			// through Resources.
			string dir = "Assets/Resources/Dialog";
			string[] files = Directory.GetFiles(dir, "*.txt");
			dir += "/";
			CTooFile.CreateDir(dir + "English");
			foreach(string file in files) {
				string path = file.Replace('\\', '/');
				Debug.Log("Converting: " + path);
				string content = CTooFile.GetContent(path);
				if(content == null) {
					Debug.LogWarning("No Content ?!");
				} else {
					string[] source = CToo.GetToken(CToo.RemoveComment(content, true, true, true), '\n');
					Command command;
					Command previous = Command.None;
					string text = string.Empty;
					for(int i = 0; i < source.Length; i++) {
						int pos = 0;
						string word = CToo.GetString(source[i], ref pos, true, false);
						// Label lines are never localized.
						if(word[0] == ':') {
							continue;
						}
						// Same rule as Dialog.Init: unknown first words are talker lines, and
						// Title/DetailL are the only commands whose text is translated. Both must
						// stay in step or localized lines get assigned to the wrong source lines.
						if(!Dialog.Commands.TryGetValue(word, out command) || command == Command.Title || command == Command.DetailL) {
							text = text + source[i] + "\r\n";
						}
						// Lines between ChoiceStart and ChoiceEnd keep 'previous' at ChoiceStart
						// so every option line is recognized as a choice.
						if(previous == Command.ChoiceStart && command != Command.ChoiceEnd) {
							if(CToo.GetString(source[i], ref pos, true, false) == "#Input#") {
								command = Command.ChoiceInput;
							} else {
								command = Command.Choice;
							}
						} else {
							previous = command;
						}
					}
					if(text.Length > 0) {
						CTooFile output = CTooFile.CreateText(dir + "English/" + CTooFile.GetName(path), false);
						// A UTF-8 byte order mark is written first so the text file is read back
						// with the right encoding.
						output.WriteString("\uFEFF");
						output.WriteString(text);
						output.Close();
					}
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// History of the dialogs the player went through, with all their lines.
		/// </summary>
		internal class ChatLog {
			internal static ChatLog First;
			internal static ChatLog Last;
			internal static int Count;
			internal int time;
			internal string name;
			internal string description;
			internal Entry lines;
			internal ChatLog next;
			internal CLocation location;

			internal ChatLog() {
			}

			/// <summary>
			/// Reads the layout written by Save: time, name, location, a short line count, then the
			/// lines in order.
			/// </summary>
			internal ChatLog(CTooFile file) {
				time = file.ReadInt();
				name = file.ReadString();
				location = new CLocation(file);
				int count = file.ReadShort();
				Entry last = null;
				for(int i = 0; i < count; i++) {
					if(i > 0) {
						Entry entry = new Entry(file);
						last.next = entry;
						last = entry;
					} else {
						lines = last = new Entry(file);
					}
				}
			}

			/// <summary>
			/// Appends a new chat at the tail of the static list; Count must stay equal to the list
			/// length since SaveAll writes it as the record count.
			/// </summary>
			internal static void StartChat(string name, int time, CLocation location) {
				Count++;
				if(Last != null) {
					Last.next = new ChatLog();
					Last = Last.next;
				} else {
					First = Last = new ChatLog();
				}
				Last.name = name;
				Last.time = time;
				Last.location = new CLocation(location);
				// If the stored index is within the last 7 chats it follows the newest one;
				// otherwise it stays where it was.
				if(CGame.Get().aom >= Count - 7) {
					CGame.Get().aom = Count - 1;
				}
			}

			internal static void AddLine(string talker, string text) {
				// Walks the whole list to append, so adding is linear in the chat's line count.
				// Requires StartChat to have been called first, since Last must not be null.
				if(Last.lines != null) {
					Entry entry = Last.lines;
					while(entry.next != null) {
						entry = entry.next;
					}
					entry.next = new Entry(talker, text);
				} else {
					Last.lines = new Entry(talker, text);
				}
			}

			internal static void Init() {
				Count = 0;
				Last = null;
				First = null;
			}

			internal static void SaveAll(CTooFile file) {
				file.WriteInt(Count);
				for(ChatLog chat = First; chat != null; chat = chat.next) {
					chat.Save(file);
				}
			}

			internal static void LoadAll(CTooFile file) {
				// The count comes first and drives the loop, so it must match the number of
				// records SaveAll wrote.
				Count = file.ReadInt();
				Last = null;
				First = null;
				for(int i = 0; i < Count; i++) {
					if(i > 0) {
						Last.next = new ChatLog(file);
						Last = Last.next;
					} else {
						First = Last = new ChatLog(file);
					}
				}
			}

			internal void Save(CTooFile file) {
				file.WriteInt(time);
				file.WriteString(name);
				location.Save(file);
				int count = 0;
				for(Entry entry = lines; entry != null; entry = entry.next) {
					count++;
				}
				// Stored as a short, so a chat of more than 32767 lines would not read back
				// correctly.
				file.WriteShort((short)count);
				for(Entry entry = lines; entry != null; entry = entry.next) {
					entry.Save(file);
				}
			}

			/// <summary>
			/// One line said in a dialog.
			/// </summary>
			internal class Entry {
				internal string talker;
				internal string text;
				internal Entry next;

				internal Entry(string talker, string text) {
					this.talker = talker;
					this.text = text;
				}

				internal Entry(CTooFile file) {
					talker = file.ReadString();
					text = file.ReadString();
				}

				internal void Save(CTooFile file) {
					file.WriteString(talker);
					file.WriteString(text);
				}
			}
		}

		//*******************************************************************************
		/*!
		 * \struct Notification
		 * \brief This struct holds one display line of an notification.
		 */
		internal struct Notification {
			internal RoundPortrait icon;
			internal string text;             //!< actual display text
			internal CCodeText format;        //!< format code text-codes
			internal CCodeText[] paramCodes;
			internal string[] paramTexts;     //!< format parameter, directly printed if no codeText is used
			internal double time;             //!< display time/age
			internal int paramCount;          //!< actual parameter count

			internal void CreateString() {//add parameters to format text-code
				if(paramCount > 0) {
					string[] values = new string[paramCount];

					for(int i = 0;i < paramCount;i++) {
						// A null text means the parameter was resolved to a code text, so its
						// first text is used.
						values[i] = paramTexts[i]!=null ? paramTexts[i] : paramCodes[i].adt[0];
					}

					// The format text uses {0}..{n} placeholders, one per parameter; at most
					// NotificationParams values are passed.
					text = string.Format(format.adt[0], values);
				} else {//format text-code is complette
					text = format.adt[0];
				}
			}

			internal void Set(string textCode, params string[] param) {
				format = CMenuSys.GetCodeText(textCode, true);//set text-code
				//add parameters and convert them to text-codes if possible
				if(param != null) {
					// Extra parameters beyond NotificationParams are silently dropped.
					paramCount = Mathf.Min(NotificationParams, param.Length);

					for(int i = 0;i < paramCount;i++) {
						// Parameters starting with a digit, a sign or U+FFFD are shown as literal
						// text; U+FFFD is only a marker and is stripped. An empty parameter string
						// would throw here.
						char first = param[i][0];
						if(first=='\uFFFD' || first=='-' || first=='+' || (first >= '0' && first <= '9')) {
							paramCodes[i] = null;//do not set any text-codes
							paramTexts[i] = first=='\uFFFD' ? param[i].Substring(1) : param[i];
						} else {
							// Any other parameter is first looked up as a text code and used as
							// literal text only when the lookup fails.
							paramCodes[i] = CMenuSys.GetCodeText(param[i], false);//set text-code

							if(paramCodes[i]==null) {
								paramTexts[i] = param[i];//no valid text-code
							} else {
								paramTexts[i] = null;//a valid text code was set and stored
							}
						}
					}
				} else {
					paramCount = 0;
				}

				time = CStory.Game.alg;//display time

				CreateString();//create and add parameters to format text-code
			}
		}

		//*******************************************************************************
		//* Sub class for a Round Portrait
		internal class RoundPortrait {
			private Texture2D texture;

			public RoundPortrait() {  
			}
		} //end of RoundPortrait

        //*********************************************************************************
        /**
		 * This class holds all Gui data for a dialog.
		 * <br>It manages the way a dialog is shown on screen,
		 * and how it is reacting.
		 */
		internal class Dialog {
			internal const float IconSize = 48;
			internal const float DefaultTitleSize = 28;		//!< Font Size for Title in credits
			internal static Dictionary<string, Command> Commands;	//!< All commands for a dialog
			internal static Dictionary<string, int> Talkers;		//!< All Talkers in dialogs
			private static CStory story;
			private static CChainList credits;         //!< All CreditLines shown
			private static CChainList freeCredits;     //!< All unused CreditLines

			private Line[] lines;                      //!< All Lines of code in dialog
			internal int previousLine;                 //!< Current History Line
			internal int choiceCount;                  //!< Number of choices when in choice mode
			internal int lastChoice;                   //!< Last choice made by the user
			internal int cullingMask;                  //!< Backup of Culling Mask
			internal double runGameUntil;              //!< time to stop running the game (RunGame)
			internal double lastCreditTime;            //!< time of last Call to AddCreditLine
			internal double fadeEndTime;               //!< time to stop fading
			internal string dialogName;                //!< Name of dialog
			internal string talkerName;                //!< Name of dialog scriptor
			internal string previousTalkerName;        //!< Name of previous dialog scriptor
			internal string talker;                    //!< Name of actual talker, can be something like T1
			internal string skipText;                  //!< Text when skipping is possible
			internal string skipLabel;                 //!< Label we want to skip text until
			internal Texture2D talkerIcon;             //!< Icon of dialog scriptor
			internal Texture2D previousTalkerIcon;     //!< Icon of previous dialog scriptor
			private float[] choiceHeights;             //!< Virtual heights of all choices

			internal bool logged;                      //!< Did we already log this file ?
			internal bool alreadyInLog;                //!< Was this dialog already in the chat log ?
			internal bool ignoreClick;                 //!< Prevent user triggers to cancel a loading of a Dialog
			internal bool savedGhostMode;              //!< Store if Ghost mode was set... in case...
			internal bool ghostModeSaved;              //!< If last call to GhostMode was a 'Save'
			internal bool playerChanged;               //!< We have a player portrait we need to load
			internal bool sceneLoading;                //!< A new scene is being loaded
			internal bool userFile;                    //!< true if last file loaded was installed in user path
			internal Color backgroundColor;            //!< Backup of camera background color
			internal bool inCredits;                   //!< Are we in credits mode
			internal bool rollingCredits;              //!< Are credit lines being shown
			internal bool gameBehindCredits;           //!< Is the game shown in credits
			internal bool logScript;                   //!< Log each executed line of script
			private CreditsMode creditsMode;           //!< Type of Credits
			private float titleSize;                   //!< Size of Title
			private float detailSize;                  //!< Size of credit text
			private float creditDelay;                 //!< Credit Image Line read Delay
			private float fade;                        //!< virtual current Fade Screen
			private float fadeDuration;
			private FadeMode fadeMode;                 //!< Screen Fade Mode
			private ToonSlot playerToon;               //!< New Player Toon Number
			private PlayerFlag playerFlags;            //!< New Player Flag
			internal WaitMode waitMode;                //!< What the dialog is waiting for before going on
			private float commandSpeed;                //!< Time Scale for command
			internal int currentLine = -1;             //!< Current line in dialog
			private CCharacter player = new CCharacter();  //!< Character for Player
			private CLocation callerLocation = new CLocation();     //!< talker location for any dialog
			private CSwitchLocation switchLocation = new CSwitchLocation();
			private CLocation location = new CLocation();
			private float creditsSpeed = 12f;

			private static string[] CreditModeNames = { "Scrolling", "InPlace" };
			private static char[] TagChars = { '{', '}', '[', ']' };   //!< variable and gender tag characters

			/// <summary>
			/// The command table, the talker table and the credit line pool are static and filled
			/// only by the first Dialog created; 'story' is overwritten by every instance.
			/// </summary>
			internal Dialog(CStory owner) {
				story = owner;
				if(Commands==null) {
					Commands = new Dictionary<string, Command>(55);
					Commands["Jump"] = Command.Jump;
					Commands["JumpIf"] = Command.JumpIf;
					Commands["JumpIfNot"] = Command.JumpIfNot;
					Commands["ChoiceStart"] = Command.ChoiceStart;
					Commands["ChoiceEnd"] = Command.ChoiceEnd;
					Commands["Look"] = Command.Look;
					Commands["SetValue"] = Command.SetValue;
					Commands["SetString"] = Command.SetString;
					Commands["End"] = Command.End;
					Commands["RunGame"] = Command.RunGame;
					Commands["StartCredits"] = Command.StartCredits;
					Commands["CloseCredits"] = Command.CloseCredits;
					Commands["PlayTrack"] = Command.PlayTrack;
					Commands["Title"] = Command.Title;
					Commands["Detail"] = Command.Detail;
					Commands["DetailL"] = Command.DetailL;
					Commands["TitleSize"] = Command.TitleSize;
					Commands["WaitCreditsEnd"] = Command.WaitCreditsEnd;
					Commands["OpenMenu"] = Command.OpenMenu;
					Commands["OpenScene"] = Command.OpenScene;
					Commands["Credits"] = Command.Credits;
					Commands["IpDelay"] = Command.IpDelay;
					Commands["SpawnMob"] = Command.SpawnMob;
					Commands["KillMob"] = Command.KillMob;
					Commands["PlaySound"] = Command.PlaySound;
					Commands["OpenDialog"] = Command.OpenDialog;
					Commands["SpawnFx"] = Command.SpawnFx;
					Commands["FadeOutLights"] = Command.FadeOutLights;
					Commands["Frost"] = Command.Frost;
					Commands["CrSpeed"] = Command.CrSpeed;
					Commands["AmbienceChange"] = Command.AmbienceChange;
					Commands["MouseLook"] = Command.MouseLook;
					Commands["SkipCode"] = Command.SkipCode;
					Commands["SkipLabel"] = Command.SkipLabel;
					Commands["GhostMode"] = Command.GhostMode;
					Commands["SetPlayerIcon"] = Command.SetPlayerIcon;
					Commands["SetPlayerName"] = Command.SetPlayerName;
					Commands["SetPlayerFemale"] = Command.SetPlayerFemale;
					Commands["GetPlayerNames"] = Command.GetPlayerNames;
					Commands["SetPlayerRace"] = Command.SetPlayerRace;
					Commands["SetPlayerJob"] = Command.SetPlayerJob;
					Commands["UpdateParty"] = Command.UpdateParty;
					Commands["ClearPlayerFlag"] = Command.ClearPlayerFlag;
					Commands["AutoSelectPlayerIcon"] = Command.AutoSelectPlayerIcon;
					Commands["TeleportParty"] = Command.TeleportParty;
					Commands["Trigger"] = Command.Trigger;
					Commands["PartyCommand"] = Command.PartyCommand;
					Commands["SetCell"] = Command.SetCell;
					Commands["Exploring"] = Command.Exploring;
					Commands["CommandSpeedScale"] = Command.CommandSpeedScale;
					Commands["WaitIf"] = Command.WaitIf;
					Commands["Fade"] = Command.Fade;
					Commands["SetLift"] = Command.SetLift;

					Talkers = new Dictionary<string, int>(11);
					Talkers["T1"] = 0;
					Talkers["T2"] = 1;
					Talkers["T3"] = 2;
					Talkers["T4"] = 3;

					freeCredits = new CChainList();
					credits = new CChainList();
					// A fixed pool of 40 credit lines: AddCreditLine refuses new lines when the
					// pool is empty, which makes the script wait.
					for(int i = 0; i < 40; i++)
						freeCredits.Add(new CreditLine());

					logScript = CGame.ajn.GetBool("Game", "LogScript", true);
				}
			}

			/// <summary>
			/// Updates all variables used in expressions by interpreter.
			/// </summary>
			internal void UpdateVariable(int caller) {
				CParty party = CStory.Game.ako;
				// Single-letter talkers map to party values so scripts and expressions can refer
				// to them; C is the caller passed to LoadDialog.
				Talkers["P"] = party.MainToon;
				Talkers["B"] = party.SecondToon;
				Talkers["N"] = party.ThirdToon;
				Talkers["G"] = party.FourthToon;
				Talkers["T"] = party.FirstRoleToon;
				Talkers["H"] = party.SecondRoleToon;
				Talkers["D"] = party.ThirdRoleToon;
				Talkers["C"] = caller;
				Talkers["T1"] = party.FirstRoleToon;
				Talkers["T2"] = party.SecondRoleToon;
				Talkers["T3"] = party.GetBaseToon(2).cij;
				Talkers["T4"] = party.GetBaseToon(3).cij;
			}

			/// <summary>
			/// Initialize this dialog with text content from the passed file.
			/// </summary>
			/// <param name='name'>
			/// The name of the Dialog file, located in Resources/Dialog.
			/// </param>
			/// <param name='origin'>
			/// Location of the talker, or null.
			/// </param>
			/// <param name='caller'>
			/// interpreter variable C will be set to this value.
			/// </param>
			/// <param name='warnIfMissing'>
			/// display a warning if file isn't found.
			/// </param>
			/// <returns>
			/// <c>true</c> If File can be parsed to array of lines,
			/// <c>false</c> if we can't find/open file.
			/// </returns>
			/// <remarks>
			/// If a localized version of the file exists in Dialog/(language)/, its lines replace, in order,
			/// the text lines and the Title and DetailL lines of the original file. This allows a translator
			/// to translate any Text he wants without also needing to update lines of codes.
			/// </remarks>
			internal bool Init(string name, CLocation origin, int caller, bool warnIfMissing) {
				// input lines
				currentLine = previousLine = -1;
				previousTalkerName = talkerName = null;
				lines = null;
				previousTalkerIcon = talkerIcon = null;
				runGameUntil = 0;
				logged = false;
				creditsMode = CreditsMode.Scrolling;
				rollingCredits = inCredits = false;
				titleSize = DefaultTitleSize;
				detailSize = 20;
				creditDelay = 0;
				skipText = "DialogSkip";
				skipLabel = null;
				ghostModeSaved = false;
				commandSpeed = 0;
				waitMode = WaitMode.None;
				playerFlags = 0;
				fade = 0;
				fadeMode = FadeMode.None;
				playerChanged = false;

				player.acz = CGame.ajd.Classes[0];
				player.acy = false;
				player.A = "NoName";
				player.a = null;
				player.acw = CGame.ajd.Races[0];
				player.ada = player.acz.adq[0];

				// caller location
				if(origin==null) {
					// Without an origin the caller location is reset to zero.
					callerLocation.bej = callerLocation.a = callerLocation.B = 0;
					callerLocation.bek = global::b.v.G;
				} else {
					callerLocation.Set(origin);
				}

				// load dialog file
				dialogName = name;
				name = "Dialog/" + name + ".txt";
				string content = CTooFile.GetContent(name);
				if ( content == null ) {
					if(warnIfMissing && !CTooFile.chc) {
    					Debug.Log("Can't find Dialog '" + name + "'");
					}
    				return false;
				}
				// Read right after GetContent, which sets the flag for the file it just loaded.
				userFile = CTooFile.chc;

				UpdateVariable(caller);
				string[] source = CToo.GetToken(CToo.RemoveComment(content, true, true, true), '\n');
				lines = new Line[source.Length];
				Command previous = Command.None;
				string[] localized = null;

				// try to find localized content file
				string localPath = "Dialog/" + CGame.m_Language + "/" + dialogName + ".txt";
				CTooTextFile file = CTooFile.OpenText(localPath);
				if(file!=null){
					content = file.ReadAll();
					localized = CToo.GetToken(CToo.RemoveComment(content, true, true, true), '\n');
					for(int i=0; i<localized.Length; i++) {
						// A literal backslash-n in a script becomes a real line break.
						localized[i] = localized[i].Replace("\\n", "\n");
					}
					file.Close();
					file = null;
				}
				int localIndex = 0;
				int localCount = 0;
				// Localized lines are used in the same order as the source lines needing
				// translation: each Text, Title or DetailL line takes the next one.
				for(int i = 0; i < source.Length; i++) {
					int pos = 0;
					source[i] = source[i].Replace("\\n", "\n");
					string word = CToo.GetString(source[i], ref pos, true, false);
					// labels (:label)
					if(word[0] == ':') {
						lines[i].command = Command.Label;
						lines[i].code = source[i].Substring(1);
					}
					else if(!Commands.TryGetValue(word, out lines[i].command)) {
						// Simple text: lookup localized version
						lines[i].command = Command.Text;
						localCount++;
						if(localized!=null && localIndex < localized.Length) {
							// The localized line has to start with the same talker tag; a mismatch
							// shows the translation is out of step with the source.
							if(!localized[localIndex].StartsWith(word)) {
								Debug.LogError(string.Format("Localized Dialog {0} has a different Talker than original Dialog ({1})", dialogName, word));
							}
							lines[i].code = localized[localIndex];
							localIndex++;
						} else {
							lines[i].code = source[i];
						}
					} else {
						// lines starting with a known command
						bool localize = false;
						if(lines[i].command==Command.Title || lines[i].command==Command.DetailL) {
							// lookup localized version for Title and DetailL
							localize = true;
							localCount++;
						}
						if(localize && localized!=null && localIndex < localized.Length) {
							int localPos = 0;
							CToo.GetString(localized[localIndex], ref localPos, true, false);
							// The command word of the localized line is skipped and only its
							// argument is kept.
							lines[i].code = localized[localIndex].Substring(localPos).TrimStart();
							localIndex++;
						} else {
							lines[i].code = source[i].Substring(pos).TrimStart();
						}
					}

					// fix up choice commands
					if(previous==Command.ChoiceStart && lines[i].command!=Command.ChoiceEnd) {
						// A choice whose text after the label reads #Input# becomes a free text
						// input field.
						if(CToo.GetString(source[i], ref pos, true, false) == "#Input#") {
							lines[i].command = Command.ChoiceInput;
						} else {
							lines[i].command = Command.Choice;
						}
					} else {
						previous = lines[i].command;
					}
				}

				// A count mismatch means some lines were left in the original language or shifted.
				if(localized!=null && localCount!=localized.Length) {
					Debug.LogError(string.Format("Dialog {0} has {1} lines needing localization, but localized version has {2} lines!", dialogName, localCount, localized.Length));
				}
				return true;
			}

			/// <summary>
			/// Called from the user to start the Display of the next Dialog line.
			/// </summary>
			/// <param name='choice'>
			/// To trigger the next line. Pass -1 for the next line and any positive or null value to trigger the line
			/// of the choice;
			/// </param>
			/// <param name='skipping'>
			/// Set this to true when this is a skip from the user and we want all action behind the dialog to happen
			/// immediatly instead (tracks and sounds aren't played).
			/// </param>
			/// <returns>
			/// True if there're more dialog lines to process...
			/// False if there are no more lines.
			/// </returns>
			/// <remarks>
			/// Each command can set 'waitMode' to something other than WaitMode.None if we don't want to carry on
			/// processing the command following after it.
			/// </remarks>
			internal bool AdvanceToNextDialogLine(int choice = -1, bool skipping = false) {
				int pos = 0;
				if(logScript && !userFile) {
					if(waitMode==WaitMode.None || waitMode==WaitMode.GameContinue) {
						if(currentLine>=0) Debug.Log(String.Format("AdvanceToNextDialogLine => {0} / {1}", lines[currentLine].command.ToString(), lines[currentLine].code));
					}
				}

				// Updated before each step so expressions always see the party's current height.
				story.ini.SetValue("Party", "PosY", (double)CStory.Game.ako.ast.y);

				choiceHeights = null;
				// Only a Text or choice line that was really shown, not one deferred by a wait,
				// becomes the previous line drawn above the current one.
				if(currentLine >= 0 && (lines[currentLine].command==Command.ChoiceStart || lines[currentLine].command==Command.Text)) {
					// keep the shown line as history, unless it was never shown
					if(waitMode==WaitMode.None) {
						previousLine = currentLine;
						previousTalkerIcon = talkerIcon;
						previousTalkerName = talkerName;
					}
				}
				waitMode = WaitMode.None;

				if(currentLine >= 0 && lines[currentLine].command==Command.ChoiceStart) {
					// clamp the number of options to the accessible range
					choice = Mathf.Clamp(choice, 0, choiceCount-1);
					Log(choice);
					story.ini.SetValue("Intern", "ChoiceNum", (double)choice);		// set variable to 0 for 1st option, 1 for 2nd option --
					story.ini.SetValue("Intern", "Choice", lines[currentLine + 1 + choice].text); // set variable to the actual text
					// Jump commands in the choice structure
					string jump = CToo.GetString(lines[currentLine + 1 + choice].code, ref pos, true, false);
					// A "." label continues after ChoiceEnd: skipping the choiceCount option lines
					// lands on ChoiceEnd, which the next advance steps over.
					if(jump==".") {
						// no jump in the choice structure
						currentLine += 1 + choiceCount;
					} else {
						currentLine = FindLabel(jump);
					}
					choiceCount = 0; // Clear the choice-structure
					lastChoice = choice;
				} else {
					// zero-out the number of options before moving forward
					currentLine++;
					choiceCount = 0;
					if(currentLine < lines.Length) {
						string label, left, right;
						string code = lines[currentLine].code;
						CTooIni ini = story.ini;
						bool condition;
						float leftValue, rightValue;
						string[] names;
						string[] trackParams;
						bool loop;
						string[] soundParams;
						float volume;
						string nextDialog, nextArg;
						CCharacter character, defaultCharacter;
						CParty party;
						CRaceDesc race;
						int toonIndex;
						CToon toon;
						CRaceDesc toonRace;
						int nameIndex;
						string fadeName;
						CLocation liftLocation;
						CLevel.l lift;
						string liftAction;
						// execute the line of chosen code
						switch(lines[currentLine].command) {
						case Command.End:
							// end of file
							currentLine = -1;
							break;
						case Command.Jump:
							currentLine = FindLabel(code);
							break;
						case Command.JumpIf:
						case Command.JumpIfNot:
							label = CToo.GetString(code, ref pos, true, false);
							left = ini.GetString(CToo.GetString(code, ref pos, true, false), string.Empty, 0);
							right = code.Substring(pos).TrimStart();
							if(left!=right) {
								leftValue = Eval(left);
								rightValue = Eval(right);
								// Non-numeric strings evaluate to 0, so two different strings
								// would compare equal unless they are both numbers starting with
								// '0'.
								if(leftValue==0 && rightValue==0 && (!left.StartsWith("0") || !right.StartsWith("0"))) {
									// both strings evaluate to 0 but aren't both numbers, they are different
									condition = false;
								} else {
									condition = CMath.Same(leftValue, rightValue);
								}
							} else {
								condition = true;
							}
							if(lines[currentLine].command==Command.JumpIfNot) {
								condition = !condition;
							}
							if(condition) {
								currentLine = FindLabel(label);
							}
							break;

						case Command.ChoiceStart:
							SetTalker("P");
							if(!story.waitingForParty) {
								CStory.Game.SetActivePause(global::a.z.a, false, false);
							}

							// read all following 'Choice' lines
							while(lines[currentLine+choiceCount+1].command!=Command.ChoiceEnd){
								// sequence has to be closed by the ChoiceEnd command
								if(currentLine+choiceCount+1>=lines.Length-1){
									Debug.LogWarning(String.Format("File End reached before ChoiceEnd in Dialog '{0}'", dialogName));
									currentLine = -1;
									break;
								}
								pos = 0;
								code = lines[currentLine+choiceCount+1].code;
								label = CToo.GetString(code, ref pos, true, false);
								if(lines[currentLine+choiceCount+1].command!=Command.ChoiceInput) {
									lines[currentLine+choiceCount+1].text = Format(code.Substring(pos).TrimStart());
								} else {
									lines[currentLine+choiceCount+1].text = string.Empty;
								}
								choiceCount++;
							}
							// Skipped when the loop already ended the dialog by setting -1.
							if(choiceCount==0 && currentLine!=-1) {
								// no option, continue after 'ChoiceEnd'
								currentLine++;
								Debug.LogWarning(String.Format("No choice before ChoiceEnd in Dialog '{0}'", dialogName));
								if(currentLine<lines.Length) {
									return AdvanceToNextDialogLine(-1, false);
								}
							}
							break;

						case Command.Look:
							Look(code, ref pos);
							break;

						case Command.SetValue:
						case Command.SetString:
							left = CToo.GetString(code, ref pos, true, false);
							right = code.Substring(pos).TrimStart();
							names = CTooIni.GetNames(left);
							if(lines[currentLine].command==Command.SetValue) {
								ini.SetValue(names[0], names[1], (double)Eval(right));
							} else {
								ini.SetValue(names[0], names[1], Format(right));
							}
							break;

						case Command.RunGame:
							// RunGame lets the game run unpaused for that many seconds;
							// IsDialogShown resumes the script once the time is past.
							runGameUntil = Eval(code.Substring(pos)) + CStory.Game.ale;
							CStory.Game.SetActivePause(global::a.z.A, false, true); // reset pause to run
							ClearDialog();
							return true;

						case Command.Text:
							if(!story.waitingForParty) {
								CStory.Game.SetActivePause(global::a.z.a, false, false);
							}
							rollingCredits = false;
							SetTalker(CToo.GetString(code, ref pos, true, false));
							lines[currentLine].text = StickPunctuation(Format(code.Substring(pos).TrimStart()));
							Log();
							break;

						case Command.StartCredits:
							if(!inCredits) { // setup CreditsMode
								inCredits = true;
								// The camera culling mask and background are saved so CloseCredits
								// can restore them.
								cullingMask = CStory.Game.ald.cullingMask;
								backgroundColor = CStory.Game.ald.backgroundColor;
								if(code != "GameBackground") {
									CStory.Game.ald.cullingMask = 0;
									CStory.Game.ald.backgroundColor = Color.black;
								} else {
									gameBehindCredits = true;
								}
							} else {
								Debug.LogWarning(String.Format("Already in Credits when calling 'StartCredits' (in {0})", dialogName));
							}
							break;

						case Command.CloseCredits:
							CloseCredits(true);
							break;

						case Command.PlayTrack:
							if(!skipping) {
								trackParams = CToo.GetToken(code, ' ');
								loop = false;
								if(trackParams.Length>1) {
									if(trackParams[1]=="Loop") {
                                        loop = true;
									} else {
										Debug.LogWarning(String.Format("Unknown Keyword '{1}' after 'PlayTrack' (in {0})", dialogName, trackParams[1]));
									}
								}
								CSoundEngine.PlayTrack(trackParams[0], CSoundEngine.TRACK.MENU, true, loop);
							}
							break;

						case Command.PlaySound:
							if(!skipping) {
								soundParams = CToo.GetToken(code, ' ');
								volume = 1;
								if(soundParams.Length>2) {
									volume = Eval(soundParams[2]);
								}
								if(soundParams.Length>=2) {
									CSoundEngine.Play2D(soundParams[0], soundParams[1], null, volume, false);
								} else {
									Debug.LogWarning(String.Format("Not enough parameters for 'PlaySound' ({1}, in {0})", dialogName, code));
								}
							}
							break;

						case Command.Title:
						case Command.Detail:
						case Command.DetailL:
							rollingCredits = true;
							// When the pool is empty or the screen is full, the line waits and is
							// retried later.
							if(!AddCreditLine(lines[currentLine].command==Command.Title, code)) {
								waitMode = GetCreditsWaitingCommand();
							}
							break;

						case Command.TitleSize:
							SetTitleSize(code);
							break;

						case Command.WaitCreditsEnd:
							if(credits.acv > 0) {
								waitMode = GetCreditsWaitingCommand();
							}
							break;

						case Command.OpenMenu:
							CStory.Game.OpenInGameMenu(CGame.akf.FindMenu(code, dialogName));
							break;

						case Command.OpenScene:
							sceneLoading = true;
							Application.LoadLevel(code);
							break;

						case Command.Credits:
							if(credits.acv > 0) {
								waitMode = GetCreditsWaitingCommand();
							} else {
								creditsMode = (CreditsMode)CToo.GetIndex(code, CreditModeNames, "Credits Mode", dialogName, 0);
							}
							break;

						case Command.IpDelay:
							if(!float.TryParse(code, out creditDelay)) {
								Debug.LogWarning(String.Format("'{1}' isn't a number for 'IpDelay' (in {0})", dialogName, code));
							}
							break;

						case Command.SpawnMob:
							SpawnMob(code, ref pos);
							break;

						case Command.KillMob:
							KillMob(code, ref pos);
							break;

						case Command.OpenDialog:
							nextDialog = CToo.GetString(code, ref pos, true, false);
							nextArg = CToo.GetString(code, ref pos, true, false);
							story.LoadDialog(nextDialog, callerLocation, Talkers["C"], Eval(nextArg), true);
							break;

						case Command.SpawnFx:
							SpawnFx(code, ref pos);
							break;

						case Command.FadeOutLights:
							FadeOutLights(code, ref pos);
							break;

						case Command.Frost:
							CStory.Game.P = (code=="On");
							if(CStory.Game.anq!=null) {
								CStory.Game.anq.enabled = CStory.Game.P;
							}
							break;

						case Command.CrSpeed:
							// Kept above zero since RollCredits divides by it.
							creditsSpeed = Mathf.Max(0.0001f, Eval(code));
							break;

						case Command.AmbienceChange:
							CLevel.baa = (code=="On");
							break;

						case Command.MouseLook:
							story.mouseLook = (code=="On");
							break;

						case Command.SkipCode:
							skipText = code;
							break;

						case Command.SkipLabel:
							skipLabel = code;
							break;

						case Command.GhostMode:
							if(code == "Save") {
								ghostModeSaved = true;
								savedGhostMode = CGame.m_GhostMode;
							} else if(code == "Restore") {
								if(ghostModeSaved) {
									CGame.m_GhostMode = savedGhostMode;
								} else {
									Debug.LogWarning(String.Format("GhostMode can't be restored because it still hasn't been saved in {0}", dialogName));
								}
							} else {
								CGame.m_GhostMode = (code == "On");
							}
							break;

						case Command.SetPlayerIcon:
							SetPlayerFlag(PlayerFlag.Icon);
							playerChanged = true;
							player.a = Format(code);
							break;

						case Command.SetPlayerName:
							SetPlayerFlag(PlayerFlag.Name);
							playerChanged = true;
							player.A = Format(code);
							if(player.A.Length==0) {
								player.A = CMenuSys.GetText("CharName01", true, player.acy);
							}
							break;

						case Command.SetPlayerFemale:
							SetPlayerFlag(PlayerFlag.Female);
							playerChanged = true;
							player.acy = (EvalInt(code) != 0);
							break;

						case Command.GetPlayerNames:
							GetPlayerNames(code, ref pos);
							break;

						case Command.SetPlayerRace:
							SetPlayerFlag(PlayerFlag.Race);
							player.acw = CGame.ajd.GetRace(Format(code), null);
							break;

						case Command.SetPlayerJob:
							SetPlayerFlag(PlayerFlag.Job);
							playerChanged = true;
							playerToon = (ToonSlot)(int)Eval(code);
							character = CGame.ajd.GetCharacter(CToon.chy[(int)playerToon], false);
							player.acz = character.acz;
							player.ada = character.ada;
							break;

						case Command.UpdateParty:
							// The all-bits mask is 31 for the 5 flags; when every field was set by
							// the script there is nothing to fill in.
							if(code == "AutoSetPlayer" && playerFlags != (PlayerFlag)((1 << (int)PlayerFlag.Count) - 1)) {
								defaultCharacter = CGame.ajd.GetCharacter(CToon.chy[0], false);
								if(playerFlags == 0) {
									// use default
									player.Copy(defaultCharacter);
									playerToon = ToonSlot.First;
								} else {
									// keep what the script set, use default for the rest
									if(!Is(PlayerFlag.Female)) {
										player.acy = defaultCharacter.acy;
									}
									if(!Is(PlayerFlag.Name)) {
										player.A = defaultCharacter.A;
									}
									if(!Is(PlayerFlag.Race)) {
										player.acw = defaultCharacter.acw;
									}
									if(!Is(PlayerFlag.Job)) {
										playerToon = ToonSlot.First;
									}
									if(!Is(PlayerFlag.Icon)) {
										player.a = defaultCharacter.a;
									}
								}
							}
							party = CStory.Game.ako;
							playerChanged = false;
							player.B = null;
							party.bvt[(int)playerToon].SetCharacter(player, false);
							party.bvt[(int)playerToon].LoadPortrait();
							// When the player is not in the first slot, that slot gets back its
							// default character.
							if(playerToon != ToonSlot.First) {
								// also upate player body (so player right-click shows its default portrait)
								party.bvt[0].SetCharacter(CToon.chy[0], false);
								party.bvt[0].LoadPortrait();
								party.SetMainCharacter((int)playerToon);
							}
							UpdateVariable(Talkers["C"]);
							story.UpdateIni();

							// If a Toon shares the same Race and portrait as the player,
							// switch it to the other gender so it looks different.
							race = player.acx != null ? player.acx : player.acw;
							for(toonIndex = 0; toonIndex < party.bvt.Length; ++toonIndex) {
								if(toonIndex == (int)playerToon) { continue; }
								toon = party.bvt[toonIndex];
								toonRace = toon.cic != null ? toon.cic : toon.cib;
								// Two toons of the same race and portrait look alike; the other
								// toon switches gender, portrait and takes the first stock name
								// that differs from the player's.
								if(ReferenceEquals(toonRace, race) && toon.cip == player.a) {
									toon.cis = !toon.cis;
									toonRace.LoadAllPortrait(toon.cis);
									toon.cip = toonRace.Portraits[toon.cis ? 1 : 0][0].name;
									toon.LoadPortrait();
									for(nameIndex = 0; nameIndex < 2; ++nameIndex) {
										toon.cio = CMenuSys.GetText("CharName" + (nameIndex+1).ToString("00"), true, toon.cis);
										if(string.Compare(toon.cio, player.A, true) != 0) {
											break;
										}
									}
								}
							}
							// Run again because the loop above may have changed toon genders and
							// names.
							story.UpdateIni();
							break;

						case Command.ClearPlayerFlag:
							playerFlags = 0;
							break;

						case Command.AutoSelectPlayerIcon:
							playerChanged = true;
							player.acw.LoadAllPortrait(player.acy);
							player.a = player.acw.Portraits[player.GetGenderIndex()][0].name;
							break;
							
						case Command.TeleportParty:
							TeleportParty(code, ref pos);
							break;

						case Command.Trigger:
							Trigger(code, ref pos);
							break;

						case Command.PartyCommand:
							if(!PartyCommand(code)) {
								waitMode = WaitMode.Game;
							} else {
								waitMode = WaitMode.GameContinue;
							}
							break;

						case Command.SetCell:
							SetCell(code, ref pos);
							break;

						case Command.Exploring:
							CStory.Game.ako.PlayerControlled = (code == "On");
							break;

						case Command.CommandSpeedScale:
							commandSpeed = Eval(code);
							break;

						case Command.WaitIf:
							if(Eval(code) != 0) {
								waitMode = WaitMode.Game;
							}
							break;

						case Command.Fade:
							fadeName = CToo.GetString(code, ref pos, true, false);
							if(fadeName == "FromBlack") {
								fadeMode = FadeMode.FromBlack;
							} else if(fadeName == "ToBlack") {
								fadeMode = FadeMode.ToBlack;
							} else {
								Debug.LogWarning(String.Format("Unknown Fade Mode '{0}' (in {1})", code, dialogName));
							}
							fadeDuration = Mathf.Max(0.01f, Eval(CToo.GetString(code, ref pos, true, false), 1.5f));
							// The fade resumes from its current level, e.g. fading to black from
							// 0.4 over 1.5s takes 0.9s.
							fadeEndTime = CStory.Game.ali + fadeDuration * (fadeMode == FadeMode.ToBlack ? 1.0f - fade : fade);
							break;

						case Command.SetLift:
							liftLocation = GetLocation(code, ref pos, false);
							if(liftLocation != null) {
								lift = CStory.Game.akp.FindLift(liftLocation, null);
								if(lift != null) {
									liftAction = CToo.GetString(code, ref pos, true, false);
									if(liftAction == "Stop") {
										((CLevel.E)lift).a = Mathf.Clamp(EvalInt(CToo.GetString(code, ref pos, true, false)), 0, lift.A.Length - 1);
										lift.SetRelativeHeight(lift.A[((CLevel.E)lift).a]);
									} else if(liftAction == "Fall") {
										lift.bch = true;
									}
								} else {
									Debug.LogWarning(String.Format("No lift found from Location {0} (in {1})", liftLocation.ToString(), dialogName));
								}
							}
							break;
						}

						// A waiting line is not consumed: the index steps back so the same command
						// runs again on the next advance, except for GameContinue.
						if(waitMode != WaitMode.None) {
							// something prevents the line to appear: the dialog box is not shown yet,
							// and the current line will be processed again later
							ClearDialog();
							if(waitMode != WaitMode.GameContinue) {
								currentLine--;
							}
							if(waitMode >= WaitMode.Game) {
								CStory.Game.SetActivePause(global::a.z.A, false, true);
								ClearDialog();
							}
							return true;
						}
					}
				}
				// Reaching the end or a missing label restores everything the script may have
				// switched off: pause, frost, ambience and credits.
				if(currentLine == -1 || currentLine >= lines.Length) {
					currentLine = -1;
					CStory.Game.SetActivePause(global::a.z.A, false, true);
					CStory.Game.P = true;
					CLevel.baa = true;
					CloseCredits(false);
                    if(CGame.m_AutoCenterMouse == global::B.A.a) {
                        CStory.Game.i = true;
                    }
                    return false;
				}

				// Only Text and ChoiceStart stop the loop; every other command runs straight on,
				// recursively, so long command runs deepen the stack.
				if(!CGui.ats || (lines[currentLine].command!=Command.ChoiceStart && lines[currentLine].command!=Command.Text)) {
					return AdvanceToNextDialogLine(-1, skipping);
				}

				return true;
			}

			/// <summary>
			/// Insert Non-breaking space characters before unique punctuations signs.
			/// </summary>
			internal string StickPunctuation(string text) {
				char sign;
				string signs = CToo.cfw;
				for(int i = 0; i < signs.Length; i++) {
					sign = signs[i];
					// A non-breaking space keeps a punctuation sign from being wrapped to the next
					// line away from its word.
					text = text.Replace(" " + sign, "\u00A0" + sign);
				}
				return text;
			}

			//! Log a Flag as set by the script.
			/*!
			 * \param flag The flag to log
			 */
			internal void SetPlayerFlag(PlayerFlag flag) {
				// Flags are bit positions, e.g. Job (3) sets bit 8.
				playerFlags |= (PlayerFlag)(1 << (int)flag);
			}

			//! Check if passed Flag is logged in.
			/*!
			 * \param flag The flag to evaluate.
			 * \return true or false.
			 */
			internal bool Is(PlayerFlag flag) {
				return (playerFlags & (PlayerFlag)(1 << (int)flag)) != 0;
			}

			internal WaitMode GetCreditsWaitingCommand() {
				return gameBehindCredits ? WaitMode.Game : WaitMode.Credits;
			}

			internal void GetPlayerNames(string code, ref int pos) {
				bool female = (EvalInt(CToo.GetString(code, ref pos, true, false)) != 0);
				// The count is evaluated once; names go to Intern:Name01, Name02 and so on.
				for(int count = EvalInt(CToo.GetString(code, ref pos, true, false)), i = 0; i < count; ++i) {
					string key = "Name" + (i+1).ToString("00");
					string name = CMenuSys.GetText("Char" + key, true, female);
					story.ini.SetValue("Intern", key, name);
				}
			}

			internal void ClearDialog() {
				previousTalkerName = talkerName = null;
				previousTalkerIcon = talkerIcon = null;
				previousLine = -1;
			}

			//! Set the content of a cell.
			/*!
			 * \param code Command line containing all params for this Command.
			 * \param pos On process Char position in code
			 */
			internal void SetCell(string code, ref int pos) {
				string typeName = CToo.GetString(code, ref pos, true, false);
				string envName = CToo.GetString(code, ref pos, true, false);
				CEnv.p type = CEnv.GetEnvType(typeName);
				CLocation cell = GetLocation(code, ref pos, type==CEnv.p.B || type==CEnv.p.C);
				if(cell==null) {
					return;
				}
				CLevel level = CStory.Game.akp.GetLevel(cell.bej);
				if(level==null) {
					Debug.LogWarning("No Level for Location '" + code + "'");
					return;
				}
				CEnv env = CStory.Game.akp.GetEnv(envName);
				// The named environment is resolved to the level's own instance through its id.
				env = level.GetEnv(env.age);
				string asset = CToo.GetString(code, ref pos, true, true);
				int assetIndex = ((asset=="<None>") ? 0 : (env.GetAssetIndex(type, asset) + 1));
				// Cell coordinates are made relative to the level origin.
				level.SetCell(cell.a - level.ayz, cell.B - level.d, type, env.age, assetIndex, (int)cell.bek, global::b.Y.a);
			}

            /// <summary>
            /// Process the passed Command and get party active again if Command has been processed.
            /// </summary>
			internal bool PartyCommand(string code) {
				// A party still executing a command makes the script wait and retry this line.
				if(CStory.Game.ako.asv != 0) {
					return false;
				}
				global::c.j command = CGroup.GetCommand(code);
				if(command != global::c.j.A) {
					CStory.Game.ako.Process(command, true, true, commandSpeed);
					story.waitingForParty = true;
				}
				return true;
			}

			//! Trigger what the party is in front of
			/*!
			 * \param code Command line containing all params for this Command.
			 * \param pos On process Char position in code
			 */
			internal void Trigger(string code, ref int pos) {
				CLocation target = GetLocation(code, ref pos, true);
				if(target == null || CStory.Game.akp.GetCell(target)==null) {
					Debug.LogWarning("No Cell for Location '" + code + "'");
					return;
				}
				switchLocation.Set(target);
				// The delay is stored in tenths, e.g. 1.5 becomes 15.
				switchLocation.B = (int)(10 * Eval(CToo.GetString(code, ref pos, true, false)));
				string mode = CToo.GetString(code, ref pos, true, true);
				switchLocation.A = global::b.w.J;
				// Switch modes 5..22 are matched against menu texts 23..40, so both ranges must
				// stay aligned.
				for(int i = 5; i < 23; i++) {
					if(CMenuSys.m_AllCode[23+i-5]==mode) {
						switchLocation.A = (global::b.w)i;
						break;
					}
				}
				if(switchLocation.A==global::b.w.J) {
					Debug.LogWarning(String.Format("'{0}' isn't a SwitchMode in '{1}'", mode, code));
					return;
				}
				if(switchLocation.A==global::b.w.A) {
					switchLocation.A = (global::b.w)Mathf.Max(5, EvalInt(CToo.GetString(code, ref pos, true, false)));
				}
				switchLocation.ced = EvalInt(CToo.GetString(code, ref pos, true, false));
				switchLocation.a = EvalInt(CToo.GetString(code, ref pos, true, false));
				CStory.Game.akp.Clicked(callerLocation, global::b.v.G, switchLocation, false, true, null, false, true, global::C.P.A, true);
			}

			//! Teleport party to passed Location 
			/*!
			 * \param code Command line containing all params for this Command.
			 * \param pos On process Char position in code
			 */
			internal void TeleportParty(string code, ref int pos) {
				CLocation target = GetLocation(code, ref pos, true);
				if(CStory.Game.akp.GetCell(target) != null) {
					CParty party = CStory.Game.ako;
					// Use the "NoSound" keyword to use the old, silent version of this command
					// Default is to play sounds when, if needed, the level changes.
					bool sound = (CToo.GetString(code, ref pos, true, false) != "NoSound");
					party.Teleport(target, null, sound);
				} else {
					Debug.LogWarning(String.Format("Can't teleport to {0} because there's no cell there (Line = {1})", target.ToString(), code));
				}
			}

			//! Fades All lights, sounds and particles found around the party.
			/*!
			 * \param code Command line containing all params for this Command.
			 * \param pos On process Char position in code
			 */
			internal void FadeOutLights(string code, ref int pos) {
				float duration = Eval(CToo.GetString(code, ref pos, true, false),2);
				// The range is squared once so the distance test needs no square root; 0 or less
				// disables the range test.
				float sqrRange = CMath.Squarred(Eval(CToo.GetString(code, ref pos, true, false), 10));
				float delay = Eval(CToo.GetString(code, ref pos, true, false));
				Transform fadeParent = new GameObject("FadeOut").transform;
				CLevel level = CStory.Game.akp.GetLevel(CStory.Game.ako.aso.bej);
				AudioSource[] sources = level.azc.GetComponentsInChildren<AudioSource>();
				foreach(AudioSource source in sources) {
					FadeOut(source.transform, duration, delay, sqrRange, fadeParent);
				}
				ParticleSystem[] particles = level.azc.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particle in particles) {
					FadeOut(particle.transform, duration, delay, sqrRange, fadeParent);
				}
				Light[] lights = level.azc.GetComponentsInChildren<Light>();
				foreach(Light light in lights) {
					FadeOut(light.transform, duration, delay, sqrRange, fadeParent);
				}
			}

			private void FadeOut(Transform target, float duration, float delay, float sqrRange, Transform fadeParent) {
				if(sqrRange > 0) {
					if((target.position - CStory.Game.ako.ast).sqrMagnitude > sqrRange) {
						return;
					}
				}
				Transform parent = target.parent;
				// The object moves under a shared FadeOut parent; its children go back to the old
				// parent below so that only the object itself fades.
				target.parent = fadeParent;
				GameObject obj = target.gameObject;
				AudioSource source = target.GetComponent<AudioSource>();
				if(source!=null) {
					CFxFadeAudio fadeAudio = obj.AddComponent<CFxFadeAudio>();
					fadeAudio.HoldTime = delay;
					fadeAudio.FadeOutTime = duration;
				}
				ParticleSystem particles = target.GetComponent<ParticleSystem>();
				if(particles != null) {
					if(delay > 0) {
						CStory.Game.StartCoroutine(StopEmission(particles, delay));
					} else {
						particles.enableEmission = false;
					}
				}
				Light light = target.GetComponent<Light>();
				if(light != null) {
					CFxFadeLight fadeLight = obj.AddComponent<CFxFadeLight>();
					fadeLight.HoldTime = delay;
					fadeLight.FadeOutTime = duration;
				}
				CLightAnim anim = target.GetComponent<CLightAnim>();
				if(anim != null) {
					anim.enabled = false;
				}
				// Reparenting removes a child from target, so the children are moved from the last
				// one down.
				for(int i = target.childCount - 1; i >= 0; i--) {
					target.GetChild(i).parent = parent;
				}
			}

			internal IEnumerator StopEmission(ParticleSystem particles, float delay) {
				yield return new WaitForSeconds(delay);
				particles.enableEmission = false;
			}

			//! Look command
			/*!
			 * \param code The Look command line (just after the 'Look' keyword)
			 * \param pos Param read position in code
			 */
			internal void Look(string code, ref int pos) {
			  	float pitch = 0;
				float yaw = 0;
				bool relative = false;
				string word = CToo.GetString(code, ref pos, true, false);
				if(word=="LastDeadMob") {
					bool ortho = (CToo.GetString(code, ref pos, true, false) == "Ortho");
					word = CToo.GetString(code, ref pos, true, false);
					pitch = Eval(word);
					if(CStory.Game.anf.bej>=0) {
						Vector3 target = CStory.Game.akp.GetPosExactHeight(CStory.Game.anf);
						Vector3 origin = CStory.Game.akp.GetPosExactHeight(CStory.Game.ako.aso);
						Vector3 dir = target-origin;
						if(ortho) {
							// when Ortho, we only pan toward the closest 90 degree direction
							yaw = (int)CLevel.GetDir(Mathf.RoundToInt(dir.z), Mathf.RoundToInt(dir.x))*90;
						} else {
							yaw = Mathf.Atan2(dir.x, dir.z)*Mathf.Rad2Deg;
						}
						if(word.Length==0) {
						  	// An empty pitch argument aims from an eye height of 1.7 above the
						  	// party.
						  	dir.y += 1.7f;
							pitch = -Mathf.Asin(dir.y / dir.magnitude)*Mathf.Rad2Deg;
						}
					}
				} else {
					string direction = CToo.GetString(code, ref pos, true, false);
					pitch = Eval(word);
					if(direction.Length==0) {
						// pitch only
						yaw = 0;
						relative = true;
					} else if(direction.IndexOf('/')>0) {
						string[] parts = CToo.GetToken(direction, '/');
						relative = true;
						yaw = 0;
						if(parts.Length==2) {
							float x;
							if(float.TryParse(parts[0], out x)) {
								float y;
								if(float.TryParse(parts[1], out y)) {
									yaw = Mathf.Atan2(x, y)*Mathf.Rad2Deg;
									relative = false;
								} else {
									Debug.LogWarning(string.Format("{0} isn't a number in {1} for Look command", parts[1], direction));
								}
							} else {
								Debug.LogWarning(String.Format("{0} isn't a number in {1} for Look command", parts[0], direction));
							}
						} else {
							Debug.LogWarning(String.Format("{0} isn't a correct X/Y direction for Look command", direction));
						}
					} else if(!CToo.IsNumber(direction)) {
						yaw = (int)CLevel.GetWall(Format(direction), dialogName)*90;
					} else {
						yaw = Eval(direction);
					}
				}
				if(!relative) {
					// make the direction relative to the party
					yaw -= (int)CStory.Game.ako.aso.bek*90;
					if(yaw>180) {
						yaw -= 360;
					}
				}
				string time = CToo.GetString(code, ref pos, true, false);
				story.SetLook(pitch, yaw, Eval(time, 0.5f));
			}

			//! SpawnFx command
			/*!
			 * \param code The SpawnFx command line (just after the 'SpawnFx' keyword)
			 * \param pos Param read position in code
			 */
			internal void SpawnFx(string code, ref int pos) {
				string fxName = CToo.GetString(code, ref pos, true, false); // Fx name
				string height = CToo.GetString(code, ref pos, true, false); // Height
				CLocation target = GetLocation(code, ref pos, false);
				if(target == null) {
					return;
				}
				Vector3 position = CStory.Game.akp.GetPosExactHeight(target);
				position.y += Eval(height);
				UnityEngine.Object prefab = UnityEngine.Resources.Load("Models/Fx/" + fxName, typeof(GameObject));
				GameObject fx = UnityEngine.Object.Instantiate(prefab) as GameObject;
				fx.transform.localPosition = position;
				CGame.DestroyPS(fx);
			}

			//! KillMob command
			/*!
			 * \param code The KillMob command line (just after the 'KillMob' keyword)
			 * \param pos Param read position in code
			 */
			internal void KillMob(string code, ref int pos) {
				CLocation target = GetLocation(code, ref pos, false);
				if(target == null) {
					return;
				}
				CLevel.m cell = CStory.Game.akp.GetCell(target);
				if(cell==null) {
					Debug.LogWarning(String.Format("No cell on that location for KillMob ( => {1}, in {0})", code, dialogName));
				} else if(cell.bdz==null) {
					Debug.LogWarning(String.Format("No MobGroup on cell on that location for KillMob ( => {1}, in {0})", code, dialogName));
				} else {
					bool remove = (CToo.GetString(code, ref pos, true, false) == "Remove");
					CMob mob, next;
					for(mob = cell.bdz.bun.A as CMob; mob != null; mob = next) {
						next = ((CChainElement)mob).a as CMob;
						if(remove) {
							cell.bdz.Remove(mob, true, false);
						} else {
							mob.ApplyDamage(null, mob.m_MaxHp*2, global::B.j.d);
						}
					}
				}
			}

			//! SpawnMob command
			/*!
			 * \param code The SpawnMob command line (just after the 'SpawnMob' keyword)
			 * \param pos Param read position in code
			 */
			internal void SpawnMob(string code, ref int pos) {
				string mobName = CToo.GetString(code, ref pos, true, false);
				int mobLevel = EvalInt(CToo.GetString(code, ref pos, true, false));
				int mobCount = EvalInt(CToo.GetString(code, ref pos, true, false));
				CMobGroup.e behavior = CMobGroup.GetBehavior(CToo.GetString(code, ref pos, true, false));
				CLocation target = GetLocation(code, ref pos, true);
				if(target == null) {
					return;
				}
				CLevel level = CStory.Game.akp.GetLevel(target.bej);
				CMobDesc desc = CGame.ajd.GetMob(mobName);
				target.a -= level.ayz;
				target.B -= level.d;
				CLevel.m cell = level.GetCell(target.a, target.B);
				if(cell==null) {
					Debug.LogWarning(String.Format("No cell on that location for SpawnMob ( => {1}, in {0})", code, dialogName));
				} else if(desc!=null) {
					if(cell.bdz != null) {
						global::b.W place = (global::b.W)EvalInt(CToo.GetString(code, ref pos, true, false));
						cell.bdz.Add(desc.bsp, mobCount, place, true, target.bek);
						cell.bdz.bup = behavior;
					} else {
						bool randomLoot = (CToo.GetString(code, ref pos, true, false)=="RandomLoot");
						level.SetMob(target.a, target.B, CEnv.p.D, mobLevel, mobCount, desc.bsp+1, target.bek, behavior, 4, 1, -1, randomLoot);
					}
				}
			}

			/// <summary>
			/// Returns a shared instance that the next call overwrites; map coordinates in scripts
			/// are 1-based and stored 0-based.
			/// </summary>
			private CLocation GetLocation(string code, ref int pos, bool withDirection=false) {
				string word = CToo.GetString(code, ref pos, true, false);
				if(word == "InFrontOfParty") {
					location.bej = CStory.Game.ako.aso.bej;
					Vector3 dir = CLevel.GetDir(CStory.Game.ako.aso.bek);
					location.a = CStory.Game.ako.aso.a + (int)dir.z;
					location.B = CStory.Game.ako.aso.B + (int)dir.x;
				} else {
					location.bej = EvalInt(word) - 1;
					location.a = EvalInt(CToo.GetString(code, ref pos, true, false)) - 1;
					location.B = EvalInt(CToo.GetString(code, ref pos, true, !withDirection)) - 1;
				}
				if(withDirection) {
					string dirName = CToo.GetString(code, ref pos, true, true);
					// A single digit is used as a raw direction value; other words are looked up
					// as wall names and two of them are resolved against the party's facing.
					if(dirName.Length==1 && dirName[0]>='0' && dirName[0]<='9') {
						location.bek = (global::b.v)(dirName[0]-'0');
					} else {
						location.bek = CLevel.GetWall(dirName, null);
						if(location.bek==global::b.v.e) {
							location.bek = CLevel.GetOppositeWall(CStory.Game.ako.aso.bek);
						} else if(location.bek==global::b.v.E) {
							location.bek = CStory.Game.ako.aso.bek;
						}
					}
				}
				return location;
			}

			internal void CloseCredits(bool warn = true) {
				if(inCredits) {
					rollingCredits = inCredits = gameBehindCredits = false;
					if(!sceneLoading) {
						CStory.Game.ald.cullingMask = cullingMask;
						CStory.Game.ald.backgroundColor = backgroundColor;
					}
					// Every remaining credit line goes back to the pool.
					freeCredits.Add(credits);
				} else if(warn) {
					Debug.LogWarning(String.Format("Not in Credits when calling 'CloseCredits' (in {0})", dialogName));
				}
			}

			internal bool AddCreditLine(bool isTitle, string code) {
				if(freeCredits.acv == 0) {
					return false;
				}
				CreditLine last = credits.GetLast() as CreditLine;
				if(creditsMode == CreditsMode.Scrolling) {
					// In scrolling mode a new line waits until the last one has moved above the
					// bottom of the 768-high virtual screen.
					if(last != null && last.GetBottom(isTitle) > 768) {
						return false;
					}
				} else if(isTitle && credits.acv > 0) {
					return false;
				}
				CreditLine line = freeCredits.A as CreditLine;
				freeCredits.Remove(line);
				line.text = Format(code);
				line.isTitle = isTitle;
				line.size = isTitle ? titleSize : detailSize;
				line.posY = (creditsMode == CreditsMode.Scrolling) ?  768 : 0;
				if(last != null) {
					credits.AddAfter(line, last);
				} else {
					credits.Add(line);
				}
				lastCreditTime = CStory.Game.ali;
				ClearDialog();
				return true;
			}

			private void SetTitleSize(string code) {
				float size;
				// "x1.5" scales the default, giving 42; a plain number of 0 or less falls back to
				// the default.
				if(code[0]=='x') {
					if(float.TryParse(code.Substring(1), out size)) {
						titleSize = DefaultTitleSize*size;
						return;
					}
				} else if(float.TryParse(code, out size)) {
					titleSize = (size > 0) ? size : DefaultTitleSize;
					return;
				}
				Debug.LogWarning(String.Format("Wrong TitleSize '{0}'", code));
			}

			//! log a line of a dialog in the chat log
			/*! 
			 * The first call for a dialog starts a new chat, unless this dialog is already logged.
			 *
			 * \param choice If \c >=0, log the choice at this index instead of the current line.
			 */
			internal void Log(int choice=-1) {
				if(!logged) {
					logged = true;
					alreadyInLog = false;
					for(ChatLog chat = ChatLog.First; chat!=null; chat = chat.next) {
						// Dialogs are logged only the first time they are seen; replays add
						// nothing.
						if(chat.name==dialogName) {
							alreadyInLog = true;
							return;
						}
					}
					CStory.Game.AnalyticEvent("Script", dialogName);
					ChatLog.StartChat(dialogName, (int)CStory.Game.alg, CStory.Game.ako.aso);
				}
				if(alreadyInLog) {
					return;
				}
				int index = currentLine;
				if(choice>=0) {
					index += 1+choice;
				}
				// Choice lines sit right after ChoiceStart, so choice n is at currentLine + 1 + n.
				ChatLog.AddLine(talker, lines[index].text);
			}

			internal float Eval(string expression, float defaultValue = 0) {
				if(expression.Length == 0) {
					return defaultValue;
				}
				return (float)CInterpreter.Eval(expression, null, story.ini);
			}

			internal int EvalInt(string expression, float defaultValue = 0) {
				return (int)Eval(expression, defaultValue);
			}

			/// <summary>
			/// Returns the ini section of the passed talker, with the name and icon to display.
			/// </summary>
			internal static string GetTalker(string name, out string displayName, out Texture2D icon) {
				int index;
				if(Talkers.TryGetValue(name, out index)) {
					CToon toon = CStory.Game.ako.bvt[index];
					string section = "T" + (toon.cik + 1);
					displayName = story.ini.GetString(section, "Name", null);
					icon = toon.cju;
					return section;
				}
				// V is the narrator with no mob; an unknown name gets the default icon and no
				// name.
				CMobDesc mob = (name!="V") ? CGame.ajd.GetMob(name) : null;
				if(mob!=null) {
					icon = mob.GetIcon();
					displayName = mob.GetName();
				} else {
					icon = CGui.GetTexture(CGui.q.w, CGui.r.A);
					displayName = null;
				}
				return "Void";
			}

			//! Manage the different style of text for each talker.
			/*!
			 * The CStory gui target the CToons and the CMobs as possible talkers.
			 * This function enable you to choose which one will appear on the screen.
			 * \param name Name of the talker. "P" = CToon; "V" = Nothing; "xx" for a CMob.
			 */
			internal void SetTalker(string name) {
				int index;
				// Player changes are applied lazily, the next time the player speaks.
				if(name=="P" && playerChanged) {
					playerChanged = false;
					CToon toon = CStory.Game.ako.bvt[CStory.Game.ako.MainToon];
					toon.SetCharacter(player, false);
					toon.LoadPortrait();
					story.UpdateIni();
				}
				talker = name;
				if(Talkers.TryGetValue(name, out index)) {
					talker = "T" + (CStory.Game.ako.bvt[index].cik + 1);
				}
				story.ini.chj = GetTalker(name, out talkerName, out talkerIcon);
			}

			//! check and return a formated version of a text.
			/*!
			 * {Variable} or {Section:Variable} is replaced by the value of the variable in the ini.
			 * [Talker:male|female] or [:male|female] is replaced by the text matching the gender of
			 * the talker (the current one if none is given).
			 * \param text The text to format.
			 * \return a code-free, format-free string.
			 */
			internal string Format(string text) {
				// Pass 0 replaces {variables}, pass 1 the [gender|texts], so a variable can expand
				// into a gender tag.
				for(int pass = 0; pass < 2; ++pass) {
					int start = 0;
					string result = string.Empty;
					while(true) {
						int open = text.IndexOf(TagChars[pass*2], start);
						if(open < 0) {
							if(start == 0) {
								result = text;
							} else {
								result += text.Substring(start, text.Length - start);
							}
							break;
						}
						result += text.Substring(start, open-start);
						// The closing search starts at 'start', not 'open', so a stray closing
						// char before the tag breaks the substring.
						int close = text.IndexOf(TagChars[pass*2+1], start);
						if(close < 0) {
							Debug.LogWarning(String.Format("Uncomplete '{2}...{3}' sequence in sentence '{0}' in Story '{1}'", text, dialogName, TagChars[pass*2], TagChars[pass*2+1]));
							break;
						}
						string tag = text.Substring(open+1, close-(open+1));
						int colon;
						bool female = false;
						if(pass==1) {
							// gender dependent text
							if(tag.Length>1 && tag[0]!=':') {
								colon = tag.IndexOf(':', 1);
								int index;
								string section = tag.Substring(0, colon);
								if(Talkers.TryGetValue(section, out index)) {
									female = (story.ini.GetInt("T" + (index + 1), "Female", 0) != 0);
								} else {
									female = (story.ini.GetInt(section, "Female", 0) != 0);
								}
								tag = tag.Substring(colon);
							} else {
								female = (story.ini.GetInt(story.ini.chj, "Female", 0) != 0);
							}
							colon = tag.IndexOf('|');
							if(female) {
								result += tag.Substring(colon+1);
							} else {
								// Male text starts after the leading ':' up to '|', e.g. ":he|she"
								// gives "he".
								result += tag.Substring(1, colon-1);
							}
						} else {
							// variable, optionally preceded by the talker or section giving the gender
							colon = tag.IndexOf(':', 1);
							if(colon >= 0) {
								if(colon > 0) {
									int index;
									string section = tag.Substring(0, colon);
									if(Talkers.TryGetValue(section, out index)) {
										female = (story.ini.GetInt("T" + (index + 1), "Female", 0) != 0);
									} else {
										female = (story.ini.GetInt(section, "Female", 0) != 0);
									}
								}
								tag = tag.Substring(colon+1);
							}
							if(colon <= 0) {
								female = (story.ini.GetInt(story.ini.chj, "Female", 0) != 0);
							}
							// Gender index 1 picks the female variant of the variable.
							result += story.ini.GetString(tag, string.Empty, female ? 1 : 0);
						}

						// skip sequence to continue checking the rest
						start = close+1;
					}
					text = result;
				}
				return text;
			}

			//! Find a label in a Dialog.
			/*!
			 * \param label The label to find, or a relative line offset starting with '+' or '-'
			 * \return The dialog line number, or -1 if label was not found.
			 */
			internal int FindLabel(string label) {
				if(label.Length > 0) {
					if(label[0]=='+' || label[0]=='-') {
						// Relative jumps go from the current line, e.g. "+2" skips the next line.
						return currentLine + (int)Eval(label);
					}
					label = Format(label);
					for(int i = 0; i < lines.Length; i++) {
						if(lines[i].command == Command.Label && lines[i].code == label) {
							return i;
						}
					}
					Debug.LogWarning(String.Format("Didn't find Label '{0}' in Dialog '{1}'", label, dialogName));
				} else {
					Debug.LogWarning(String.Format("Zero size Label in Dialog '{0}'", dialogName));
				}
				return -1;
			}

			/// <summary>
			/// Returns -1: current dialog line (lines[currentLine])
			/// 			0-n: choice line (lines[currentLine+1+ofs])
			/// </summary>
			internal string GetCurrentLine(int ofs=-1) {
				return lines[currentLine + ofs+1].text;
			}

			internal string GetPreviousLine() {
				if(previousLine < 0) {
					return null;
				}
				if(lines[previousLine].command==Command.ChoiceStart) {
					return lines[previousLine + 1+lastChoice].text;
				}
				return lines[previousLine].text;
			}

			/// <summary>
			/// Jumps to the skip label if one is set, otherwise runs the Dialog code until a choice without
			/// default option or the end of the dialog.
			/// </summary>
			internal void Skip() {
				if(skipLabel!=null) {
					currentLine = FindLabel(skipLabel);
					runGameUntil = 0;
					skipLabel = null;
					CloseCredits(false);
					ClearDialog();
					waitMode = WaitMode.None;
					if(currentLine >= 0) {
						AdvanceToNextDialogLine(-1, false);
					}
				} else {
					while(currentLine >= 0) {
						int choice = -1;
						if(lines[currentLine].command==Command.ChoiceStart) {
							// A ChoiceStart with no default stops the skip so the player must
							// choose.
							if(lines[currentLine].code.Length==0) {
								return;
							}
							choice = GetDefaultChoice();
						}
						runGameUntil = 0;
						AdvanceToNextDialogLine(choice, true);
						// Credits queued while skipping are discarded at once.
						freeCredits.Add(credits);
					}
					CStory.Game.amw = 1;
					runGameUntil = 0;
				}
			}

			internal int GetDefaultChoice() {
				// The script default is 1-based, clamped into range.
				return Mathf.Clamp(EvalInt(lines[currentLine].code) - 1, 0, choiceCount-1); // -1 because 1st is defined 0
			}

			internal bool IsRollingCredits() {
				return rollingCredits;
			}

			//! Move the credits
			/*! 
			 * In scrolling mode, the lines go up one screen height (768) in creditsSpeed seconds.
			 * In place mode, the lines are removed once their display time is over.
			 * \param deltaTime Time elapsed since last call
			 */
			internal void RollCredits(float deltaTime) {
				if(inCredits) {
					if(creditsMode == CreditsMode.Scrolling) {
						// In scrolling mode lines move one screen height (768) every creditsSpeed
						// seconds.
						float move = 768*deltaTime/creditsSpeed;
      	                CreditLine line = credits.A as CreditLine;
  		                while(line != null) {
							line.posY -= move;
							line = line.a as CreditLine;
						}
					} else if(!CGui.ats) {
						float elapsed = (float)(CStory.Game.ali - lastCreditTime);
						// In place lines stay 1s per extra line plus 2s plus the delay, e.g. 3
						// lines with delay 0 last 4s.
						float remaining = (credits.acv-1)*1f + 2f-elapsed + creditDelay;
						if(remaining < 0) {
							freeCredits.Add(credits);
						}
					}
				}
			}

			//! Gui Action for the Credits
			internal void GuiCredits() {
				if(inCredits && Event.current.type == EventType.Repaint) {
					CGui.ResetMatrix();

					if(creditsMode == CreditsMode.Scrolling) {
						CreditLine line = credits.A as CreditLine;
						CreditLine next;
						for(; line != null; line = next) {
							next = line.a as CreditLine;
							CGui.SetFontSize(line.size, global::b.p.b);
							CGui.Text(line.text, 512, line.posY, CGui.S.A, CGui.S.a, false, false);
							// Removed lines are returned to the pool, so 'next' is read before
							// drawing.
							if(CGui.avh.yMax <= 0f) { // Text is out of screen upwards
								credits.Remove(line);
								freeCredits.Add(line);
							}
						}
					} else {
						float y = 0f;
						// in place credits don't scroll and are centered on screen
						float elapsed = (float)(CStory.Game.ali - lastCreditTime);
						float remaining = (credits.acv-1)*1f + 2f-elapsed + creditDelay;
						// fade in and out
						if(remaining < 0) {
							freeCredits.Add(credits);
						}
						else if(elapsed < 0.5f) {
							GUI.color = CGui.GetColor(1, 1, 1, elapsed/0.5f);
						}
						else if(remaining < 0.75f) {
							GUI.color = CGui.GetColor(1, 1, 1, remaining/0.75f);
						}
						for(int pass = 0; pass < 2; ++pass) {
							if(pass == 1) {
								// The first pass measured the total height; the second centres the
								// block vertically.
								y = (768f-y)*0.5f;
							}

							CreditLine line = credits.A as CreditLine;
							while(line != null) {
								if(pass == 1) { // center text
									CGui.SetFontSize(line.size, global::b.p.b);
									CGui.Text(line.text, 512, y, CGui.S.A, CGui.S.A, false, false);
								} else if(line.a == null) break;
								y += line.GetBottom(false);
								line = line.a as CreditLine;
							}
						}

						GUI.color = Color.white;
					}
				}
			}

			internal void OnGui(Vector3 pos, float scale, float iconHalfWidth) {
				// area of dialog
				CGui.SetRelativeGuiMatrix(pos, scale);
				CGui.SetFontSize(DialogFontSize, global::b.p.b);
				float width = 512 - iconHalfWidth;
				float textWidth = width-PortraitSize-24;
				Rect box = new Rect(0, 0, width, 0);
				int clicked=-1;
				CGui.atj.wordWrap = true;
				CGui.atj.alignment = TextAnchor.MiddleLeft;
				CGui.atj.fontSize = CGui.ati.fontSize;

				bool click = (CInput.a && Event.current.type==EventType.Repaint);
				for(int pass = 0; pass < 2; ++pass) {
					// loop once for the current line, then once for the previous line

					string text = string.Empty;
					string name;
					if(pass > 0) {
						name = previousTalkerName;
					} else {
						name = talkerName;
					}
					if(pass==0 && choiceCount > 0) {
						bool measure;
						// Choice heights are measured once per choice set, since
						// AdvanceToNextDialogLine resets them.
						if(choiceHeights == null) {
							measure = true;
							choiceHeights = new float[choiceCount];
						} else {
							measure = false;
						}
						for(int i = 0; i < choiceCount; ++i) {
							if(i > 0) {
								box.height += 4;
							}
							//텍스트의 길이에 따라 창 크기가 번하므로, 스타일이 일정해도 연산 결과는 달라진다. 스타일이 바뀌지 않았다면 굳이 다시 연산하지 않는 게 좋다.
							if(measure) {
								choiceHeights[i] = CGui.GetVirtualH(CGui.atj, GetCurrentLine(i), textWidth);
							}
							box.height += choiceHeights[i];
						}
					} else {
						if(pass > 0) {
							text = GetPreviousLine();
							if(text == null) {
								// no previous line
								break;
							}
						} else {
							text = GetCurrentLine();
						}

						// first, calculate height of dialog content
						CGui.SetFontSize(DialogFontSize, name != null ? global::b.p.a : global::b.p.b);
						box.height = CGui.GetVirtualH(CGui.ati, text, textWidth);
					}

					// Minimum 104 holds the 96 portrait with margins; 16 adds the top and bottom
					// padding.
					box.height = Mathf.Max(box.height, 104)+16; //104 = 48*2+8 //16 = 8*2
					box.y -= box.height+8;
					CGui.Draw9Cell(box, CGui.atk);

					// draw portrait
					Texture2D icon = (pass>0 ? previousTalkerIcon : talkerIcon);
					if(icon != null) {
						Rect iconRect = new Rect(box.x+8, box.y+8, PortraitSize, PortraitSize);
						Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), icon, CGui.aub);
						if(name != null) {
							CGui.SetFontSize(12.75f, global::b.p.b);
							iconRect.y = iconRect.yMax;
							iconRect.height = 15;
							iconRect = CGui.AddBorder(iconRect, 7, 0, 0);
							CGui.Text(name, iconRect, true, CGui.S.A, CGui.S.A);
						}
					}
					CGui.SetFontSize(DialogFontSize, name != null ? global::b.p.a : global::b.p.b);

					if(pass == 0 && choiceCount > 0) {
						// choices
						Rect choiceRect = new Rect(box.x+16+PortraitSize, box.y+8, textWidth, box.height);
						for(int i = 0; i < choiceCount; ++i) {
							if(i > 0) {
								// space between choice
								choiceRect.y += 4;
							}
							choiceRect.height = choiceHeights[i];
							if(lines[currentLine + i + 1].command==Command.ChoiceInput) {
								// user text-input, add a box and an 'Ok' button
								Rect okRect = choiceRect;
								Rect inputRect = choiceRect;
								okRect.width = 60;
								okRect.x = choiceRect.xMax - okRect.width;
								inputRect.width -= okRect.width;
								lines[currentLine + i + 1].text = GUI.TextField(CGui.AutoGetLocal(inputRect), lines[currentLine + i + 1].text, 40);
								GUI.Button(CGui.AutoGetLocal(okRect), CMenuSys.GetText("Ok", true, 0));
								if(CGui.IsMouseIn(okRect) && click) {
									clicked = i;
								}
							} else {
								GUI.Button(CGui.AutoGetLocal(choiceRect), GetCurrentLine(i));
								if(CGui.IsMouseIn(choiceRect) && click) {
									clicked = i;
								}
							}
							choiceRect.y += choiceHeights[i];
						}
					} else {
						// dialog line
						Rect textRect = new Rect(box.x+16+PortraitSize, box.y+8, textWidth, box.height);
						GUI.Label(CGui.AutoGetLocal(textRect), text);
						if(choiceCount==0 && CGui.IsMouseIn(box) && click) {
							clicked = 0; // emulate a click, may be considered as a skip
						}
					}
					box.y -= 8;
				}

				CGui.atj.wordWrap = false;
				CGui.atj.alignment = TextAnchor.MiddleCenter;
				if(choiceCount == 0 || lines[currentLine].code.Length!=0) {
					// add a skip button at 5 px from the bottom
					Rect button = new Rect(0, 5, 75, 20);
					// Next and Skip buttons only appear when more lines follow; otherwise the last
					// line gets a close button.
					if(currentLine < lines.Length - 1 && lines[currentLine + 1].command != Command.End) { // if we didn't reach EOF
						GUI.Button(CGui.AutoGetLocal(button), CMenuSys.GetText("DialogNext", true, 0));
						button.x += button.width*1.1f;
						string skip = CMenuSys.GetText(skipText, true, 0);
						button.width = Mathf.Max(button.width, (skip.Length+2)*12f);
						GUI.Button(CGui.AutoGetLocal(button), skip);
						if(CGui.IsMouseIn(button) && click) {
							Skip();
							CInput.a = click = false;
						}
						button.x = 0;
					} else if(previousLine >= 0 || talkerName != null) {
					  	GUI.Button(CGui.AutoGetLocal(button), CMenuSys.GetText(global::c.b.c, 0));
					}

					if(clicked < 0 && currentLine >= 0) {
						// if the user clicked on the button, or on the screen when there's no choice, or right mouse
						if((click && (CGui.IsMouseIn(button) || (!CGui.IsMouseOnGui() && !CGui.atr && choiceCount==0)))
							|| (CInput.E && Event.current.type==EventType.Repaint)) {
							if(lines[currentLine].command==Command.ChoiceStart) {
								clicked = GetDefaultChoice();
							} else {
								clicked = 0;
							}
						}
					}
				}

				if(clicked >= 0) {
					AdvanceToNextDialogLine(clicked, false);
				}

				CGui.atj.fontSize = 0;
				CGui.SetFontSize(0, global::b.p.b);
			}

			internal void FadeScreen() {
				if(fadeMode==FadeMode.None) {
					return;
				}
				Rect screen = new Rect(CGui.aun - 5, -5, CGui.e-CGui.aun + 10, 778);
				CGui.ResetMatrix();
				if(fadeMode != FadeMode.Black) {
					fade = (float)(fadeEndTime - CStory.Game.ali)/fadeDuration;
					if(fadeMode==FadeMode.ToBlack) {
						fade = 1.0f - fade;
						// When the fade to black completes, it stays fully black until a FromBlack
						// fade.
						if(fade >= 1) {
							fade = 1;
							fadeMode = FadeMode.Black;
						}
					} else if(fade <= 0) {
						fade = 0;
						fadeMode = FadeMode.None;
					}
				} else {
					fade = 1;
				}
				GUI.color = CGui.GetColor(0, 0, 0, fade);
				CGui.DrawTexture(screen, CGui.GetTexture(CGui.q.aO, CGui.r.A));
				GUI.color = Color.white;
			}

            /// <summary>
            /// One line of the credits.
            /// </summary>
			private class CreditLine : CChainElement {
				internal float posY;
				internal float size;
				internal string text;
				internal bool isTitle;
				public CreditLine() {
				}
				internal float GetBottom(bool beforeTitle=false) {
					// Before a title the gap is a fixed 48; otherwise it scales with the line
					// size.
					float bottom = posY+size;
					if(beforeTitle){
						bottom += 48;
					} else {
						bottom += size*(isTitle?0.75f:0.5f);
					}
					return bottom;
				}
			}

			internal enum PlayerFlag {
				Female,
				Name,
				Race,
				Job,
				Icon,
				Count
			}

			private enum CreditsMode {
				Scrolling,
				InPlace
			}

			internal enum WaitMode {
				None,
				Credits,
				Game,
				GameContinue
			}

			private enum ToonSlot {
				First,
				Second,
				Third,
				Fourth
			}

			internal enum FadeMode {
				None,
				ToBlack,
				Black,
				FromBlack
			}
		} //end of Dialog

		internal enum Command {
			Label,
			Jump,
			JumpIf,
			JumpIfNot,
			ChoiceStart,
			Choice,
			ChoiceInput,
			ChoiceEnd,
			Look,
			SetValue,
			SetString,
			End,
			Text,
			RunGame,
			StartCredits,
			CloseCredits,
			PlayTrack,
			Title,  
			Detail,
			DetailL,
			TitleSize,
			WaitCreditsEnd,
			OpenMenu,
			OpenScene,
			Credits,
			IpDelay,
			SpawnMob,
			KillMob,
			PlaySound,
			OpenDialog,
			SpawnFx,
			FadeOutLights,
			Frost,
			CrSpeed,
			AmbienceChange,
			MouseLook,
			SkipCode,
			SkipLabel,
			GhostMode,
			SetPlayerIcon,
			SetPlayerName,
			SetPlayerFemale,
			GetPlayerNames,
			SetPlayerRace,
			SetPlayerJob,
			AutoSelectPlayerIcon,
			UpdateParty,
			ClearPlayerFlag,
			TeleportParty,
			Trigger,
			PartyCommand,
			CommandSpeedScale,
			SetCell,
			Exploring,
			WaitIf,
			Fade,
			SetLift,
			None
		}

		//*******************************************************************************
		/// <summary>
		///  One Line of Dialog Script.
		/// </summary>
		internal struct Line {
			internal Command command;
			internal string code;
			internal string text;
		}
	} //end of CStory
