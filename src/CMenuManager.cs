/*
 * Runs the game's menu screens as a stack of MenuEntry objects, each holding a parameterless draw
 * delegate that lays out one screen on a virtual 1024x768 canvas with immediate-mode GUI calls.
 * EnterMenu pushes an entry, MenuBack pops one, and MenuExit empties the stack and calls
 * MenuClosed to hand control back to the game. Render is called per GUI event; while it draws,
 * menu changes are held in PendingMenu and the click sound in PendingSound, and both are applied
 * after the draw loop. The draw methods edit game, input, audio and video settings directly, and
 * persist some of them through CGame.ajn. The class also lists and rewrites save headers, runs key
 * rebinding, drives a step-by-step character creation wizard and sends a registration request.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

/******************************************************************************
Gestion des menus
******************************************************************************/

internal class CMenuManager {

	/// <summary>
	/// XORed into a save header's detector int by UnLock; the mask's top bit is set, so each toggle
	/// flips the int's sign, and IsLocked treats a negative detector as locked.
	/// </summary>
	private const uint LockDetectorMask = 0x80001234;
	/// <summary>
	/// XORed into the chunk flags short in the same header rewrite, flipping its three lowest bits
	/// together with the detector.
	/// </summary>
	private const CGame.EChunk LockFlagsMask = (CGame.EChunk)7;
	/// <summary>
	/// Width in virtual 1024x768 units of the large buttons on the Main, Options, InGame and
	/// GameOver screens.
	/// </summary>
	private const float MainButtonWidth = 250;
	private const float MainButtonHeight = 60;
	/// <summary>
	/// First string of a save file; UnLock and IsLocked leave any file whose header differs
	/// untouched and report it unlocked.
	/// </summary>
	private const string SaveHeader = "DungeonBreaker1-c";

	/// <summary>
	/// Static, so every draw method and the static Button helpers reach the same game object; it
	/// must be assigned before the first Render.
	/// </summary>
	internal static CGame Game;
	/// <summary>
	/// Build date as yyyy-MM-dd text, shown by BuildInfo after the build number.
	/// </summary>
	internal string BuildDate;
	/// <summary>
	/// Open menus; its head element A is the most recent entry, which MenuBack removes and whose Id
	/// becomes CurrentMenu.
	/// </summary>
	private CChainList MenuStack;
	/// <summary>
	/// Indexed by the numeric value of c.c, so the order of entries built in the constructor is the
	/// menu id mapping.
	/// </summary>
	private MenuEntry[] Menus;
	/// <summary>
	/// First menu entered since the menus were last closed; c.c.l here means no menu context, which
	/// is what MenuClosed restores.
	/// </summary>
	internal c.c MenuContext = c.c.l;
	internal c.c CurrentMenu;
	/// <summary>
	/// Menu requested by EnterMenu during Render; c.c.l means nothing is pending. Only one slot
	/// exists, so a second request in the same pass replaces the first.
	/// </summary>
	private c.c PendingMenu = c.c.l;
	private GUIStyle MainBgStyle;
	private GUIStyle MiscBgStyle;
	/// <summary>
	/// True only while Render's draw loop runs; EnterMenu checks it so the stack is not changed
	/// while it is being walked.
	/// </summary>
	internal static bool IsRendering;
	/// <summary>
	/// Sound queued by Button on a click and played by PlaySound at the end of Render, so each
	/// click sound is issued once per pass.
	/// </summary>
	internal static string PendingSound;
	/// <summary>
	/// Last played menu sound and its time, used to drop repeats of the same sound within 0.05
	/// seconds.
	/// </summary>
	private static string LastSound = string.Empty;
	private static double LastSoundTime;
	/// <summary>
	/// Passed by ref to the quality ArrowButton; while its list is open, Video hides the sliders
	/// below it and skips saving video values.
	/// </summary>
	private bool QualityListOpen;
	/// <summary>
	/// Bottom edge of the current screen's background panel; each screen sets it after laying out
	/// its controls, and AddBg, called earlier in the draw, uses the value left from the previous
	/// pass.
	/// </summary>
	private float BgBottom;

	// Key binding
	private Vector2 KeyScroll;
	/// <summary>
	/// Which page of bindings BindKeys shows; its numeric value indexes BindModeNames.
	/// </summary>
	private KeyBindingMode BindMode;
	private string[] BindModeNames = { "KeyBase", "KeyAbilities", "KeyEditor" };
	/// <summary>
	/// Set while BindKeys waits for a key press for the primary column (BindingMain) or the
	/// alternate column (BindingAlt); at most one is set at a time in the shown code.
	/// </summary>
	private bool BindingMain;
	private bool BindingAlt;
	/// <summary>
	/// Row being rebound, stored as the key index into CInput.awr and CInput.aws.
	/// </summary>
	private b.t BindingKey;

	// Save / Load
	private string[] SaveNames;
	/// <summary>
	/// Display text for each list row, parallel to SaveNames, with the file's last write time
	/// appended.
	/// </summary>
	private string[] SaveLabels;
	private Vector2 SaveScroll;
	/// <summary>
	/// Number of valid rows in SaveNames; the arrays may be longer when saving since they are sized
	/// before filtering.
	/// </summary>
	private int NbSave;
	/// <summary>
	/// Row chosen on the save screen, or -1; on the save screen row 1 is the new-save name field
	/// and other rows ask for overwrite.
	/// </summary>
	private int SelectedSave;
	private string NewSaveName;
	/// <summary>
	/// Row counts at the end of the auto-save and quick-save groups in the load list, used to
	/// colour those rows; both stay 0 when listing for saving.
	/// </summary>
	private int AutoSaveEnd;
	private int QuickSaveEnd;
	/// <summary>
	/// Developer toggle on the load screen that loads only the party from the chosen save instead
	/// of the whole game.
	/// </summary>
	private bool ImportParty;
	/// <summary>
	/// One-shot request to give keyboard focus to the save name field on its next draw.
	/// </summary>
	private bool FocusSaveName;

	// Dungeon
	private Vector2 DungeonScroll;
	/// <summary>
	/// Index into CMapEditor.bkw; clamped to the list length before use in SelectionGrid.
	/// </summary>
	private int SelectedDungeon;
	/// <summary>
	/// Level count read from the selected dungeon's ini; -1 forces a fresh read on the next
	/// SelectDungeon pass.
	/// </summary>
	private int NbLevel = -1;

	// Party
	private static readonly string[] RoleNames = { "RoleTank", "RoleHealer", "RoleDps", "RoleDps" };
	/// <summary>
	/// Root class each party slot expects; members whose specialization root differs get a warning
	/// icon.
	/// </summary>
	private static readonly CClassDesc.x[] RoleClasses = { CClassDesc.x.A, CClassDesc.x.B, CClassDesc.x.a, CClassDesc.x.a };
	/// <summary>
	/// Party slot being filled by SelectCharacter and the character wizard; it indexes RoleNames
	/// and RoleClasses.
	/// </summary>
	private int SelectedRole;
	private Vector2 CharacterScroll;
	private bool ShowUserMembers;
	private bool ShowAllMembers;
	/// <summary>
	/// Row count for the SelectCharacter scroll area, cached by CalculateNbMatchingMember and
	/// refreshed whenever the slot, list or filter changes.
	/// </summary>
	private int NbMatchingMember;
	/// <summary>
	/// Current step of CreateCharacter; the wizard advances and rewinds it with ++ and --.
	/// </summary>
	private CreationPass CreationStep;
	/// <summary>
	/// Character being built by the wizard; it is kept between runs, so a new creation starts from
	/// the previous choices, and a copy of it is added to the user list at the end.
	/// </summary>
	private CCharacter NewCharacter = new CCharacter();
	/// <summary>
	/// Character targeted by a pending delete or name overwrite; the Name step clears it before
	/// searching, and the Voice step removes it from the user list.
	/// </summary>
	private CCharacter SelectedCharacter;
	private GUIStyle TextFieldStyle;
	private Vector2 CreationScroll;
	/// <summary>
	/// Voice row hovered on the previous pass, so a voice sample plays only when the hover moves to
	/// a new row.
	/// </summary>
	private int LastHoveredVoice = -1;

	// Confirm
	private string ConfirmText;
	private string ConfirmLabel;
	private string ConfirmTitle;
	/// <summary>
	/// Callback run by Confirm when the user accepts; null for plain warnings, which only offer a
	/// back button.
	/// </summary>
	private MenuAction ConfirmAction;
	private bool ConfirmIsWarning;

	// Register
	private string CustomerId = string.Empty;
	/// <summary>
	/// Time compared with Game.ali in Register to gate the periodic trial check.
	/// </summary>
	private double LastTrialCheck;
	/// <summary>
	/// True while RequestKey waits for the server, which replaces the Register form with a waiting
	/// message.
	/// </summary>
	private bool ContactingServer;
	/// <summary>
	/// Set after the customer id field has received focus once, so focus is not forced on every
	/// pass.
	/// </summary>
	private bool CustomerIdFocused;

	/// <summary>
	/// Language names found on disk, built lazily by the Language screen and then reused.
	/// </summary>
	private string[] LanguageNames;

	/// <summary>
	/// Builds the menu table and the build-date values; no menu is open until EnterMenu is called.
	/// </summary>
	internal CMenuManager() {

		// The delegate order below must follow the c.c numbering, because the loop after it stamps
		// each entry's Id with its index and EnterMenu looks entries up by that number.
		MenuStack = new CChainList();
		Menus = new MenuEntry[] {
			new MenuEntry(new MenuAction(Main)),
			new MenuEntry(new MenuAction(Options)),
			new MenuEntry(new MenuAction(InGame)),
			new MenuEntry(new MenuAction(Video)),
			new MenuEntry(new MenuAction(Controls)),
			new MenuEntry(new MenuAction(BindKeys)),
			new MenuEntry(new MenuAction(GameOptions)),
			new MenuEntry(new MenuAction(LoadGame)),
			new MenuEntry(new MenuAction(SaveGame)),
			new MenuEntry(new MenuAction(SelectDungeon)),
			new MenuEntry(new MenuAction(Interface)),
			new MenuEntry(new MenuAction(Audio)),
			new MenuEntry(new MenuAction(PartyCreation)),
			new MenuEntry(new MenuAction(SelectParty)),
			new MenuEntry(new MenuAction(SelectCharacter)),
			new MenuEntry(new MenuAction(CreateCharacter)),
			new MenuEntry(new MenuAction(Confirm)),
			new MenuEntry(new MenuAction(SelectDifficulty)),
			new MenuEntry(new MenuAction(GameOver)),
			new MenuEntry(new MenuAction(Register)),
			new MenuEntry(new MenuAction(NewVersion)),
			new MenuEntry(new MenuAction(Locked)),
			new MenuEntry(new MenuAction(Language))
		};

		// Gives each entry the id matching its array slot so MenuBack can restore CurrentMenu from
		// the stack head.
		for (int i = 0; i < Menus.Length; i++) {
			Menus[i].Id = (c.c)i;
		}

		// Compute build date
		DateTime Date = CTooFile.GetBuildDate();
		BuildDate = Date.ToString("yyyy-MM-dd");
		// Packs the build date into one integer of the form year*10000 + month*100 + day, so later
		// dates compare as larger numbers.
		CGameState.arx = Date.Year * 10000 + Date.Month * 100 + Date.Day;
	}

	/// <summary>
	/// Fetches the named GUIStyles from the skin; AddBg and the CGame background fields need them,
	/// so this must run before any menu draws.
	/// </summary>
	internal void InitGuiStyle(GUISkin Skin) {

		MainBgStyle = Skin.GetStyle("MainBg");
		MiscBgStyle = Skin.GetStyle("MiscBg");
		CGame.akk = Skin.GetStyle("SquareBg");
		CGame.akl = Skin.GetStyle("TalentTreeBg");
		CGame.akm = Skin.GetStyle("InventoryBg");
		CGame.akn = Skin.GetStyle("PortraitBg");
	}

	/// <summary>
	/// Finds a menu by comparing the name of each draw delegate's method, so "Options" finds the
	/// entry built from Options; the first match wins.
	/// </summary>
	internal c.c FindMenu(string Name, string Context = null) {

		for (int i = 0; i < Menus.Length; i++) {
			if (Menus[i].Draw.Method.Name == Name) {
				return (c.c)i;
			}
		}

		// An unknown name logs a warning, with Context appended when given, and falls back to
		// c.c.A.
		UnityEngine.Debug.LogWarning(CToo.AddContext(string.Format("Couldn't find menu '{0}'", Name), Context));
		return c.c.A;
	}

	/// <summary>
	/// Opens the first screen and runs the start-up checks; screens entered here are pushed after
	/// c.c.A, so they appear on top of it.
	/// </summary>
	internal void StartMainMenu() {

		// Show main menu
		EnterMenu(c.c.A);

		// Trial state is checked before the flags below are read.
		CToo.CheckTrial(false);

		// Check for new build
		CGame.Get().StartCoroutine(CToo.CheckNewBuild(CGame.CheckNewVersion ? CToo.a.A : CToo.a.b, null));

		if (CToo.cga) {
			// Shows a warning whose text key is produced by CToo.Reverse; this branch takes
			// precedence over opening c.c.j.
			WarningGT(CToo.Reverse("yeKdilavnI"), null);

		} else if (CToo.cfx) {
			// Opens the same menu that GameOptions' Register button opens.
			EnterMenu(c.c.j);
		}

		if (CToo.cfy) {
			// Locks every save file when CToo.cfy is set.
			UnLock(true);
		}
	}

	/// <summary>
	/// Rewrites the lock state in the header of every save so that each one ends locked when
	/// Locking is true and unlocked when false; files already in the wanted state are left alone.
	/// </summary>
	internal void UnLock(bool Locking = true) {

		// Walk all saves
		ListSaveGame(false);
		// NbSave and SaveNames come from the load listing just built, so only files that listing
		// selected are visited.
		for (int i = 0; i < NbSave; i++) {

			string Name = "Saves/" + CTooFile.PutExt(SaveNames[i], ".sav");
			string FullPath = CTooFile.GetBasePath() + Name;
			bool Changed = false;
			// The write time is captured before opening so it can be put back after the rewrite.
			DateTime Time = File.GetLastWriteTime(FullPath);

			CTooFile F = CTooFile.Open(Name, FileAccess.ReadWrite);
			string s = F.ReadString();
			if (s == SaveHeader) {
				CGame.EChunk Flags = (CGame.EChunk)F.ReadShort();
				int Detector = F.ReadInt();
				// A negative detector means locked; the header is changed only when that state
				// differs from the one requested. For example, Locking true with a positive
				// detector flips it negative.
				if ((Detector < 0) != Locking) {
					Flags ^= LockFlagsMask;
					Detector ^= unchecked((int)LockDetectorMask);
					// Steps back over the short and int just read, 2 + 4 = 6 bytes, so both are
					// overwritten in place.
					F.Seek(-6, SeekOrigin.Current);
					F.WriteShort((short)Flags);
					F.WriteInt(Detector);
					Changed = true;
				}
			}
			F.Close();
			if (Changed) {
				// Restores the old write time, because ListSaveGame orders saves by write time and
				// a rewrite would otherwise move the save to the top.
				File.SetLastWriteTime(CTooFile.GetBasePath() + Name, Time);
			}
		}
	}

	/// <summary>
	/// Reports whether a save is locked, and as a side effect rewrites the header of every save:
	/// all are unlocked when CToo.cgg is set, otherwise all are locked.
	/// </summary>
	internal bool IsLocked(string Name) {

		bool IsLocked = false;

		// Read file header.
		Name = "Saves/" + CTooFile.PutExt(Name, ".sav");
		// The name is given without folder or extension, e.g. "Quick" opens "Saves/Quick.sav".
		CTooFile F = CTooFile.Open(Name, FileAccess.Read);
		string s = F.ReadString();
		if (s == SaveHeader) {
			F.ReadShort();
			int Detector = F.ReadInt();
			IsLocked = Detector < 0;
			// The file is closed before UnLock runs, since UnLock reopens the same file for
			// writing.
			F.Close();
			if (IsLocked) {
				if (CToo.cgg) {
					UnLock(false);
					// With CToo.cgg set, the save counts as unlocked after the rewrite.
					IsLocked = false;
				} else {
					UnLock(true);
				}
			}
		} else {
			F.Close();
		}
		// A file whose header is not SaveHeader reports false.
		return IsLocked;
	}

	/// <summary>
	/// Pushes a menu and applies its entry actions; when called from inside a draw it only records
	/// the request, and Render applies it after the draw loop.
	/// </summary>
	internal void EnterMenu(c.c Menu) {

		if (IsRendering) {
			PendingMenu = Menu;
			return;
		}

		// Add menu
		MenuStack.Add(Menus[(int)Menu]);
		CurrentMenu = Menu;

		// Update context
		if (MenuContext == c.c.l) {
			// Only the first menu since the last close sets the context; nested menus keep it.
			MenuContext = Menu;
			CGui.ComputeContext();
		}

		// Custom action
		if (Menu == c.c.d || Menu == c.c.E) {
			// The save and load screens rebuild their file list on entry; c.c.E lists for saving,
			// which adds the QuickSave and NewSave rows.
			ListSaveGame(Menu == c.c.E);
		} else if (Menu == c.c.A) {
			CGameState.asa = false;
		}

		// Update music
		if (Menu == c.c.A) {
			CSoundEngine.PlayTrack("MainMenu", CSoundEngine.TRACK.MENU, false, true);
		}

		PlaySound("Enter");

		// Every menu entry frees the cursor; MenuClosed locks it again when needed.
		CGui.LockCursor(false);
	}

	/// <summary>
	/// Overload taking a text code; the string overload does the drawing.
	/// </summary>
	internal bool DefaultButton(c.b Code = c.b.D) {
		return DefaultButton(CMenuSys.GetText(Code));
	}

	/// <summary>
	/// Draws the bottom-left action button: 187.5x45 at x 15 and y 768 - 45 - 15 = 708.
	/// </summary>
	internal bool DefaultButton(string Str) {

		CGui.SetFontSize(15f, b.p.b);

		Rect C = new Rect(15, 0, 187.5f, 45);
		C.y = 768 - C.height - 15;

		return Button(C, Str, false);
	}

	/// <summary>
	/// Draws the bottom-right button at x 1024 - 187.5 - 15 = 821.5 and returns true when used;
	/// DoBack false lets the caller handle the step itself, as CreateCharacter does.
	/// </summary>
	internal bool BackButton(c.b Code = c.b.C, bool DoBack = true) {

		CGui.SetFontSize(15f, b.p.b);

		Rect Back = new Rect(0, 0, 187.5f, 45);
		Back.y = 768 - Back.height - 15;
		Back.x = 1024 - Back.width - 15;

		// Back
		if (Button(Back, Code) || UnityEngine.Event.current.type == EventType.Repaint && (MenuContext != c.c.A || MenuStack.Count > 1) && CInput.UseRightButtonUp()) {
			if (DoBack) {
				MenuBack();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pops the top menu; emptying the stack closes the menus, otherwise the new head becomes
	/// CurrentMenu. It acts immediately, even when called from a draw.
	/// </summary>
	internal void MenuBack() {

		if (MenuStack.A != null) {
			MenuStack.Remove(MenuStack.A);
		}
		if (MenuStack.Count == 0) {
			MenuClosed();
		} else {
			CurrentMenu = (MenuStack.A as MenuEntry).Id;
			PlaySound("Back");
		}
	}

	/// <summary>
	/// Pops every menu, then runs MenuClosed once.
	/// </summary>
	internal void MenuExit() {

		while (MenuStack.A != null) {
			MenuStack.Remove(MenuStack.A);
		}
		MenuClosed();
	}

	/// <summary>
	/// Returns control to the game after the last menu is gone: relocks the cursor when Game.aks
	/// and CGui.atf.acd are set, restores time scale and sound unless the game is in active pause,
	/// and resets the context.
	/// </summary>
	internal void MenuClosed() {

		if (Game.aks && CGui.atf.acd) {
			CGui.LockCursor(true);
		}

		if (!Game.ActivePaused()) {
			Time.timeScale = 1;
			CSoundEngine.Pause(false);
		}

		// Exit Menu
		Game.amw = 1;
		CInput.UsePressedDown();
		// c.c.l marks no menu, so the next EnterMenu sets a fresh context.
		MenuContext = CurrentMenu = c.c.l;
		CGui.ComputeContext();
		PlaySound("Close");
	}

	internal bool Active() {
		return MenuStack.A != null;
	}

	/// <summary>
	/// Draws the open menus for the current GUI event, then applies the deferred menu request and
	/// the queued sound.
	/// </summary>
	internal void Render() {

		if (!Active()) { return; }

		CGui.MouseIsOnGui(null);
		CGui.ResetMatrix();

		// Find top menu
		MenuEntry Menu = MenuStack.A as MenuEntry;
		// Starts from the stack head and follows each entry's a link while its Layer equals c.C.a;
		// in this file every entry's Layer is set to c.C.A in its constructor.
		while (Menu.Layer == c.C.a && Menu.a != null) {
			Menu = Menu.a as MenuEntry;
		}

		// Render all visible menu
		IsRendering = true;
		// Draws the chosen entry and each entry reached through A links, in that order.
		do {
			Menu.Draw();
			Menu = Menu.A as MenuEntry;
		} while (Menu != null);
		IsRendering = false;

		// The deferred request is applied only after IsRendering is cleared, so EnterMenu pushes
		// it now.
		if (PendingMenu != c.c.l) {
			EnterMenu(PendingMenu);
			PendingMenu = c.c.l;
		}

		PlaySound(null);
	}

	/// <summary>
	/// Plays a menu sound at once when named, or with null plays the queued PendingSound, but only
	/// during Repaint so it fires once per frame.
	/// </summary>
	private void PlaySound(string Sound = null) {

		if (Sound == null && UnityEngine.Event.current.type != EventType.Repaint) {
			return;
		}

		// Pending sound
		if (Sound == null) {
			Sound = PendingSound;
		}

		if (Sound != null) {
			// A different sound always plays; a repeat of the last one needs more than 0.05 s
			// since it started. For example, "Button" at 10.00 then at 10.03 is dropped, at 10.06
			// it plays.
			if (Sound != LastSound || Game.ali > LastSoundTime + 0.05f) {
				CSoundEngine.Play2D("Menu", Sound, null, 1f, false);
				LastSound = Sound;
				LastSoundTime = Game.ali;
			}
			// The queue is cleared even when the repeat was dropped.
			PendingSound = null;
		}
	}

	/// <summary>
	/// Options hub: five stacked buttons that open the sub-screens, plus a forum link and Back.
	/// </summary>
	private void Options() {

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 279;
		float Gap = 25;

		// Main Button
		Rect MainButton = new Rect(OffsetX - MainButtonWidth * 0.5f, OffsetY, MainButtonWidth, MainButtonHeight);
		// Each step down is the 25-unit gap plus the 60-unit button, i.e. 85 units, starting at y
		// 279.
		Gap += MainButton.height;

		Title("Options", c.b.Cn);
		AddBg(MainButton, true);

		// Button
		CGui.SetFontSize(15f, b.p.b);
		if (Button(MainButton, c.b.Cg)) {
			EnterMenu(c.c.b);
		}
		MainButton.y += Gap;
		if (Button(MainButton, c.b.CH)) {
			EnterMenu(c.c.C);
		}
		MainButton.y += Gap;
		if (ButtonGT(MainButton, "GameOptions")) {
			EnterMenu(c.c.D);
		}
		MainButton.y += Gap;
		if (ButtonGT(MainButton, "Interface")) {
			EnterMenu(c.c.F);
		}
		MainButton.y += Gap;
		if (ButtonGT(MainButton, "Audio")) {
			EnterMenu(c.c.f);
		}
		// The panel ends one button height below the last button's top, where BgBottom is taken.
		MainButton.y += MainButton.height;
		BgBottom = MainButton.y;
		if (DefaultButton("Forum")) {
			// Opens the forum page in the system browser.
			Application.OpenURL("http://www.gamestudio.example/Forum/forum41.php");
		}

		// Back button
		BackButton();
	}

	/// <summary>
	/// Difficulty and general options: a preset selector, manual sliders enabled only for the last
	/// (advanced) preset, toggles, and version-check and registration buttons.
	/// </summary>
	private void GameOptions() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 234;
		float Gap = 25;

		Rect MainButton = new Rect(OffsetX, OffsetY, 300, 45);
		MainButton.x -= MainButton.width * 0.5f;

		Title("GameOptions", c.b.Cn);
		AddBg(MainButton);

		// Difficulty

		Rect Gui = MainButton;
		int ShownDiff = Game.anc;
		// The last entry of Game.ane is the advanced preset; its label and description use the
		// next number, e.g. with four presets and anc 3 the keys are Difficulty04 and DescDiff04.
		bool AdvancedDiff = ShownDiff == Game.ane.Length - 1;
		if (AdvancedDiff) {
			++ShownDiff;
		}
		int NewDiff = CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("Difficulty", true) + ": " + CMenuSys.GetText("Difficulty" + ShownDiff.ToString("00"), true), Game.anc, 0, Game.ane.Length - 1, true, 2);
		if (CGui.IsMouseIn(MainButton)) {
			SetToolTip(CMenuSys.GetText("DescDiff" + ShownDiff.ToString("00"), true));
		}
		if (NewDiff != Game.anc) {
			Game.anc = NewDiff;
			// A preset with a negative value in Game.ane changes only the index and keeps the
			// current multiplier.
			if (Game.ane[NewDiff] >= 0) {
				Game.anb.A = Game.ane[NewDiff];
				Game.anb.aqi = true;
				Game.UpdateDifficulty();
			}
		}

		// Manual edits below are collected here and written back to Game.anb at the end, only when
		// IsSame reports a difference.
		CGame.CGeneralParams NewDiffInfo = Game.anb;

		// Manual Adjust
		MainButton.height = 25;
		MainButton.y = Gui.y;
		if (AdvancedDiff) {
			// The toggle shows the inverse of aqi, so ticking DiffAdvanced sets aqi false and
			// enables the sliders.
			NewDiffInfo.aqi = !CGui.ToggleGT(MainButton, !Game.anb.aqi, "DiffAdvanced");
			MainButton.y += MainButton.height + 5;
			if (!NewDiffInfo.aqi) {
				GUI.enabled = false;
			}
		} else {
			GUI.enabled = false;
		}

		// Difficulty

		MainButton.height = 45;
		Gui = MainButton;
		// The slider runs over 0..200 in hundredths, so step 150 gives a multiplier of 1.50.
		NewDiffInfo.A = 0.01f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("Difficulty", true) + ": " + string.Format("{0:0.00}", Game.anb.A), Mathf.RoundToInt(Game.anb.A * 100), 0, 200, true, 100);
		MainButton.y += MainButton.height + 5;
		// Enemy HP and damage stay disabled while aqi is true.
		GUI.enabled = !NewDiffInfo.aqi;

		// Enemy HP
		NewDiffInfo.a = 0.01f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("EnemyHP", true) + ": " + string.Format("{0:0.}%", NewDiffInfo.a * 100), Mathf.RoundToInt(Game.anb.a * 100), 25, 150, true, 125);

		MainButton.y += MainButton.height + 5;

		// Enemy Dps
		NewDiffInfo.B = 0.01f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("EnemyDps", true) + ": " + string.Format("{0:0.}%", NewDiffInfo.B * 100), Mathf.RoundToInt(Game.anb.B * 100), 25, 150, true, 125);

		GUI.enabled = true;
		MainButton.y += MainButton.height + Gap;

		// Analytics
		MainButton.height = 25;
		CGame.m_Analytics = CGui.ToggleGT(MainButton, CGame.m_Analytics, "Analytics");
		MainButton.y += MainButton.height;

		// AutoMapping
		bool AutoMapping = CGui.ToggleGT(MainButton, CGame.AutoMapping, "AutoMapping");
		if (AutoMapping != CGame.AutoMapping) {
			if (AutoMapping) {
				// Turning automapping on goes through a confirmation that calls SetAutoMapping;
				// turning it off applies at once.
				NeedConfirm(CMenuSys.GetText("ConfirmAutoMap", true), new MenuAction(SetAutoMapping), "Confirm", false, null);
			} else {
				CGame.AutoMapping = AutoMapping;
			}
		}
		MainButton.y += MainButton.height;

		if (CGame.AllowDev) {

			CGame.m_DevMode = CGui.Toggle(MainButton, CGame.m_DevMode, c.b.h);
			MainButton.y += MainButton.height;

			// Ghost Mode
			if (!Game.akq.IsDialogRunning() || !Game.akq.dialog.ghostModeSaved) {
				CGame.m_GhostMode = CGui.ToggleGT(MainButton, CGame.m_GhostMode, "GhostMode");
			} else {
				Game.akq.dialog.savedGhostMode = CGui.Toggle(MainButton, Game.akq.dialog.savedGhostMode, CMenuSys.GetText("GhostMode", true), null);
			}
			MainButton.y += MainButton.height;
		}

		if (!CToo.cfz) {
			CGame.CheckNewVersion = CGui.ToggleGT(MainButton, CGame.CheckNewVersion, "CheckNewVersion");
			MainButton.y += MainButton.height;

			MainButton.y += Gap;
			if (CToo.cgf) {
				// While CToo.cgf is set, a disabled waiting button replaces the check button.
				CGui.WaitingButton(MainButton);
			} else if (CGui.ButtonGT(MainButton, "CheckVersionNow")) {
				// Records the start time, which Register also uses to animate its waiting dots.
				CGui.avo = Game.ali;
				CGame.Get().StartCoroutine(CToo.CheckNewBuild(CToo.a.a, null));
			}
			MainButton.y += MainButton.height + Gap;
			if (CToo.cfx) {
				if (CGui.ButtonGT(MainButton, "Register")) {
					EnterMenu(c.c.j);
				}
			} else if (!CToo.cfz && CToo.b != null && CToo.b.Length > 0 && CGui.ButtonGT(MainButton, "RegisterInfo")) {
				Warning(string.Format(CMenuSys.GetText("RegInfo", true), CToo.b, CToo.c), "Info");
			}
		}

		// Value at the end
		BgBottom = MainButton.y + MainButton.height;

		// Default setup
		if (DefaultButton(c.b.D)) {
			NewDiffInfo.aqi = true;
			NewDiffInfo.A = 1;
			CGame.m_DevMode = false;
			CGame.m_GhostMode = false;
			CGame.CheckNewVersion = true;
		}

		// Back button
		BackButton();

		// Update if changed
		if (!NewDiffInfo.IsSame(ref Game.anb)) {
			Game.anb = NewDiffInfo;
			Game.UpdateDifficulty();
		}
	}

	private void SetAutoMapping() {
		CGame.AutoMapping = true;
	}

	/// <summary>
	/// Draws the panel from the top of Butt down to BgBottom, widened by a 50-unit border, during
	/// Repaint only; BgBottom is the value from the previous pass since screens set it after
	/// calling this.
	/// </summary>
	private void AddBg(Rect Butt, bool MainBg = false) {
		// Add Bg
		if (UnityEngine.Event.current.type == EventType.Repaint) {
			Rect BgRect = new Rect(Butt.x, Butt.y, Butt.width, (BgBottom - Butt.y));
			Rect BgRectWithBorder = CGui.AddBorder(BgRect, 50f, 0f, 0f);
			CGui.Draw9Cell(BgRectWithBorder, MainBg ? MainBgStyle : MiscBgStyle);
		}
	}

	/// <summary>
	/// Video settings: display mode, quality level, gamma-related sliders stored in the Video ini
	/// section, effect toggles and motion blur, with changes applied live.
	/// </summary>
	private void Video() {

		// View distance slider bounds in world units; the default is also the maximum, so the
		// range is 10..30.
		const float MaxDistMin = 10;
		const float MaxDistDef = 30;

		Rect Gui;

		Rect Line1 = new Rect(1024 * 0.5f - 112.5f, 234, 225, 30);

		Title(null, c.b.Cg, 80);

		// Display properties
		CTooIni.Section Video = CGame.ajn.FindSection("Video", true, false);

		// Bg
		AddBg(Line1);

		// Display Mode
		if (Button(Line1, Screen.fullScreen ? c.b.g : c.b.H)) {
			Screen.fullScreen = !Screen.fullScreen;
		}
		Line1.y += Line1.height + 15;

		// Video quality
		Gui = Line1;
		string[] QualityNames = QualitySettings.names;
		int Index = QualitySettings.GetQualityLevel();
		// The quality key is "Qu" plus Unity's level name; the list can open in place and sets
		// QualityListOpen.
		int NewQuality = CGui.ArrowButton(CMenuSys.GetText("VideoQuality", true) + ": " + CMenuSys.GetText("Qu" + QualityNames[Index], true), ref Gui, Index, 0, QualityNames.Length - 1, 25f, false, 0, QualityNames, ref QualityListOpen);
		if (NewQuality != Index) {
			QualitySettings.SetQualityLevel(NewQuality, true);
		}

		// Gamma & ...
		float OldGamma = Video.GetFloat("Gamma", 1);
		float OldBrightness = Video.GetFloat("Brightness", 1);
		float OldContrast = Video.GetFloat("Contrast", 1);
		float OldAmbient = Video.GetFloat("Ambient", 1);
		float Gamma, Brightness, Contrast, Ambient;
		// While the quality list is open the sliders are hidden and the values set to 0, which is
		// harmless because saving is skipped in that state.
		if (!QualityListOpen) {

			Line1.y += 35;
			Gui = Line1;
			if (CGui.IsMouseIn(Gui) && CGui.atg.ate) {
				SetToolTip(CMenuSys.GetText("TipGamma", true));
			}
			// Gamma in hundredths over 0..200, so step 120 means 1.20.
			Gamma = 0.01f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText(c.b.CI) + ": " + string.Format("{0:0.00}", OldGamma), Mathf.RoundToInt(OldGamma * 100), 0, 200, true, 100);
			if (CGui.IsMouseIn(Gui) && CGui.atg.ate) {
				SetToolTip(CMenuSys.GetText("TipGamma", true));
			}
			Ambient = 0.01f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText(c.b.Ci) + ": " + string.Format("{0:0.00}", OldAmbient), Mathf.RoundToInt(OldAmbient * 100), 0, 200, true, 100);

			// Brightness and contrast have no controls here; they keep their stored values so the
			// shared update writes them unchanged.
			Brightness = OldBrightness;
			Contrast = OldContrast;
			Game.SetMaxDist(CGui.ArrowBarButton(ref Gui, CMenuSys.GetText(c.b.Ck) + ": " + string.Format("{0:0.}", Mathf.RoundToInt(Game.ana)) + CMenuSys.GetText(c.b.av), Mathf.RoundToInt(Game.ana), (int)MaxDistMin, (int)MaxDistDef, true, (int)MaxDistDef));

		} else {
			Gamma = Brightness = Contrast = Ambient = 0;
		}

		// Restore gui
		Line1.y = Gui.y;
		Line1.height = 25;

		// V-Sync
		QualitySettings.vSyncCount = CGui.Toggle(Line1, QualitySettings.vSyncCount != 0, c.b.CK) ? 1 : 0;
		Line1.y += Line1.height + 10;

		// Deferred
		bool OldDeferred = Game.ald.actualRenderingPath == RenderingPath.DeferredLighting;
		// The deferred toggle is usable only when Game.m_Deferred allows it.
		GUI.enabled = Game.m_Deferred;
		bool NewDeferred = CGui.ToggleGT(Line1, OldDeferred, "Deferred");
		if (NewDeferred != OldDeferred) {
			// Switching the path also switches ambient occlusion to match the path the camera
			// actually uses.
			Game.ald.renderingPath = NewDeferred ? RenderingPath.DeferredLighting : RenderingPath.Forward;
			if (Game.ann != null)
				Game.ann.enabled = Game.ald.actualRenderingPath == RenderingPath.DeferredLighting;
		}
		// Ambient Occlusion
		if (Game.ann != null) {
			Line1.y += Line1.height + 10;
			// Ambient occlusion and FSAA can be enabled only on the deferred path and when their
			// effect reports support.
			GUI.enabled = Game.ann.isSupported && Game.ald.actualRenderingPath == RenderingPath.DeferredLighting;
			Game.ann.enabled = CGui.Toggle(Line1, Game.ann.enabled, c.b.CL);
		}
		// Bloom
		if (Game.anp != null) {
			Line1.y += Line1.height + 10;
			GUI.enabled = Game.anp.cvg;
			Game.anp.enabled = CGui.Toggle(Line1, Game.anp.enabled, c.b.Cl);
		}
		// Fsaa
		if (Game.ano != null) {
			Line1.y += Line1.height + 10;
			GUI.enabled = Game.ano.isSupported && Game.ald.actualRenderingPath == RenderingPath.DeferredLighting;
			Game.ano.enabled = CGui.ToggleGT(Line1, Game.ano.enabled, "Fsaa");
		}

		// Motion blur
		if (Game.anr != null) {
			Line1.y += Line1.height + 10;
			Gui.y = Line1.y;
			GUI.enabled = Game.anr.e;
			// Motion blur is edited in half steps: Game.ans 1.5 gives step 3 and the label 15%;
			// the bar's range 0..20 covers Game.ans 0..10, and a step of 0 turns the effect off.
			int BlurStep = Mathf.RoundToInt(Game.ans * 2);
			Game.ans = CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("MotionBlur", true) + ": " + string.Format("{0:0.}", Mathf.RoundToInt(Game.ans * 10)) + "%", BlurStep, 0, 20, true, BlurStep != 3 ? 3 : 0) * 0.5f;
			Game.anr.MotionScale = Game.ans;
			Game.anr.enabled = Game.ans > 0;
			Line1.y = Gui.y;
		}
		GUI.enabled = true;

		// FPS
		CGui.Text(CMenuSys.GetText("FramePerSecond", true) + ": " + CGame.akd.Get().ToString("f1"), Line1, true, CGui.S.a, CGui.S.A, (GUIStyle)null, 5f);

		if (!QualityListOpen) {
			// The panel bottom is kept frozen while the quality list is open so the background
			// does not jump.
			BgBottom = Line1.y;
		}

		// Defaut
		if (DefaultButton()) {
			float ff = 1;
			Gamma = Brightness = Contrast = Ambient = ff;
			QualitySettings.vSyncCount = 1;
			Game.SetMaxDist(MaxDistDef);
			if (Game.ann != null)
				Game.ann.enabled = true;
			if (Game.anp != null)
				Game.anp.enabled = true;
			if (Game.ano != null)
				Game.ano.enabled = false;
			Game.ans = 1.5f;
		}

		// Back button
		BackButton();

		// Update
		if (!QualityListOpen) {
			// Saves only when some value moved by at least half a slider step of 0.01, e.g. gamma
			// 1.00 to 1.01 writes all four and reapplies them to the cameras and fog.
			if (Mathf.Abs(Gamma - OldGamma) >= 0.005f || Mathf.Abs(Brightness - OldBrightness) >= 0.005f ||
				Mathf.Abs(Contrast - OldContrast) >= 0.005f || Mathf.Abs(Ambient - OldAmbient) >= 0.005f) {

				Video.SetValue("Gamma", (double)Gamma, CGame.ajn);
				Video.SetValue("Brightness", (double)Brightness, CGame.ajn);
				Video.SetValue("Contrast", (double)Contrast, CGame.ajn);
				Video.SetValue("Ambient", (double)Ambient, CGame.ajn);
				if (CGui.atf != null) {
					CGui.atf.SetGamma(Gamma, Brightness, Contrast, Ambient);
				}
				Game.SetFog();

				if (Game.amu != null && Game.amu.EditorCCamera != null) {
					Game.amu.EditorCCamera.SetGamma(Gamma, Brightness, Contrast, Ambient);
				}
			}
		}
	}

	/// <summary>
	/// Input settings: mouse sensitivities, view bobbing, command buffering, a developer mouse
	/// smoothing slider, mouse toggles and a link to key binding.
	/// </summary>
	private void Controls() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 234;

		Rect Line1 = new Rect(OffsetX - 100, OffsetY, 200, 45);

		Rect Gui = Line1;

		Title(null, c.b.CH, 80);

		Gui.width *= 1.25f;
		Gui.x = Line1.center.x - (Gui.width * 0.5f);

		AddBg(Gui);

		// Sensitivity
		CInput.awt = 0.1f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText(c.b.CM) + ": " + string.Format("{0:0.0}", CInput.awt), Mathf.RoundToInt(CInput.awt * 10), 1, 30, true, 10);

		CInput.awu = 0.1f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText(c.b.Cm) + ": " + string.Format("{0:0.0}", CInput.awu), Mathf.RoundToInt(CInput.awu * 10), 1, 30, true, 10);

		int ViewBobbing = Mathf.RoundToInt(CGame.m_Bobbing * 10);
		// Bobbing in tenths over 0..20, labelled as a percentage: m_Bobbing 1 gives step 10 and
		// "100%".
		CGame.m_Bobbing = 0.1f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("ViewBobbing", true) + ": " + Mathf.RoundToInt(CGame.m_Bobbing * 100).ToString() + "%", ViewBobbing, 0, 20, true, ViewBobbing == 10 ? 0 : 10);
		CParty Party = CGame.Get().ako;
		// Three buffering modes, 0..2, whose label key is CmdBuffering plus the two-digit mode
		// number.
		Party.CommandBufferingMode = (CParty.BufferingMode)CGui.ArrowButton(CMenuSys.GetText("CmdBuffering", true) + ": " + CMenuSys.GetText(string.Format("CmdBuffering{0:00}", (int)Party.CommandBufferingMode), true), Gui, (int)Party.CommandBufferingMode, 0, 2, true, 1);

		// Mouse Smooth
		Gui.y += 25;
		if (CGame.AllowDev) {
			int SmoothMouse = Mathf.RoundToInt(CGame.ajz * 20);
			// Smoothing in twentieths over 0..19, i.e. 0 to 0.95; ajz 0.5 gives step 10 and "50%".
			CGame.ajz = 0.05f * CGui.ArrowBarButton(ref Gui, CMenuSys.GetText("SmoothMouse", true) + ": " + Mathf.RoundToInt(CGame.ajz * 100).ToString() + "%", SmoothMouse, 0, 19, true, SmoothMouse == 10 ? 0 : 10);
			if (CGame.ajz > 0) {
				// With smoothing on, Game.aog is set from Game.als as Euler angles.
				Game.aog = Quaternion.Euler(Game.als);
			}
		}

		// Mouse Center
		Gui.y += 5;
		Gui.height *= 0.5f;
		// The stored value has two states; B.A.B means ticked.
		CGame.m_AutoCenterMouse = CGui.ToggleGT(Gui, CGame.m_AutoCenterMouse == B.A.B, "AutoCenterMouse") ? B.A.B : B.A.A;
		Gui.y += 25;

		// Invert Mouse
		CInput.d = CGui.ToggleGT(Gui, CInput.d, "InvertMouseY");
		Gui.y += 30;

		// Key binding
		Line1.y = Gui.y;
		Line1.height *= 0.5f;
		Line1.y += Line1.height + 5;
		if (CGui.ButtonGT(Line1, "BindKeys")) {
			EnterMenu(c.c.c);
		}
		Line1.y += Line1.height + 5;

		BgBottom = Line1.y;

		// Defaut
		if (DefaultButton()) {
			CInput.awt = CInput.awu = 1;
			CInput.d = false;
			Party.CommandBufferingMode = CParty.BufferingMode.Timed;
			CGame.m_Bobbing = 1;
			CGame.ajz = 0;
		}

		// Back button
		BackButton();
	}

	/// <summary>
	/// Leaves binding mode; the pressed key, if any, has already been stored.
	/// </summary>
	private void StopBinding() {
		BindingMain = BindingAlt = false;
	}

	/// <summary>
	/// Key rebinding table: a header row, a scrolling list of functions with primary and alternate
	/// key cells, page buttons, default reset and back.
	/// </summary>
	private void BindKeys() {

		// Ability keys begin at index 28 and come in groups of ten per party member.
		const int FirstAbilityKey = 28;
		const int AbilitiesPerToon = 10;

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 159;

		Rect Line1 = new Rect(OffsetX - 275, OffsetY, 550, 33);

		Title("BindKeys", c.b.Cn);

		float GapV = Line1.height + 5;
		b.t FirstKey;
		int NbKey = GetNbKey(BindMode, out FirstKey);
		Rect GuiScroolView = Line1;
		Rect GuiSet = Line1;
		// The scroll frame is 14 rows high; the header row is removed from it below, leaving 13
		// visible rows.
		GuiScroolView.height = GapV * 14 - 5;
		GuiScroolView.width += CGui.GetVirtualW(18f);
		GuiSet.height = GapV * NbKey - 5;

		Rect BgRectWithBorder = CGui.AddBorder(GuiScroolView, 25f, 0f, 0f);
		CGui.Draw9Cell(BgRectWithBorder, MiscBgStyle);

		Rect LineA = Line1;
		Rect LineB = Line1;
		Rect LineC = Line1;
		// Columns split 40/30/30 percent with 5-unit gaps.
		LineA.width = LineA.width * 0.4f - 5;
		LineB.x = LineA.xMax + 5;
		LineB.width = LineB.width * 0.3f - 2.5f;
		LineC.x = LineB.xMax + 5;
		LineC.width = LineC.width * 0.3f - 2.5f;

		GUI.Box(CGui.AutoGetLocal(LineA), string.Empty);
		CGui.Text(CMenuSys.GetText("BindFunction", true), LineA, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
		GUI.Box(CGui.AutoGetLocal(LineB), string.Empty);
		CGui.Text(CMenuSys.GetText("BindKey", true), LineB, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
		GUI.Box(CGui.AutoGetLocal(LineC), string.Empty);
		CGui.Text(CMenuSys.GetText("BindAltKey", true), LineC, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);

		GuiScroolView.y += GapV;
		GuiScroolView.height -= GapV;
		GuiSet.y += GapV;
		bool IsMouseIn = CGui.IsMouseIn(GuiScroolView);
		// While waiting for a key, every control is disabled except the cell being bound, which
		// the loop enables just for itself.
		GUI.enabled = !BindingMain && !BindingAlt;
		KeyScroll = CGui.BeginScrollView(GuiScroolView, KeyScroll, GuiSet);
		if (UnityEngine.Event.current.type == EventType.Repaint) {
			if (BindingMain || BindingAlt) {
				// A right-button release during Repaint cancels binding; otherwise a tooltip
				// explains how to bind.
				if (CInput.UseRightButtonUp()) {
					StopBinding();
				} else {
					SetToolTip(CMenuSys.GetText("TipKeyBinding", true));
				}
			}
		}
		Color MouseOverColor = CGui.GetColor(1f, 0.15f, 0.05f, 1);
		for (int i = 0; i < NbKey; i++) {

			Line1.y += GapV;
			LineA.y += GapV;
			LineB.y += GapV;
			LineC.y += GapV;
			int k = (int)FirstKey + i;

			bool IsMouseInKeyName = CGui.IsMouseIn(Line1);

			// Readable Key name
			string KeyName;
			// Ability rows get a generated name: k 41 gives 41 - 28 = 13, so the first number is 1
			// + 13 / 10 = 2 and the second 1 + 13 % 10 = 4.
			if (k >= FirstAbilityKey && k < FirstAbilityKey + Game.ako.bvt.Length * AbilitiesPerToon) {
				int AbiId = 1 + (k - FirstAbilityKey) / AbilitiesPerToon;
				int RankId = 1 + (k - FirstAbilityKey) % AbilitiesPerToon;
				KeyName = string.Format(CMenuSys.GetText("KeyToonAbility", true), AbiId, RankId);
			} else {
				KeyName = CMenuSys.GetText("Key" + CInput.awm[k], true);
			}

			GUI.Box(CGui.AutoGetLocal(LineA), string.Empty);
			if (IsMouseInKeyName) {
				GUI.contentColor = MouseOverColor;
			}
			CGui.Text(KeyName, LineA, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
			if (UnityEngine.Event.current.type == EventType.Repaint && CGui.IsMouseIn(LineA) && IsMouseIn) {
				SetToolTip(CMenuSys.GetText("DescKey" + CInput.awm[k], false));
			}

			for (int j = 0; j < 2; j++) {
				// j 0 uses the primary table CInput.awr, j 1 the alternate table CInput.aws.
				CInput.u[] Control = j == 1 ? CInput.aws : CInput.awr;
				bool IsBinding = j == 1 ? BindingAlt : BindingMain;
				Rect Ga = j == 1 ? LineC : LineB;
				string KeyStr;
				if (IsBinding && k == (int)BindingKey) {
					GUI.enabled = true;
					// The cell being bound polls for the new key and shows a placeholder.
					KeyStr = GetBindingDesc();
				} else {
					KeyStr = Control[k].GetName();
				}
				// Clicking a cell starts binding that row in its column.
				if (CGui.Button(Ga, KeyStr)) {
					if (j == 0) {
						BindingMain = true;
					} else {
						BindingAlt = true;
					}
					BindingKey = (b.t)k;
				}
				if (!BindingMain && !BindingAlt && UnityEngine.Event.current.type == EventType.Repaint && CGui.IsMouseIn(Ga) && IsMouseIn) {
					SetToolTip(CMenuSys.GetText("TipKeyBind", true));
					// With no binding active, right-clicking a cell clears that binding.
					if (CInput.UseRightButtonUp()) {
						Control[k].A = KeyCode.None;
					}
				}
				if (IsBinding && k == (int)BindingKey) {
					GUI.enabled = false;
				}
			}
			if (IsMouseInKeyName) {
				GUI.contentColor = Color.white;
			}
		}
		CGui.EndScrollView();

		// Set
		Line1.width = Line1.width * 0.3f;
		Line1.x = OffsetX - Line1.width * 1.5f - 5;
		Line1.y = GuiScroolView.yMax + GapV * 0.75f;
		for (int i = 0; i < BindModeNames.Length; i++) {
			GUI.enabled = i != (int)BindMode;
			if (CGui.ButtonGT(Line1, BindModeNames[i])) {
				StopBinding();
				BindMode = (KeyBindingMode)i;
			}
			Line1.x += Line1.width + 5;
		}
		GUI.enabled = true;

		if (DefaultButton()) {
			StopBinding();
			NeedConfirm(CMenuSys.GetText("ConfirmDefKEys", true), new MenuAction(DefaultKeyBinding), "Confirm", false, null);
		}

		// Back button
		if (BackButton()) {
			StopBinding();
		}
	}

	/// <summary>
	/// Called while drawing the cell being bound: when Game.aky holds a key other than None or the
	/// left or right mouse button, it is stored and binding stops; it always returns the
	/// placeholder text.
	/// </summary>
	private string GetBindingDesc() {

		KeyCode NewKey = Game.aky;
		if (NewKey != KeyCode.None && NewKey != KeyCode.Mouse0 && NewKey != KeyCode.Mouse1) {
			// The first three rows (index 0..2) accept a modifier key on its own and store no
			// modifier; other rows ignore a lone modifier and store the held modifiers CInput.awv
			// with the key.
			if ((int)BindingKey <= 2 || !CInput.IsModifier(NewKey)) {
				CInput.u[] AdjustedKeys = BindingAlt ? CInput.aws : CInput.awr;
				int NewModifier = (int)BindingKey > 2 ? CInput.awv : 0;

				// Any other binding already using this key and modifier first swaps entries with
				// the rebound one, so that slot receives the previous key of the rebound row.
				SwapKey(ref AdjustedKeys[(int)BindingKey], NewKey, NewModifier);
				AdjustedKeys[(int)BindingKey].A = NewKey;
				AdjustedKeys[(int)BindingKey].awy = NewModifier;
				StopBinding();
			}
		}

		if ((int)BindingKey <= 2) {
			return "???";
		} else {
			return CInput.AddModifierDesc("???", CInput.awv);
		}
	}

	/// <summary>
	/// Searches the primary table and then the alternate table for the first entry with the same
	/// key and modifier, and swaps it with Key; only the first match is swapped.
	/// </summary>
	private void SwapKey(ref CInput.u Key, KeyCode Code, int Modifier) {

		// Check if another key has it
		b.t MinKey, MaxKey;
		GetSwapMinMax(BindMode, out MinKey, out MaxKey);
		for (int i = 0; i < 2; i++) {
			CInput.u[] AdjustedKeys = (i > 0) ? CInput.aws : CInput.awr;
			for (int j = 0; j < 2; j++) {
				for (int k = (int)MinKey; k < (int)MaxKey; k++) {
					if (AdjustedKeys[k].A == Code && AdjustedKeys[k].awy == Modifier) {
						CToo.Swap<CInput.u>(ref AdjustedKeys[k], ref Key);
						return;
					}
				}
				// Ranges starting below index 2 are searched once; otherwise the range A..b is
				// searched as well.
				if ((int)MinKey < 2) {
					break;
				}
				MinKey = b.t.A;
				MaxKey = b.t.b;
			}
		}
	}

	private void DefaultKeyBinding() {
		CInput.InitKeys(null);
	}

	/// <summary>
	/// Conflict range for a page; Base and Abilities share A..aI so a key cannot be used on both
	/// pages, while Editor uses aI..au. The upper bound is exclusive.
	/// </summary>
	private void GetSwapMinMax(KeyBindingMode Mode, out b.t FirstKey, out b.t LastKey) {
		switch (Mode) {
			default:
			case KeyBindingMode.Base:
			case KeyBindingMode.Abilities:
				FirstKey = b.t.A;
				LastKey = b.t.aI;
				return;
			case KeyBindingMode.Editor:
				FirstKey = b.t.aI;
				LastKey = b.t.au;
				return;
		}
	}

	/// <summary>
	/// Returns the first key and row count of a page: 27 rows for Base, and for the others the
	/// count up to 68 or 93 minus the first key's index.
	/// </summary>
	private int GetNbKey(KeyBindingMode Mode, out b.t FirstKey) {
		switch (Mode) {
			default:
			case KeyBindingMode.Base:
				FirstKey = b.t.A;
				return 27;
			case KeyBindingMode.Abilities:
				FirstKey = b.t.n;
				return 68 - (int)FirstKey;
			case KeyBindingMode.Editor:
				FirstKey = b.t.aI;
				return 93 - (int)FirstKey;
		}
	}

	/// <summary>
	/// Draws a 40-size bold title centred at x 512; Name is a text key, otherwise Code is used.
	/// Font size 0 restores the default afterwards.
	/// </summary>
	internal void Title(string Name, c.b Code = c.b.Cn, float y = 80) {
		CGui.SetFontSize(40f, b.p.b);
		CGui.Text(CGui.Bold(Name != null ? CMenuSys.GetText(Name, true) : CMenuSys.GetText(Code)), 512f, y, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
		CGui.SetFontSize(0f, b.p.b);
	}

	internal bool Button(Rect Butt, c.b Code) {
		return Button(Butt, CMenuSys.GetText(Code), false);
	}

	private static bool ButtonGT(Rect Butt, string Str) {
		return Button(Butt, CMenuSys.GetText(Str, true), false);
	}

	/// <summary>
	/// Draws a textured button and reports a click on mouse release over it; the texture depends on
	/// shape, e.g. 450x40 (ratio 11.25) uses a wide texture, chosen by width above 300, while
	/// 250x60 (ratio about 4.2) uses aP.
	/// </summary>
	private static bool Button(Rect Butt, string Str, bool Shadow = false) {
		bool IsMouseIn = CGui.IsMouseIn(Butt);
		// Hover shows one state, hover with CInput.B set another.
		CGui.r State = IsMouseIn ? (CInput.B ? CGui.r.B : CGui.r.a) : CGui.r.A;
		CGui.q Index;
		if (Butt.width / Butt.height > 6) {
			Index = CGui.GetH(Butt.width) > 300 ? CGui.q.ap : CGui.q.aQ;
		} else {
			Index = CGui.q.aP;
		}
		CGui.DrawTexture(Butt, Index, State);
		CGui.Text(Str, Butt, Shadow, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);

		bool ButtClicked = IsMouseIn && UnityEngine.Event.current.type == EventType.MouseUp;
		if (ButtClicked) {
			// The click sound is queued and played by Render's final PlaySound.
			PendingSound = "Button";
		}
		return ButtClicked;
	}

	/// <summary>
	/// Shows the animated waiting dots on a disabled button and re-enables the GUI afterwards.
	/// </summary>
	internal static void WaitingButton(Rect Butt) {
		GUI.enabled = false;
		Button(Butt, CGui.GetWaitingDot(), false);
		GUI.enabled = true;
	}

	/// <summary>
	/// Root screen: logo, start, resume, load, dungeon select, editor, options, credits and exit,
	/// plus the build line.
	/// </summary>
	private void Main() {

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 279;

		// graph
		Rect EnemyIcon = new Rect(OffsetX, 5, 500, 0);
		EnemyIcon.x -= EnemyIcon.width * 0.5f;
		// The logo keeps a fixed aspect ratio: a 500-wide logo is 225.5 high.
		EnemyIcon.height = EnemyIcon.width * 0.451f;
		CGui.DrawTexture(EnemyIcon, CGui.GetTexture(CGui.q.an, CGui.r.A));

		CGui.SetFontSize(15f, b.p.b);
		Rect MainButton = new Rect(OffsetX - MainButtonWidth * 0.5f, OffsetY, MainButtonWidth, MainButtonHeight);
		bool ShowDungeon = CGame.AllowDev || CGame.m_NbPlayableDungeons > 1;
		if (!ShowDungeon) {
			// Without the dungeon button the column moves down half a button so it stays balanced.
			MainButton.y += MainButton.height * 0.5f;
		}
		AddBg(MainButton, true);

		// Start button
		if (Button(MainButton, c.b.f)) {
			EnterMenu(c.c.i);
		}
		MainButton.y += MainButton.height + 5;

		// Resume Game
		if (CGame.ajn.GetString("Game", "LastSave", (string)null) != null && ButtonGT(MainButton, "ResumeGame")) {
			MenuExit();
			CGameState.m_SaveName = CGame.ajn.GetString("Game", "LastSave", null);
			Application.LoadLevel("Game");
		}
		MainButton.y += MainButton.height + 5;

		// Load button
		if (ButtonGT(MainButton, "LoadGame")) {
			EnterMenu(c.c.d);
		}
		MainButton.y += MainButton.height + 5;

		// Dungeon test
		if (ShowDungeon) {
			if (ButtonGT(MainButton, "SelectDungeon")) {
				// Rescans the dungeon folder so the list and the playable count are current.
				CMapEditor.FindAllDungeon(out CGame.m_NbPlayableDungeons);
				EnterMenu(c.c.e);
			}
			MainButton.y += MainButton.height;
		}

		// Editor
		MainButton.y += MainButton.height * 0.5f;
		if (Button(MainButton, c.b.G)) {
			Application.LoadLevel("MapEditor");
			// Pops the root screen after requesting the editor scene load.
			MenuBack();
		}
		MainButton.y += MainButton.height * 1.5f;

		// Option Button
		if (ButtonGT(MainButton, "Options")) {
			EnterMenu(c.c.a);
		}
		MainButton.y += MainButton.height;
		BgBottom = MainButton.y;

		// Credits
		if (DefaultButton(c.b.i)) {
			// Credits close all menus first and then run the credits dialog.
			MenuExit();
			Game.akq.LoadDialog("Credits", null, 0, 0f, true);
		}

		// Exit Button
		if (BackButton(c.b.I)) {
			// On this screen the back button reads Exit and quits.
			Application.Quit();
		}

		BuildInfo();
	}

	/// <summary>
	/// Shows version, build number and build date in small text near the bottom-left.
	/// </summary>
	private void BuildInfo() {

		// Show build info
		CGui.SetFontSize(11f, b.p.b);
		CGui.Text("v" + CGameState.gGameVersion + " - " + CMenuSys.GetText("Build", true) + ": " + CGameState.m_Build + "." + BuildDate, 108.75f, 771f, CGui.S.A, CGui.S.B, true, false, 99999f, null, 5f);
		CGui.SetFontSize(0f, b.p.b);
	}

	/// <summary>
	/// One button per difficulty preset; choosing one applies it and starts a new game.
	/// </summary>
	private void SelectDifficulty() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 209;
		float Gap = 10;

		// MainButton
		Rect MainButton = new Rect(OffsetX - 100, OffsetY, 200, 48);
		// Buttons step by 48 + 10 = 58 units.
		Gap += MainButton.height;

		Title("SelectDifficulty", c.b.Cn);
		CGui.SetFontSize(15f, b.p.b);

		// Button
		for (int i = 0; i < Game.ane.Length; i++) {
			if (CGui.IsMouseIn(MainButton)) {
				SetToolTip(CMenuSys.GetText("DescDiff" + i.ToString("00"), true));
			}
			if (ButtonGT(MainButton, "Difficulty" + i.ToString("00"))) {
				// A negative preset value leaves the current multiplier unchanged, as in
				// GameOptions.
				if (Game.ane[i] >= 0) {
					Game.anc = i;
					Game.anb.A = Game.ane[i];
					Game.anb.aqi = true;
					Game.UpdateDifficulty();
				}
				MenuExit();
				CGui.ClearToolTip();
				// A null save name makes the Game scene start a new game rather than load.
				CGameState.m_SaveName = null;
				Application.LoadLevel("Game");
			}
			MainButton.y += Gap;
		}

		// Explanation
		GUI.backgroundColor = CGui.GetColor(0.25f, 0.3f, 0.35f, 1);
		GUIStyle DescTextStyle = CGui.ath;
		CGui.Text(CToo.BreakLine(CMenuSys.GetText("DifficultyInfo", true), 60, null), OffsetX, 723f, CGui.S.A, CGui.S.A, true, true, 99999f, DescTextStyle, 15f);
		GUI.backgroundColor = Color.white;

		// Back Button
		BackButton();
	}

	/// <summary>
	/// In-game pause menu: return to the main screen, options, save, load, exit and, in some
	/// states, the editor.
	/// </summary>
	private void InGame() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 279;

		Rect MainButton = new Rect(OffsetX - MainButtonWidth * 0.5f, OffsetY, MainButtonWidth, MainButtonHeight);

		// Buttons step by 60 + 25 = 85 units.
		float m = MainButton.height + 25;

		Title("InGame", c.b.Cn);
		AddBg(MainButton, true);

		CGui.SetFontSize(15f, b.p.b);

		// Button
		if (this.Button(MainButton, c.b.Cf)) {
			// Pops this menu, then queues the main screen, which Render pushes after the draw
			// loop.
			MenuBack();
			EnterMenu(c.c.A);
		}
		MainButton.y += m;
		if (ButtonGT(MainButton, "Options")) {
			EnterMenu(c.c.a);
		}
		MainButton.y += m;
		// Save is offered only when Game.CanSave allows it.
		if (Game.CanSave() && ButtonGT(MainButton, "SaveGame")) {
			EnterMenu(c.c.E);
		}
		MainButton.y += m;
		if (ButtonGT(MainButton, "LoadGame")) {
			EnterMenu(c.c.d);
		}
		MainButton.y += (int)(MainButton.height * 1.25f);

		// Back button
		if (BackButton()) {
			// Leaving the pause menu relocks the cursor under the same condition as MenuClosed.
			if (Game.aks && CGui.atf.acd) {
				CGui.LockCursor(true);
			}
		}

		// Exit Button
		if (DefaultButton(CMenuSys.GetText("Exit", true))) {
			Application.Quit();
		}
		BgBottom = MainButton.y;

		// The editor button is drawn at the current panel bottom, only when Game.amu is set and
		// Game.aks is not.
		if (Game.amu != null && !Game.aks) {
			if (Button(MainButton, c.b.CG)) {
				MenuBack();
				Game.amu.StartFromGame();
			}
		}
	}

	/// <summary>
	/// Game-over choices: return to the main screen, reload the last save, or browse saves.
	/// </summary>
	private void GameOver() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 279;
		int Gap = 15;

		Rect MainButton = new Rect(OffsetX - MainButtonWidth * 0.5f, OffsetY, MainButtonWidth, MainButtonHeight);

		Title("GameOver", c.b.Cn);
		AddBg(MainButton, true);

		CGui.SetFontSize(15f, b.p.b);

		// Button
		float m = MainButton.height + Gap;
		if (Button(MainButton, c.b.Cf)) {
			MenuBack();
			EnterMenu(c.c.A);
		}
		MainButton.y += m;
		if (CGame.ajn.GetString("Game", "LastSave", (string)null) != null && ButtonGT(MainButton, "LoadLastGame")) {
			MenuExit();
			CGameState.m_SaveName = CGame.ajn.GetString("Game", "LastSave", null);
			// Marks this load as coming from the game-over screen.
			CGameState.asb = true;
			Application.LoadLevel("Game");
		}
		MainButton.y += m;
		if (ButtonGT(MainButton, "LoadGame")) {
			EnterMenu(c.c.d);
		}
		MainButton.y += MainButton.height;
		BgBottom = MainButton.y;
	}

	private void ListSaveGame(bool ForSaving) {

		string Path = "Saves";
		string[] Files = CTooFile.FindFiles(Path, "*.sav");
		NbSave = 0;
		SelectedSave = -1;
		int NbFile = Files == null ? 0 : Files.Length;
		int NbSlot = NbFile;
		if (ForSaving) {
			// Two extra slots are reserved for the QuickSave and NewSave rows added at the end.
			NbSlot += 2;
		}
		SaveNames = new string[NbSlot];
		SaveLabels = new string[NbSlot];
		DateTime[] Times = new DateTime[NbFile];
		Path += '/';

		for (int i = 0; i < NbFile; i++) {
			Files[i] = CTooFile.PutExt(CTooFile.GetName(Files[i]), string.Empty);
			Times[i] = CTooFile.GetLastWriteTime(Path + Files[i] + ".sav");
		}

		if (Files != null) {
			// Sorts the times and reorders the names with them, then reverses both so the newest
			// save comes first.
			Array.Sort(Times, Files);
			Array.Reverse(Files);
			Array.Reverse(Times);
		}

		string TimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

		AutoSaveEnd = QuickSaveEnd = 0;
		// Three passes group the list: pass 0 auto saves, pass 1 quick saves, pass 2 manual saves,
		// each keeping newest-first order.
		for (int Pass = 0; Pass < 3; Pass++) {

			for (int i = 0; i < NbFile; i++) {

				int TestLength = 0;
				bool Select = false;
				bool Internal = false;

				// Internal saves
				if (Files[i].StartsWith("Auto")) {
					TestLength = 4;
				} else if (Files[i].StartsWith("Quick")) {
					TestLength = 5;
				}
				if (TestLength > 0) {
					// Only the exact names Auto, Auto-1, Auto-2, Quick, Quick-1 and Quick-2 are
					// automatic; "Auto-3" or "Autosave" count as manual saves.
					if (Files[i].Length == TestLength || (
						Files[i].Length == TestLength + 2 &&
						Files[i][TestLength] == '-' &&
						Files[i][TestLength + 1] >= '1' &&
						Files[i][TestLength + 1] <= '2')) {

						Internal = true;
						// Automatic saves are never selected when listing for saving, so the save
						// screen cannot overwrite them from its list.
						if (Pass != 2 && !ForSaving) {
							Select = Files[i].StartsWith("Auto") != (Pass == 1);
						}
					}
				}

				// Manual save last
				if (!Internal) {
					Select = Pass == 2;
				}

				if (Select) {
					SaveLabels[NbSave] = Files[i] + " (" + Times[i].ToString(TimeFormat) + ")";
					SaveNames[NbSave++] = Files[i];
				}
			}

			// Group boundaries for colouring; when saving, no automatic save is selected, so both
			// stay 0.
			if (Pass == 0) {
				AutoSaveEnd = NbSave;
			} else if (Pass == 1) {
				QuickSaveEnd = NbSave;
			}
		}

		if (ForSaving) {
			// Shifts the listed rows down two places to make room for the fixed rows.
			for (int i = NbSave - 1; i >= 0; i--) {
				SaveLabels[i + 2] = SaveLabels[i];
				SaveNames[i + 2] = SaveNames[i];
			}
			SaveLabels[0] = SaveNames[0] = CMenuSys.GetText("QuickSave", true);
			SaveLabels[1] = SaveNames[1] = CMenuSys.GetText("NewSave", true);
			NbSave += 2;
		}
	}

	/// <summary>
	/// Shared save and load screen: a scrolling list where only visible rows are drawn, with a name
	/// field for a new save and an overwrite prompt for existing ones.
	/// </summary>
	private void SaveLoadGame(bool Saving) {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 159;

		Rect Line1 = new Rect(OffsetX - 225, OffsetY, 450, 40);

		Title(Saving ? "SaveGame" : "LoadGame");

		float GapV = Line1.height + 5;
		Rect GuiScroolView = Line1;
		Rect GuiSet = Line1;
		// The view shows 12 rows; the content height covers every listed row.
		GuiScroolView.height = GapV * 12 - 5;
		GuiScroolView.width += CGui.GetVirtualW(18f);
		GuiSet.height = GapV * NbSave - 5;

		Rect BgRectWithBorder = GuiScroolView;
		// On the load screen in developer mode the panel grows half a row to make room for the
		// ImportParty toggle.
		if (!Saving && CGame.m_DevMode) {
			BgRectWithBorder.height += GapV * 0.5f - 5;
		}
		AddBg(GuiScroolView);
		BgBottom = BgRectWithBorder.yMax;

		if (!Saving && NbSave == 0) {
			// Empty
			CGui.SetFontSize(25f, b.p.b);
			CGui.Text(CMenuSys.GetText("NoSavedGame", true), BgRectWithBorder, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
		} else {
			SaveScroll = CGui.BeginScrollView(GuiScroolView, SaveScroll, GuiSet);
			float Y = CGui.GetVirtualH(SaveScroll.y);
			// Draws only the rows in view: a scroll of 100 units with 45-unit rows starts at row 2
			// and draws up to 13 rows, one extra for a partly visible row.
			int Begin = (int)(Y / GapV);
			int End = Mathf.Min(Begin + 12 + 1, NbSave);
			Line1.y += GapV * Begin;
			for (int i = Begin; i < End; i++) {
				if (SelectedSave == i) {
					// Row 1 on the save screen becomes a name field with an Ok button; Enter or
					// Keypad Enter also confirms while a name is present.
					if (i == 1) {
						// Text Field
						Rect TextRect = Line1;
						Rect ButtonRect = Line1;
						ButtonRect.width = 50;
						ButtonRect.x += Line1.width - ButtonRect.width;
						TextRect.width -= ButtonRect.width;
						if (FocusSaveName) {
							GUI.SetNextControlName("SaveName");
						}
						// Characters not allowed in file names are removed on each edit.
						NewSaveName = CTooFile.CleanFilename(GUI.TextField(CGui.AutoGetLocal(TextRect), NewSaveName));
						if (FocusSaveName) {
							GUI.FocusControl("SaveName");
							FocusSaveName = false;
						}
						GUI.enabled = NewSaveName.Length > 0;
						if (ButtonGT(ButtonRect, "Ok") || (GUI.enabled && UnityEngine.Event.current != null && UnityEngine.Event.current.isKey && (UnityEngine.Event.current.keyCode == KeyCode.Return || UnityEngine.Event.current.keyCode == KeyCode.KeypadEnter))) {
							Game.Save(NewSaveName, CGame.h.B);
							MenuExit();
						}
						GUI.enabled = true;
					} else {
						// Are you sure
						if (Button(Line1, string.Format(CMenuSys.GetText("Overwriting", true), SaveNames[i]), false)) {
							Game.Save(SaveNames[i], CGame.h.A);
							MenuExit();
						}
					}
				} else {
					// Normal File
					string Desc = SaveLabels[i];
					if (Saving) {
						if (i == 0) {
							Desc = CGui.ColorTag(Desc, true);
						} else if (i == 1) {
							Desc = CGui.ColorTag(Desc, "50C0ff");
						}
					} else {
						// Auto saves and quick saves are tinted differently on the load screen.
						if (i < AutoSaveEnd) {
							Desc = CGui.ColorTag(Desc, "a0ccff");
						} else if (i < QuickSaveEnd) {
							Desc = CGui.ColorTag(Desc, true);
						}
					}
					if (Button(Line1, Desc, false)) {
						if (Saving) {
							if (i == 0) {
								// Quick Save
								Game.Save("Quick", CGame.h.a);
								CInput.UsePressedDown();
								CInput.UsePressedUp();
								MenuExit();
							} else if (i == 1) {
								// Enter Name
								if (NewSaveName == null) {
									NewSaveName = CMenuSys.GetText("DefaultSaveName", true);
								}
								SelectedSave = i;
								FocusSaveName = true;
							} else {
								// Select
								SelectedSave = i;
							}
						} else {
							// A locked save replaces this screen with c.c.k instead of loading;
							// IsLocked also rewrites every save's lock state.
							if (IsLocked(SaveNames[i])) {
								MenuBack();
								EnterMenu(c.c.k);
							} else {
								MenuExit();
								// Developer import merges only the party from the save into the
								// running game, and only when neither CGui.atg.ate nor aks is set.
								if (CGame.m_DevMode && ImportParty && !CGui.atg.ate && !CGame.Get().aks) {
									// Exchange party
									if (Game.Load(SaveNames[i], true, (string)null)) {
										Game.akq.AddNotification("GameSaved", new string[] { "PartyImported" });
									}
								} else {
									// A normal load records the save name and reloads the Game
									// scene, which picks it up.
									CGameState.m_SaveName = SaveNames[i];
									Application.LoadLevel("Game");
								}
							}
						}
					}
				}
				Line1.y += GapV;
			}
			CGui.EndScrollView();
		}
		if (!Saving && CGame.m_DevMode && !CGui.atg.ate && !CGame.Get().aks) {
			Line1.y = BgRectWithBorder.yMax - Line1.height * 0.25f;
			ImportParty = CGui.Toggle(Line1, ImportParty, CGui.Bold(CMenuSys.GetText("ImportParty", true)), (string)null);
		}

		// Folder
		Line1.width = 200;
		Line1.x = 15;
		Line1.y = 768 - Line1.height - 15;
		// Opens the game's data folder in the system file browser.
		if (DefaultButton(c.b.Ch)) {
			CTooFile.ShowFolder(CTooFile.GetBasePath());
		}

		// Back button
		BackButton();
	}

	private void LoadGame() {
		SaveLoadGame(false);
	}
	private void SaveGame() {
		SaveLoadGame(true);
	}

	/// <summary>
	/// Dungeon test picker: a five-row list of dungeons and, in developer builds, a start-level
	/// selector.
	/// </summary>
	private void SelectDungeon() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 234;
		Title("SelectDungeon", c.b.Cn);

		// Dungeons
		Rect Select = new Rect(OffsetX - 100, OffsetY, 200, 65);
		Rect GuiScroolView = Select;
		Rect GuiSet = Select;

		AddBg(Select);

		string[] Dungeons = CMapEditor.bkw;
		// Each dungeon row is 25 units, so the 125-unit view shows five and a scroll bar appears
		// beyond that.
		GuiSet.height = 25 * Dungeons.Length;

		GuiScroolView.height = 125;
		Rect BgRectWithBorder = GuiScroolView;
		BgRectWithBorder.x -= 5;
		BgRectWithBorder.width += 10;
		BgRectWithBorder.y -= 5;
		BgRectWithBorder.height += 10;
		GUI.Box(CGui.AutoGetLocal(BgRectWithBorder), string.Empty);
		DungeonScroll = GUI.BeginScrollView(CGui.AutoGetLocal(GuiScroolView), DungeonScroll, CGui.AutoGetLocal(GuiSet));

		if (Dungeons.Length > 0) {
			if (Dungeons.Length > 5) {
				// Narrows the rows to leave room for the scroll bar when there are more than five.
				GuiSet.width -= 13;
			}
			GUIStyle Style = new GUIStyle(GUI.skin.button);
			Style.alignment = TextAnchor.MiddleLeft;
			SelectedDungeon = GUI.SelectionGrid(CGui.AutoGetLocal(GuiSet), Mathf.Min(SelectedDungeon, Dungeons.Length - 1), Dungeons, 1, Style);
		}

		GUI.EndScrollView();

		// Advanced options
		Select.y += GuiScroolView.height + 15;
		if (Dungeons.Length > 0 && CGame.AllowDev) {
			// Reads the level count from Maps/<name>.ini when the selection changes or none has
			// been read, and resets the start level.
			if (NbLevel < 0 || CGameState.B != Dungeons[SelectedDungeon]) {
				CGameState.B = Dungeons[SelectedDungeon];
				CTooIni ini = new CTooIni("Maps/" + CGameState.B + ".ini", true);
				NbLevel = ini.GetInt("Desc", "NbLevel", 0);
				CGameState.arv = -1;
			}
		}
		GuiScroolView = Select;
		GuiScroolView.height *= 0.5f;
		GuiScroolView.y += GuiScroolView.height * 0.5f;

		Select.y += GuiScroolView.height * 2 + 15;
		if (NbLevel > 1) {
			// Start level runs from -1 to NbLevel - 1; -1 shows the c.b.a text and other values
			// are shown one-based.
			CGameState.arv = CGui.ArrowBarButton(ref GuiScroolView, CMenuSys.GetText(c.b.F) + ": " + (CGameState.arv < 0 ? CMenuSys.GetText(c.b.a) : (CGameState.arv + 1).ToString()), CGameState.arv, -1, NbLevel - 1, true, -1);
		} else {
			CGameState.arv = -1;
		}

		Select.y += Select.height + 5;
		BgBottom = Select.y;

		if (DefaultButton(c.b.Ch)) {
			CTooFile.ShowFolder(CTooFile.GetBasePath());
		}

		// Back button
		BackButton(c.b.c);
	}

	/// <summary>
	/// Interface options: language choice, three GUI scale sliders, and display toggles.
	/// </summary>
	private void Interface() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 234;
		float Width = 350;

		Rect Line1 = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, 45);
		float Gap = Line1.height + 5;

		// Gui Area!
		const float GuiMin = 0.5f;
		const float GuiMax = 1.5f;
		GUI.color = CGui.GetColor(0.5f, 0.5f, 0.5f, 0.5f);
		// Shades the screen area inside the CGui.aun side margins so the scale changes can be seen
		// against it.
		GUI.Box(CGui.AutoGet(new Rect(CGui.aun, 0, 1024 - CGui.aun * 2, 768)), string.Empty, CGui.ath);
		GUI.color = Color.white;

		Title("Interface", c.b.Cn);
		AddBg(Line1);

		// Language
		if (ButtonGT(Line1, "ChooseLanguage")) {
			EnterMenu(c.c.L);
		}

		Line1.y += Gap;

		// Top
		Game.aoi = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("GuiScaleTop", true) + ": " + string.Format("{0:0.}", Game.aoi * 100) + "%", Mathf.RoundToInt(Game.aoi * 100), Mathf.RoundToInt(GuiMin * 100), Mathf.RoundToInt(GuiMax * 100), true, 100);

		// Center
		Game.aoj = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("GuiScaleCenter", true) + ": " + string.Format("{0:0.}", Game.aoj * 100) + "%", Mathf.RoundToInt(Game.aoj * 100), Mathf.RoundToInt(GuiMin * 100), Mathf.RoundToInt(GuiMax * 100), true, 100);

		// Bottom
		Game.aoh = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("GuiScaleBottom", true) + ": " + string.Format("{0:0.}", Game.aoh * 100) + "%", Mathf.RoundToInt(Game.aoh * 100), Mathf.RoundToInt(GuiMin * 100), Mathf.RoundToInt(GuiMax * 100), true, 100);

		Line1.width = 250;
		Line1.x = OffsetX - Line1.width * 0.5f;
		Line1.height = Gap * 0.5f;
		Line1.y += Gap * 0.5f;

		// Arrows
		bool GuiArrows = CGui.ToggleGT(Line1, Game.l, "GuiArrows");

		// Dps log
		Line1.y += Gap * 0.5f;
		bool GuiDps = CGui.ToggleGT(Line1, Game.m, "GuiDpsLog");

		// Show FPS
		Line1.y += Gap * 0.5f;
		CGame.m_ShowFps = CGui.ToggleGT(Line1, CGame.m_ShowFps, "ShowFps");
		Line1.y += Gap * 0.5f;

		BgBottom = Line1.y;

		// Defaut
		if (DefaultButton()) {
			Game.aoi = Game.aoj = Game.aoh = 1;
			GuiArrows = true;
			CGame.m_ShowFps = false;
		}

		// Update
		if (GuiArrows != Game.l) {
			Game.l = !Game.l;
			CGame.ajn.SetValue("Gui", "DrawArrows", Game.l);
		}
		if (GuiDps != Game.m) {
			Game.m = !Game.m;
			CGame.ajn.SetValue("Gui", "DrawDpsLog", Game.m);
		}

		// Back button
		BackButton();
	}

	/// <summary>
	/// Audio options: speaker mode and master, music and ambience volumes, saved to the Audio ini
	/// section and applied to the current track.
	/// </summary>
	private void Audio() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 234;
		float Width = 350;

		Rect Line1 = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, 45);

		Title("Audio", c.b.Cn);
		AddBg(Line1);

		// Speaker mode
		CSoundEngine.SetSpeakerMode(CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("SpeakerMode", true) + ": " + CMenuSys.GetText("SpeakerMode" + CSoundEngine.SPEAKER_MODE.ToString("00"), true), CSoundEngine.SPEAKER_MODE, 0, CSoundEngine.SPEAKER_MODES.Length - 1, true, CSoundEngine.SPEAKER_MODE_MAX), true);

		// Volume
		CSoundEngine.CChannel CurrenTrackInfo = CSoundEngine.GetTrack();
		float MasterVol = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("MasterVol", true) + ": " + string.Format("{0:0.}", AudioListener.volume * 100) + "%", Mathf.RoundToInt(AudioListener.volume * 100), 0, 100, true, 100);
		int Tmp = Mathf.RoundToInt(CSoundEngine.MUSIC_VOLUME * 100);
		float Music = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("MusicVol", true) + ": " + string.Format("{0:0}", Tmp) + "%", Tmp, 0, 100, true, Tmp == 100 ? 0 : 100);
		Tmp = Mathf.RoundToInt(CSoundEngine.byy * 100);
		// Ambience volume in percent; the fallback used by the defaults is 60.
		float Ambience = 0.01f * CGui.ArrowBarButton(ref Line1, CMenuSys.GetText("AmbienceVol", true) + ": " + string.Format("{0:0}", Tmp) + "%", Tmp, 0, 100, true, Tmp == 60 ? 0 : 60);

		BgBottom = Line1.y;

		// Defaut
		if (DefaultButton()) {
			MasterVol = 1;
			Music = 1;
			Ambience = 0.6f;
		}

		// Update
		if (!CMath.Same(MasterVol, AudioListener.volume)) {
			AudioListener.volume = MasterVol;
			CGame.ajn.SetValue("Audio", "MasterVol", (double)MasterVol);
		}
		// HUD marks no track change; a music change selects the menu track, and an ambience change
		// selects the game track only while that track is current.
		CSoundEngine.TRACK NewTrack = CSoundEngine.TRACK.HUD;
		float PreviousVol = 0;
		if (!CMath.Same(Music, CSoundEngine.MUSIC_VOLUME)) {
			// When both volumes change, the ambience value overwrites this, so only one previous
			// volume is kept.
			PreviousVol = CSoundEngine.MUSIC_VOLUME;
			CSoundEngine.MUSIC_VOLUME = Music;
			CGame.ajn.SetValue("Audio", "MusicVol", (double)Music);
			NewTrack = CSoundEngine.TRACK.MENU;
		}
		if (!CMath.Same(Ambience, CSoundEngine.byy)) {
			PreviousVol = CSoundEngine.byy;
			CSoundEngine.byy = Ambience;
			CGame.ajn.SetValue("Audio", "AmbienceVol", (double)Ambience);
			if (CSoundEngine.TRACK_CHANNEL_INDEX == CSoundEngine.TRACK.GAME) {
				NewTrack = CSoundEngine.TRACK.GAME;
			}
		}
		// Acts only when the affected track is the current one and nothing is fading out: a track
		// rising from zero starts or resumes, e.g. music 0 to 0.5, and a track set to zero with a
		// clip loaded is paused.
		if (NewTrack == CSoundEngine.TRACK_CHANNEL_INDEX && !CSoundEngine.GetFadingOut().ASource.isPlaying) {
			CurrenTrackInfo.ASource.volume = CSoundEngine.GetCurrentTrackVolume();
			if (CMath.IsZero(PreviousVol)) {
				if (CurrenTrackInfo.ASource.clip == null) {
					CSoundEngine.PlayTrack(CurrenTrackInfo.ClipName, CSoundEngine.TRACK_CHANNEL_INDEX, true, true);
				} else {
					CurrenTrackInfo.ASource.Play();
				}
			} else {
				if (CMath.IsZero(CurrenTrackInfo.ASource.volume) && CurrenTrackInfo.ASource.clip != null) {
					CurrenTrackInfo.ASource.Pause();
				}
			}
		}

		// Back button
		BackButton();
	}

	/// <summary>
	/// First party choice: the default party, or a custom one built slot by slot.
	/// </summary>
	private void PartyCreation() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 184;
		float Width = 300;

		Rect Line1 = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, 80);

		Title("PartyCreation", c.b.Cn);

		Line1.y += Line1.height + 50;

		CGui.SetFontSize(18f, b.p.b);
		if (ButtonGT(Line1, "DefaultParty")) {
			PartyCreated();
		}

		Line1.y += Line1.height + 50;
		if (ButtonGT(Line1, "CustomParty")) {
			EnterMenu(c.c.g);
		}
		Line1.y += Line1.height + 50;
	}

	/// <summary>
	/// Saves the user character list, closes the menus, sets the active pause and hands out the
	/// extra gear.
	/// </summary>
	private void PartyCreated() {
		CGame.ajd.SaveUserCharacter();
		MenuExit();
		Game.SetActivePause(global::a.z.A, false, true);
		Game.GiveExtraGear();
	}

	/// <summary>
	/// One row per party slot showing name, role, details and portrait; clicking a row opens member
	/// selection for that slot.
	/// </summary>
	private void SelectParty() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 209;
		float Width = 500;
		float Size = 80;

		Rect Line1 = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, Size);
		Rect Image = Line1;
		Image.width = Image.height;
		Image.x = Line1.x - Image.width - 5;
		Rect Large = CGui.AddBorder(Image, -15f, 0f, 0f);
		Large.x = Line1.xMax + 5;
		Rect Small = CGui.AddBorder(Image, -10f, 0f, 0f);
		Small.x -= Small.width + 10;

		Title("SelectParty", c.b.Cn);

		float Gap2 = Line1.height + 10;
		bool Warning = false;
		for (int i = 0; i < RoleNames.Length; i++) {

			CToon Toon = Game.ako.GetBaseToon(i);
			string Name = Toon.cio;
			CGui.SetFontSize(14f, b.p.b);
			if (Button(Line1, Name, true)) {
				SelectedRole = i;
				// The matching count must be ready before the member list is drawn.
				CalculateNbMatchingMember();
				EnterMenu(c.c.H);
			}
			CGui.SetFontSize(16f, b.p.b);
			Line1.y -= 16.5f;
			CGui.Text(CMenuSys.GetText("Role", true) + ": " + CMenuSys.GetText(RoleNames[i], true), Line1, true, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
			CSpecialization Spec = Toon.cjv.GetMainSpecialization();
			Name = string.Format(CMenuSys.GetText("CharDetail", true), Toon.cib.GetName(Toon.cis), CMenuSys.GetText("SexGender", true, Toon.cis), Toon.cia.GetName(Toon.cis), Spec.GetName(Toon.cis), GetVoiceTip(Toon.cit ? null : Toon.ciq));
			CGui.SetFontSize(0f, b.p.b);
			Line1.y += 33;
			CGui.Text(Name, Line1, true, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);

			Line1.y -= 16.5f;
			Graphics.DrawTexture(CGui.AutoGetLocal(Image), Toon.cju, CGui.aub);

			if (CGui.IsMouseIn(Line1) || CGui.IsMouseIn(Image)) {
				CGui.DrawTexture(Image, CGui.q.p, CGui.r.A);
				SetToolTip(CMenuSys.GetText("ChangeMember", true));
				if (CGui.IsMouseIn(Image) && UnityEngine.Event.current.type == EventType.MouseUp) {
					// Clicking the portrait makes that member the main character.
					Game.ako.SetMainCharacter(Toon.cij);
				}
			}
			// A member whose specialization root differs from the slot's role gets a warning icon,
			// and the final confirmation then asks first.
			if (CClassDesc.GetRoot(Spec.cab) != RoleClasses[i]) {
				Warning = true;
				CGui.DrawTexture(Large, CGui.q.ar, CGui.r.A);
				if (CGui.IsMouseIn(Large)) {
					SetToolTip(CMenuSys.GetText("IncompatibleMember", true, Toon.cis));
				}
			}
			if (Toon.cij == Game.ako.MainToon) {
				CGui.DrawTexture(Small, CGui.q.aS, CGui.r.A);
				if (CGui.IsMouseIn(Small)) {
					SetToolTip(CMenuSys.GetText("MainCharacter", true, Toon.cis));
				}
			}

			Small.y += Gap2;
			Large.y += Gap2;
			Image.y += Gap2;
			Line1.y += Gap2;
		}

		Line1.y += Line1.height - 10;

		// Use party button
		Line1.width = 275;
		Line1.x = OffsetX - Line1.width * 0.5f;
		Line1.height = 75;
		CGui.SetFontSize(16f, b.p.b);
		if (ButtonGT(Line1, "PartySelected")) {
			if (Warning) {
				NeedConfirm(CMenuSys.GetText("IncompatibleParty", true), new MenuAction(PartyCreated), "PartySelected", false, null);
			} else {
				PartyCreated();
			}
		}
	}

	/// <summary>
	/// Formats the voice line; null means automatic.
	/// </summary>
	private string GetVoiceTip(string Voice) {
		return string.Format(CMenuSys.GetText("Voice", true), Voice != null ? Voice : CMenuSys.GetText("Automatic", true));
	}

	/// <summary>
	/// Wraps a tooltip at 40 characters; null leaves any tooltip in place.
	/// </summary>
	internal static void SetToolTip(string Str) {
		if (Str != null) {
			CGui.SetToolTip(CToo.BreakLine(Str, 40, null), b.p.a, true, true);
		}
	}

	/// <summary>
	/// True when the specialization's root class equals the role of SelectedRole.
	/// </summary>
	private bool Matching(CSpecialization Spec) {
		return CClassDesc.GetRoot(Spec.cab) == RoleClasses[SelectedRole];
	}

	/// <summary>
	/// Recounts the rows SelectCharacter will show from the user or editor character list: the
	/// matching members, or the list's total when all are shown.
	/// </summary>
	private void CalculateNbMatchingMember() {
		CChainList Liste = ShowUserMembers ? CGame.ajd.ark : CGame.ajd.EditorCharacters;
		if (!ShowAllMembers) {
			NbMatchingMember = 0;
			CCharacter Current = Liste.A as CCharacter;
			while (Current != null) {
				if (Matching(Current.ada)) {
					NbMatchingMember++;
				}
				Current = ((CChainElement)Current).a as CCharacter;
			}
		} else {
			NbMatchingMember = Liste.acv;
		}
	}

	/// <summary>
	/// Member list for one party slot, scrolling eight rows, with delete icons for user members and
	/// buttons to switch list, change filter or create a new member.
	/// </summary>
	private void SelectCharacter() {

		float OffsetX = 1024 * 0.5f;
		int OffsetY = 159;

		Rect Item = new Rect(OffsetX - 250, OffsetY, 500, 45);

		Rect Portait = Item;
		Portait.width = Portait.height;
		Portait.x = Item.x - Portait.width - 5;

		Rect Del;
		if (ShowUserMembers) {
			Del = CGui.AddBorder(Portait, -5f, 0f, 0f);
			Del.x = Item.xMax + 5;
		} else {
			Del = Item;
		}

		Title("SelectMember", c.b.Cn);

		CGui.SetFontSize(20f, b.p.b);
		CGui.Text(CGui.Bold(string.Format(CMenuSys.GetText("SelectForRole", true), CMenuSys.GetText(RoleNames[SelectedRole], true))), 512f, 115f, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
		CGui.SetFontSize(0f, b.p.b);

		float GapV = Item.height + 5;
		CCharacter Current;

		Rect GuiScroolView = Item;
		Rect GuiSet = Item;
		GuiScroolView.height = GapV * 8 - 5;
		GuiScroolView.x = GuiSet.x = Portait.x;
		// The content spans from the portrait column to the delete icon, or to the row's right
		// edge when no icons are shown.
		GuiSet.width = Del.xMax - GuiScroolView.x;
		GuiScroolView.width = GuiSet.width + CGui.GetVirtualW(18f);
		GuiSet.height = GapV * NbMatchingMember - 5;
		Rect BgRectWithBorder = CGui.AddBorder(GuiScroolView, 15f, 0f, 0f);

		GUI.Box(CGui.AutoGetLocal(BgRectWithBorder), string.Empty, CGui.ath);

		CChainList Liste = ShowUserMembers ? CGame.ajd.ark : CGame.ajd.EditorCharacters;
		if (NbMatchingMember == 0) {
			// Empty
			GUI.color = Color.black;
			CGui.SetFontSize(25f, b.p.b);
			// NoMember appears when all members are shown or the list is empty; otherwise no
			// member matches the slot's role.
			CGui.Text(CMenuSys.GetText(ShowAllMembers || Liste.acv == 0 ? "NoMember" : "NoMatchMember", true), BgRectWithBorder, false, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
			GUI.color = Color.white;
			CGui.SetFontSize(0f, b.p.b);
		} else {
			CharacterScroll = CGui.BeginScrollView(GuiScroolView, CharacterScroll, GuiSet);
			Current = Liste.A as CCharacter;
			while (Current != null) {
				// Rows are drawn by walking the list with the same filter that
				// CalculateNbMatchingMember counted.
				if (ShowAllMembers || Matching(Current.ada)) {
					string Desc = string.Format(CMenuSys.GetText("CharDesc", true), Current.A, Current.acw.GetName(Current.acy), CMenuSys.GetText("SexGender", true, Current.acy), Current.acz.GetName(Current.acy), Current.ada.GetName(Current.acy), GetVoiceTip(Current.B));
					if (Button(Item, Desc, false)) {

						// Set value
						Game.ako.GetBaseToon(SelectedRole).SetCharacter(Current, true);
						MenuBack();
					}
					Graphics.DrawTexture(CGui.AutoGetLocal(Portait), Current.GetPortraitTexture(false), CGui.d);
					if (CGui.IsMouseIn(Item)) {
						CGui.DrawTexture(Portait, CGui.q.p, CGui.r.A);
					}
					if (ShowUserMembers) {
						if (CGui.Icon(CGui.q.I, Del, "DeleteChar")) {
							// Deletion goes through a confirmation; DeleteChar reads
							// SelectedCharacter when it runs.
							SelectedCharacter = Current;
							NeedConfirm(string.Format(CMenuSys.GetText("ConfirmDelChar", true), Current.A), new MenuAction(DeleteChar), "Confirm", false, null);
						}
						Del.y += GapV;
					}
					Item.y += GapV;
					Portait.y += GapV;
				}
				Current = ((CChainElement)Current).a as CCharacter;
			}
			CGui.EndScrollView();
		}

		Item.width = 200;
		Item.x = OffsetX - Item.width - 0.5f;
		Item.y = GuiScroolView.yMax + 35;
		Item.height = 45;
		if (ButtonGT(Item, ShowUserMembers ? "ShowBaseMember" : "ShowUserMember")) {
			ShowUserMembers = !ShowUserMembers;
			CalculateNbMatchingMember();
		}

		Item.x = OffsetX + 0.5f;
		if (ButtonGT(Item, ShowAllMembers ? "ShowMatchMember" : "ShowAllMember")) {
			ShowAllMembers = !ShowAllMembers;
			CalculateNbMatchingMember();
		}

		Item.y += Item.height + 5;
		Item.x = OffsetX - Item.width * 0.5f;
		if (ButtonGT(Item, "CreateMember")) {
			// The wizard always restarts at the Race step, keeping NewCharacter's previous values.
			CreationStep = CreationPass.Race;
			EnterMenu(c.c.h);
		}

		// Back button
		BackButton();
	}

	/// <summary>
	/// Removes the confirmed character from the user list, recounts rows and marks the list for
	/// saving.
	/// </summary>
	private void DeleteChar() {
		CGame.ajd.ark.Remove(SelectedCharacter);
		CalculateNbMatchingMember();
		CGame.ajd.UserCharactersDirty = true;
	}

	/// <summary>
	/// Draws one step of the character wizard; a click records the choice in NewCharacter and moves
	/// CreationStep, and the Voice step adds the finished character to the user list.
	/// </summary>
	private void CreateCharacter() {
		CreationPass Pass = CreationStep;
		CGui.SetFontSize(35f, b.p.b);
		// The title key is CcPass plus the step number, e.g. CcPass03 for Class.
		CGui.Text(CGui.Bold(CMenuSys.GetText(string.Format("CcPass" + ((int)Pass).ToString("00")), true)), 512f, 80f, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
		CGui.SetFontSize(0f, b.p.b);

		float OffsetX = 512;
		float OffsetY = 164;
		float Width = 500;
		float Size = 80;

		Rect Select = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, Size);

		float Gap = Select.height + 10;

		float FirstX = 0;
		int nLine = GetNbButton(CreationStep);
		int NbRow = nLine;
		int Hovered = -1;
		// Portraits use a grid of 130-unit tiles, four per row: ten portraits make three rows, and
		// the first tile starts 140 * 4 * 0.5 = 280 units left of centre.
		if (Pass == CreationPass.Portrait) {
			Select.x = OffsetX;
			const float SliderPortraitSize = 130;
			Select.height = SliderPortraitSize;
			Select.width = SliderPortraitSize;
			Gap = Select.height + 10;
			Select.x -= Gap * Mathf.Min(4, nLine) * 0.5f;
			FirstX = Select.x;
			Select.y += Gap * (6 - (nLine + 3) / 4) * (40 / Select.height);
			NbRow = (nLine + 3) / 4;
		} else if (nLine < 6) {
			// Fewer than six list rows are centred vertically in a six-row area.
			Select.y += Gap * (6 - nLine) * 0.5f;
		}

		// Nothing to show yet
		if (nLine == 0) {
			CGui.SetFontSize(25f, b.p.b);
			CGui.Text(CGui.Bold(CMenuSys.GetText("WIP", true)), Select.center.x, Select.y, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
		}

		Rect Warn = Select;
		Warn.width = Warn.height;
		Warn = CGui.AddBorder(Warn, -15f, 0f, 0f);
		Warn.x = Select.xMax + 5;

		CGui.SetFontSize(16f, b.p.b);
		bool MouseInView = true;
		// More than six rows need a scroll view five rows high.
		if (NbRow > 6) {
			Rect ScrView;
			Rect Set = Select;
			if (Pass == CreationPass.Portrait) {
				Set.x += (NbRow - 1) * Gap;
			}
			ScrView = Set;
			ScrView.width += CGui.GetVirtualW(20f);
			ScrView.height += 5 * Gap;
			Set.height += (NbRow - 1) * Gap;
			MouseInView = CGui.IsMouseIn(ScrView);
			GUI.Box(CGui.AutoGet(CGui.AddBorder(ScrView, 15f, 0f, 0f)), string.Empty, CGui.ath);
			CreationScroll = CGui.BeginScrollView(ScrView, CreationScroll, Set);
		}
		for (int i = 0; i < nLine; i++) {
			string Desc = GetLabel(Pass, i);
			// The Name step shows a text field in row 0, capped at 25 characters, and an Ok button
			// in row 1.
			if (Pass == CreationPass.Name && i == 0) {
				CGui.DrawTexture(Select, CGui.q.aP, CGui.r.A);
				Rect Rec
= CGui.AddBorder(Select, -60f, 40f, 40f);
				if (TextFieldStyle == null) {
					TextFieldStyle = CGui.atb.GetStyle("TextFieldCreateChar");
				}
				NewCharacter.A = GUI.TextField(CGui.AutoGetLocal(Rec), NewCharacter.A, TextFieldStyle);
				if (NewCharacter.A.Length > 25) {
					NewCharacter.A = NewCharacter.A.Substring(0, 25);
				}
			} else {
				bool Clicked;
				CRaceDesc CurrentRace;
				if (Pass == CreationPass.Portrait) {
					bool MouseIn = CGui.IsMouseIn(Select);
					int FacePortrait = GetRacePortaitFromIndex(i, out CurrentRace);
					Graphics.DrawTexture(CGui.AutoGetLocal(Select), CurrentRace.Portraits[NewCharacter.GetGenderIndex()][FacePortrait], CGui.d);
					if (CGui.IsMouseIn(Select)) {
						CGui.DrawTexture(Select, CGui.q.p, CGui.r.A);
					}
					// Portraits react to a mouse release over the tile, since they are not drawn
					// as Buttons.
					Clicked = MouseIn && UnityEngine.Event.current.type == EventType.MouseUp;
				} else {
					Clicked = Button(Select, Desc, false);
				}
				if (Pass == CreationPass.Specialization) {
					Rect Portrait = Select;
					Portrait.width = Portrait.height;
					Portrait.x -= Portrait.width * 1.25f;
					Graphics.DrawTexture(CGui.AutoGetLocal(Portrait), NewCharacter.acz.adq[i].GetIcon(), CGui.aub);
					if (CGui.IsMouseIn(Select)) {
						CGui.DrawTexture(Portrait, CGui.q.p, CGui.r.A);
					}
				}
				if (Clicked) {
					switch (Pass) {
						case CreationPass.Race:
							NewCharacter.acw = CGame.ajd.Races[i];
							LastHoveredVoice = -1;
							break;
						case CreationPass.Gender:
							NewCharacter.acy = i > 0;
							break;
						case CreationPass.Name:
							if (NewCharacter.A.Length == 0) {
								// Ok with an empty name does nothing.
								continue;
							}
							break;
						case CreationPass.Class:
							NewCharacter.acz = CGame.ajd.Classes[i];
							break;
						case CreationPass.Specialization:
							NewCharacter.ada = NewCharacter.acz.adq[i];
							break;
						case CreationPass.Portrait:
							int NewFacePortrait = GetRacePortaitFromIndex(i, out CurrentRace);
							NewCharacter.adb = CurrentRace.Portraits[NewCharacter.GetGenderIndex()][NewFacePortrait];
							NewCharacter.a = NewCharacter.adb.name;
							if (CurrentRace != NewCharacter.acw) {
								// Choosing another race's portrait stores that race in acx.
								NewCharacter.acx = CurrentRace;
							}
							break;
						case CreationPass.Voice:
							NewCharacter.B = i > 0 ? CSoundEngine.bzc[NewCharacter.GetGenderIndex()][i - 1] : null;
							break;
					}
					// Each accepted choice scrolls the next step back to the top.
					CreationScroll.y = 0;
					if (Pass == CreationPass.Voice) {
						// A name collision confirmed earlier is removed here, so the new character
						// replaces it.
						if (SelectedCharacter != null) {
							CGame.ajd.ark.Remove(SelectedCharacter);
							SelectedCharacter = null;
						}

						// Adds a copy, not NewCharacter itself, into the user list at a position
						// chosen by comparing names; an empty list gets a plain Add.
						CCharacter Insert = CGame.ajd.ark.A as CCharacter;
						if (Insert != null) {
							while (true) {
								CCharacter Next = ((CChainElement)Insert).a as CCharacter;
								if (Next == null) {
									CGame.ajd.ark.AddAfter(new CCharacter(NewCharacter), Insert);
									break;
								} else if (string.Compare(Next.A, NewCharacter.A) > 0) {
									CGame.ajd.ark.AddBefore(new CCharacter(NewCharacter), Insert);
									break;
								} else {
									Insert = Next;
								}
							}
						} else {
							CGame.ajd.ark.Add(new CCharacter(NewCharacter));
						}
						CGame.ajd.UserCharactersDirty = true;

						ShowUserMembers = true;
						// If the new member does not fit the slot's role, the filter switches to
						// all members so it appears in the list.
						if (!Matching(NewCharacter.ada)) {
							ShowAllMembers = true;
						}
						CalculateNbMatchingMember();
						MenuBack();

					} else if (CreationStep == CreationPass.Name) {
						// Overwrite test
						SelectedCharacter = null;
						// Case-insensitive name search; a match asks for overwrite and stays in
						// SelectedCharacter until the Voice step removes it.
						CCharacter Current = CGame.ajd.ark.A as CCharacter;
						while (Current != null) {
							if (string.Compare(Current.A, NewCharacter.A, true) == 0) {
								SelectedCharacter = Current;
								NeedConfirm(string.Format(CMenuSys.GetText("OverwriteChar", true, SelectedCharacter.acy), NewCharacter.A), new MenuAction(OverwriteCharacterConfirmed), "Overwrite", false, null);
								break;
							}
							Current = ((CChainElement)Current).a as CCharacter;
						}
						if (SelectedCharacter == null) {
							CreationStep++;
						}
					} else {
						// A race with one gender sets it and skips the Gender step.
						if (++CreationStep == CreationPass.Gender) {
							// Race with a single gender
							if (!NewCharacter.acw.Female) {
								NewCharacter.acy = false;
								CreationStep++;
							} else if (!NewCharacter.acw.Male) {
								NewCharacter.acy = true;
								CreationStep++;
							}
						}
					}
				}
			}
			if (CGui.IsMouseIn(Select) && MouseInView) {
				// Hovering a voice row plays a random Hurt or Die sample, once per new hovered
				// row; row 0 is automatic and has no sample.
				if (Pass == CreationPass.Voice && LastHoveredVoice != i && i > 0) {
					string s = (NewCharacter.acy ? "Female" : "Male") + CSoundEngine.bzc[NewCharacter.GetGenderIndex()][i - 1];
					CSoundEngine.Play2D(s, CGame.GetRand(2) != 0 ? "Hurt" : "Die", null, 1f, false);
				}
				Hovered = i;
				SetToolTip(GetTip(Pass, i));
			}

			// A class gets a warning icon when none of its specializations matches the slot's
			// role.
			if (Pass == CreationPass.Class) {
				bool Compatible = false;
				for (int t = 0; t < CGame.ajd.Classes[i].adq.Length; t++) {
					if (CClassDesc.GetRoot(CGame.ajd.Classes[i].adq[t].cab) == RoleClasses[SelectedRole]) {
						Compatible = true;
						break;
					}
				}
				if (!Compatible) {
					CGui.DrawTexture(Warn, CGui.q.ar, CGui.r.A);
					if (CGui.IsMouseIn(Warn)) {
						SetToolTip(CMenuSys.GetText("IncompatibleClass", true));
					}
				}

			} else if (Pass == CreationPass.Specialization && CClassDesc.GetRoot(NewCharacter.acz.adq[i].cab) != RoleClasses[SelectedRole]) {
				CGui.DrawTexture(Warn, CGui.q.ar, CGui.r.A);
				if (CGui.IsMouseIn(Warn)) {
					SetToolTip(CMenuSys.GetText("IncompatibleSpec", true));
				}
			}
			// Moves to the next tile; every fourth wraps to a new row, and the last row is
			// centred: with ten tiles, after tile eight the row shifts (8 - 10 + 4) * 0.5 = 1 tile
			// right.
			if (Pass == CreationPass.Portrait) {
				int Index = i + 1;
				if ((Index & 3) == 0) {
					Select.y += Gap;
					Select.x = FirstX;
					if (Index >= nLine - 4) {
						Select.x += (Index - nLine + 4) * Gap * 0.5f;
					}
				} else {
					Select.x += Gap;
				}
			} else {
				Warn.y += Gap;
				Select.y += Gap;
			}
		}
		LastHoveredVoice = Hovered;

		if (NbRow > 6) {
			CGui.EndScrollView();
		}
		CGui.SetFontSize(0f, b.p.b);

		// Back button
		if (BackButton(c.b.C, false)) {
			// Back rewinds one step, and from the Race step leaves the wizard.
			if (CreationStep > CreationPass.Race) {
				CreationStep--;
			} else {
				MenuBack();
			}
		}
	}

	/// <summary>
	/// Called by the overwrite confirmation; it advances past the Name step while keeping
	/// SelectedCharacter for removal.
	/// </summary>
	private void OverwriteCharacterConfirmed() {
		CreationStep++;
	}

	/// <summary>
	/// Row count per step; Portrait counts the faces of every race for the current gender, loading
	/// missing portraits, and Voice adds one for the automatic voice.
	/// </summary>
	private int GetNbButton(CreationPass Pass) {
		switch (Pass) {
		case CreationPass.Race:
			return CGame.ajd.Races.Length;

		case CreationPass.Gender:
			return 2;

		case CreationPass.Class:
			return CGame.ajd.Classes.Length;

		case CreationPass.Specialization:
			return NewCharacter.acz.adq.Length;

		case CreationPass.Portrait:
			int NbFace = 0;
			for (int i = 0; i < CGame.ajd.Races.Length; i++) {
				CRaceDesc Race = CGame.ajd.Races[i];
				if (Race.Portraits == null || Race.Portraits[NewCharacter.GetGenderIndex()] == null) {
					Race.LoadAllPortrait(NewCharacter.acy);
				}
				NbFace += Race.Portraits[NewCharacter.GetGenderIndex()].Length;
			}
			return NbFace;

		case CreationPass.Voice:
			return CSoundEngine.bzc[NewCharacter.GetGenderIndex()].Length + 1;

		default:
			// Name and any other step show two rows.
			return 2;
		}
	}

	/// <summary>
	/// Label for row n; the Name step supplies a gender-based default name the first time.
	/// </summary>
	private string GetLabel(CreationPass Pass, int n) {
		switch (Pass) {
			case CreationPass.Race:
				return CGame.ajd.Races[n].GetName(false);

			case CreationPass.Gender:
				return CMenuSys.GetText("SexGender", true, n > 0);

			case CreationPass.Name:
				if (n == 0) {
					if (NewCharacter.A == null) {
						NewCharacter.A = CMenuSys.GetText("DefaultName", true, NewCharacter.acy);
					}
					return NewCharacter.A;
				}
				return CMenuSys.GetText("Ok", true);

			case CreationPass.Class:
				return CGame.ajd.Classes[n].GetName(NewCharacter.acy);

			case CreationPass.Specialization:
				return NewCharacter.acz.adq[n].GetName(NewCharacter.acy);

			case CreationPass.Portrait:
				CRaceDesc CurrentRace;
				int FacePortrait = GetRacePortaitFromIndex(n, out CurrentRace);
				return CurrentRace.Portraits[NewCharacter.GetGenderIndex()][FacePortrait].name;

			case CreationPass.Voice:
				if (n > 0) {
					return string.Format(CMenuSys.GetText("Voice", true), CSoundEngine.bzc[NewCharacter.GetGenderIndex()][n - 1]);
				}
				return string.Format(CMenuSys.GetText("VoiceAuto", true));
		}
		return null;
	}

	/// <summary>
	/// Maps a flat portrait index to a race and an index inside it: races with 3 and 5 faces turn n
	/// 4 into the second race's face 1.
	/// </summary>
	private int GetRacePortaitFromIndex(int n, out CRaceDesc PortraitRace) {

		for (int i = 0; i < CGame.ajd.Races.Length; i++) {
			CRaceDesc Race = CGame.ajd.Races[i];
			int NbPortrait = Race.Portraits[NewCharacter.GetGenderIndex()].Length;

			if (n < NbPortrait) {
				PortraitRace = Race;
				return n;
			}
			n -= NbPortrait;
		}

		// An index past the last race asserts and returns face 0 with a null race.
		CAssert.Check(false, "GetRacePortaitFromIndex failed!");
		PortraitRace = null;
		return 0;
	}

	/// <summary>
	/// Tooltip for row n, or null when the step has none.
	/// </summary>
	private string GetTip(CreationPass Pass, int n) {
		switch (Pass) {
		case CreationPass.Race:
			return CGame.ajd.Races[n].GetDescription() + "\n" + CGame.ajd.Races[n].GetTip(Game.ako.bvt[0], NewCharacter.acy, true);

		case CreationPass.Class:
			return CGame.ajd.Classes[n].GetDescription();

		case CreationPass.Specialization:
			CSpecialization Spec = NewCharacter.acz.adq[n];
			return Spec.GetDescription() + "\n\n" + CMenuSys.GetText("Role", true) + ": " + CMenuSys.GetText("Role" + CClassDesc.a[(int)Spec.cab], true);

		case CreationPass.Voice:
			if (n == 0) {
				return CMenuSys.GetText("TipVoiceAuto", true);
			}
			break;
		}
		return null;
	}

	/// <summary>
	/// Shows a warning whose text is a translation key, with only an Ok button.
	/// </summary>
	internal void WarningGT(string Info, string Title = null) {
		NeedConfirm(CMenuSys.GetText(Info, true), null, "Ok", true, Title);
	}

	internal void Warning(string Info, string Title = null) {
		NeedConfirm(Info, null, "Ok", true, Title);
	}

	/// <summary>
	/// Fills the Confirm screen's fields and opens it; text is wrapped at 40 characters, and the
	/// title defaults to "Warning".
	/// </summary>
	private void NeedConfirm(string Info, MenuAction Action, string Label = "Confirm", bool IsWarning = false, string Title = null) {
		ConfirmText = CToo.BreakLine(Info, 40, null);
		ConfirmLabel = CMenuSys.GetText(Label, true);
		ConfirmAction = Action;
		ConfirmIsWarning = IsWarning;
		ConfirmTitle = Title == null ? "Warning" : Title;
		EnterMenu(c.c.I);
	}

	/// <summary>
	/// Shows the stored message with Cancel and the confirm button, or only a back button for
	/// warnings.
	/// </summary>
	private void Confirm() {

		Title(ConfirmTitle);

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 384;
		float Width = 500;
		float Size = 80;

		Rect Confirm = new Rect(OffsetX, OffsetY, Width, Size);

		// Message
		if (ConfirmText.Length > 75) {
			CGui.SetFontSize(18f, b.p.a);
		} else {
			CGui.SetFontSize(20f, b.p.b);
		}
		CGui.Text(ConfirmText, Confirm.x, Confirm.y, CGui.S.A, CGui.S.A, true, true, 99999f, (GUIStyle)null, 15f);

		// No / ok
		CGui.SetFontSize(14f, b.p.b);
		if (!ConfirmIsWarning) {

			Confirm.width = 200;
			Confirm.x = OffsetX - Confirm.width - 5;
			Confirm.height = 45;
			Confirm.y = 768 - Confirm.height - 15;
			if (ButtonGT(Confirm, "Cancel")) {
				MenuBack();
			}

			Confirm.x = OffsetX + 5;

			if (Button(Confirm, ConfirmLabel, false)) {
				// The Confirm screen is popped before the action runs, so menus the action opens
				// stack on the screen below.
				MenuBack();
				ConfirmAction.Invoke();
			}
		} else {

			// Back button
			BackButton();
		}
		CGui.SetFontSize(0f, b.p.b);
	}

	/// <summary>
	/// Registration form for a customer id, with a waiting message while the request runs and a
	/// periodic trial check.
	/// </summary>
	private void Register() {

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 384;
		float Width = 300;
		float Size = 60;

		Rect Register = new Rect(OffsetX, OffsetY, Width, Size);
		Register.x -= Register.width * 0.5f;

		Title("Register");
		AddBg(Register);

		// Contacting WWW
		if (ContactingServer) {
			string msg = CMenuSys.GetText("ContactingWWW", true);
			CGui.SetFontSize(20f, b.p.b);
			CGui.Text(msg, 512f, (Register.y + BgBottom) * 0.5f, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);

			// Shows 0 to 7 dots at four per second since CGui.avo: 1.3 s gives 5 dots, and the & 7
			// wraps the count every two seconds.
			int i = ((int)((Game.ali - CGui.avo) * 4)) & 7;
			msg = string.Empty;
			for (int j = 0; j < i; j++) {
				msg += '.';
			}
			CGui.Text(msg, 512f, (Register.y + BgBottom) * 0.5f + 20, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
			CGui.SetFontSize(0f, b.p.b);
		} else {
			// Label
			CGui.SetFontSize(Register.height * 0.5f, b.p.b);
			CGui.Text(CMenuSys.GetText("EnterCustomerID", true), Register, true, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
			CGui.SetFontSize(0f, b.p.b);
			Register.y += Register.height;

			// Text field
			CGui.DrawTexture(Register, CGui.q.aP, CGui.r.A);
			Rect Rec = CGui.AddBorder(Register, -30f, 20f, 20f);
			if (TextFieldStyle == null) {
				TextFieldStyle = CGui.atb.GetStyle("TextFieldCreateChar");
			}
			// Focus is forced only once until the form is left or submitted.
			if (!CustomerIdFocused) {
				GUI.SetNextControlName("CustomerId");
			}
			TextFieldStyle.fontSize = Mathf.RoundToInt(CGui.GetH(20f));
			CustomerId = GUI.TextField(CGui.AutoGetLocal(Rec), CustomerId, TextFieldStyle);
			if (!CustomerIdFocused) {
				GUI.FocusControl("CustomerId");
				CustomerIdFocused = true;
			}
			// Customer ids are cut to 20 characters.
			if (CustomerId.Length > 20) {
				CustomerId = CustomerId.Substring(0, 20);
			}

			Register.y += Register.height * 1.25f;
			Register.x += Register.width * 0.75f;
			Register.width *= 0.25f;
			Register.height *= 0.65f;
			if (DefaultButton(c.b.Ch)) {
				CTooFile.ShowFolder(CTooFile.GetBasePath());
			}
			GUI.enabled = CustomerId.Length > 0;
			if (CGui.ButtonGT(Register, "Submit")) {
				// Quotes and periods are stripped and the id trimmed before the request starts.
				CustomerId = CustomerId.Replace("\"", string.Empty).Replace(".", string.Empty).Trim();
				Game.StartCoroutine(RequestKey());
				CustomerIdFocused = false;
			}
			GUI.enabled = true;

			BgBottom = Register.y + Register.height;
		}

		// Back Button
		if (BackButton()) {
			CustomerIdFocused = false;
		}

		// When CToo.CheckTrial(true) returns false the form closes and the registered message
		// shows.
		if (Game.ali > LastTrialCheck + 1 && !CToo.CheckTrial(true)) {
			MenuBack();
			Warning(string.Format(CMenuSys.GetText("Registered", true), CToo.b), "Info");
		}
	}

	/// <summary>
	/// Sends the customer id to the registration server and stores the returned key in Key.txt;
	/// ContactingServer stays true until a reply arrives.
	/// </summary>
	private IEnumerator RequestKey() {
		CGui.avo = Game.ali;
		ContactingServer = true;

		WWW Request = new WWW("http://www.gamestudio.example/paypal/KeyRequest.php?g=DG&Id=" + WWW.EscapeURL(CustomerId));
		yield return Request;
		// A reply that does not end with the marker string counts as unreachable; one starting
		// with "Invalid" means an unknown id.
		if (!Request.text.EndsWith("MG-Sign")) {

			WarningGT("CantWWW", null);

		} else if (Request.text.StartsWith("Invalid")) {

			WarningGT("WrongID", null);

		} else {

			// Save Key
			CTooFile F = CTooFile.CreateText("Key.txt", true);
			// Stores the key without the marker and with Windows line endings.
			F.WriteString(Request.text.Replace("MG-Sign", string.Empty).Replace("\n", "\r\n"));
			F.Close();

			// CheckTrial returning false is treated as success: the Register screen closes if
			// open, Menu/ForceT is reset and the registered message shows.
			if (!CToo.CheckTrial(true)) {
				if (CurrentMenu == c.c.j) {
					MenuBack();
				}
				CGame.ajn.SetValue("Menu", "ForceT", 0d);
				Warning(string.Format(CMenuSys.GetText("Registered", true), CToo.b), "Info");
			} else {
				WarningGT("FailedKey", null);
			}
		}
		ContactingServer = false;
	}

	/// <summary>
	/// Newer-build notice with download and changelog buttons.
	/// </summary>
	private void NewVersion() {

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 284;
		float Width = 300;
		float Size = 60;

		Rect NewVersion = new Rect(OffsetX, OffsetY, Width, Size);
		float GapValue = NewVersion.height * 1.5f;
		NewVersion.x -= NewVersion.width * 0.5f;

		Title("NewVersion");
		AddBg(NewVersion);

		// Need Newer version
		CGui.SetFontSize(20f, b.p.b);
		CGui.Text(CToo.BreakLine(CMenuSys.GetText("NewVersionOnWeb", true), 40, null), NewVersion, true, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
		CGui.SetFontSize(15f, b.p.b);

		// Download Now
		NewVersion.y += GapValue;
		if (ButtonGT(NewVersion, "DownloadNow")) {
			string FName = "_NewBuild.exe";
			Application.OpenURL(string.Format("http://www.gamestudio.example/download.php?DungeonGuardians{0}", FName));
		}

		// ChangeLog
		NewVersion.y += GapValue;
		// The changelog button appears only when CToo.E holds more than one character.
		if (CToo.E.Length > 1 && ButtonGT(NewVersion, "Changelog")) {
			Application.OpenURL(CToo.E);
		}

		// Back Button
		BgBottom = NewVersion.y + NewVersion.height;
		BackButton();

		// Show install info
		BuildInfo();
	}

	/// <summary>
	/// Shown when a locked save is chosen; offers a button that starts the account check.
	/// </summary>
	private void Locked() {

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 284;
		float Width = 300;
		float Size = 60;

		Rect NewVersion = new Rect(OffsetX, OffsetY, Width, Size);
		float GapValue = NewVersion.height * 1.5f;
		NewVersion.x -= NewVersion.width * 0.5f;

		Title("InvalidKeyTitle");
		AddBg(NewVersion);

		// Save locked
		CGui.SetFontSize(20f, b.p.b);
		CGui.Text(CToo.BreakLine(CMenuSys.GetText("SaveLocked", true), 40, null), NewVersion, true, CGui.S.A, CGui.S.A, (GUIStyle)null, 5f);
		CGui.SetFontSize(15f, b.p.b);

		// Check account
		NewVersion.y += GapValue * 2;

		// While CToo.cgf is set a waiting button replaces the check button.
		if (CToo.cgf) {
			WaitingButton(NewVersion);
		} else if (ButtonGT(NewVersion, "CheckAccount")) {
			CGame.Get().StartCoroutine(CToo.CheckNewBuild(CToo.a.B, null));
		}

		// Back Button
		BgBottom = NewVersion.y + NewVersion.height;
		BackButton();
	}

	/// <summary>
	/// Language picker built from the language files found on disk; choosing one reloads the menu
	/// texts.
	/// </summary>
	private void Language() {

		// list all language
		if (LanguageNames == null) {
			LanguageNames = CToo.FindAllFiles("Menu", "Lang_*.txt", "Languages");
			for (int i = 0; i < LanguageNames.Length; i++) {
				// Drops the five-character prefix and the extension, so Lang_English.txt becomes
				// English; the list is then sorted.
				LanguageNames[i] = CTooFile.PutExt(LanguageNames[i].Substring(5), string.Empty);
			}
			Array.Sort(LanguageNames);
		}

		float OffsetX = 1024 * 0.5f;
		float OffsetY = 234;
		float Width = 350;

		Rect Line1 = new Rect(OffsetX - Width * 0.5f, OffsetY, Width, 45);
		float GapV = Line1.height + 5;

		// Fewer than six languages are centred vertically in a six-row area.
		if (LanguageNames.Length < 6) {
			Line1.y += GapV * (6 - LanguageNames.Length) * 0.5f;
		}

		Title("ChooseLanguage");
		AddBg(Line1);

		for (int i = 0; i < LanguageNames.Length; i++) {

			// Language name
			if (Button(Line1, LanguageNames[i], false)) {
				CGame.m_Language = LanguageNames[i];
				CMenuSys.ParseLanguageFile("Menu", CGame.m_Language, 0);
			}
			Line1.y += GapV;
		}

		BgBottom = Line1.y;

		// Back button
		BackButton(c.b.B);
	}

	/// <summary>
	/// Stack node pairing a draw delegate with its menu id; Id is set by the CMenuManager
	/// constructor after creation.
	/// </summary>
	private class MenuEntry : CChainElement {
		internal MenuAction Draw;
		internal global::c.C Layer;
		internal global::c.c Id;
		internal MenuEntry(MenuAction Function) {
			this.Draw = Function;
			this.Layer = global::c.C.A;
		}
	}

	/// <summary>
	/// Wizard steps in order; CreationStep moves through them with ++ and --, and the numeric value
	/// also forms the CcPass title key.
	/// </summary>
	private enum CreationPass {
		Race,
		Gender,
		Name,
		Class,
		Specialization,
		Portrait,
		Voice,
		Points
	}

	/// <summary>
	/// Order matches BindModeNames, whose index picks the mode.
	/// </summary>
	private enum KeyBindingMode {
		Base,
		Abilities,
		Editor
	}

	/// <summary>
	/// Parameterless callback used for screen drawing and confirmation actions; FindMenu looks
	/// menus up by the method name behind it.
	/// </summary>
	private delegate void MenuAction();
}
