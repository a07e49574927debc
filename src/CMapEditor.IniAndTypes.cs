/*
 * Rebuilds a per-slot table of labels for random-kind items found on every level, in cell items
 * and in mob loot, and stores or restores editor view settings in the "Editor" ini section. Struct
 * x is a one-cell clipboard plus a selected location. Init must run before its other methods,
 * because bog and boh start null. Paste writes the clipboard into a cell and, unless moving, keeps
 * the old contents as the new clipboard, so repeated Undo flips between the two states.
 */
using UnityEngine;

internal partial class CMapEditor : MonoBehaviour
{
	internal void FindAllTargetedRandom (bool Force = false)
	{
		// The scan is skipped while blt and C match the values cached in aj and aL from the last
		// run, unless Force is set.
		if (blt == aj && aL == C && !(Force)) {
			return;
		}
		aj = blt;
		aL = C;
		aK = ak = 0;

		// On the first call the arrays are allocated, and bof marks each slot that some entry of
		// CGame.ant maps to through SlotIndex. Later calls only clear the labels.
		if (boe == null) {
			boe = new string[bil.Length];
			bof = new bool[bil.Length];
			var types = CGame.ant;
			int rows = types.GetLength(0);
			int cols = types.GetLength(1);
			for (int row = 0; row < rows; row++) {
				for (int col = 0; col < cols; col++) {
					bof[SlotIndex[(int) types[row, col]]] = true;
				}
			}
		} else {
			for (int i = 0; i < boe.Length; i++) {
				boe[i] = null;
			}
		}

		for (int levelIndex = 0; levelIndex < bhu.m_NbLevel; levelIndex++) {
			CLevel level = bhu.m_Levels[levelIndex];
			for (int row = 0; row < level.ayv; row++) {
				for (int col = 0; col < level.ayw; col++) {
					// Cells are stored row-major. With ayw = 10, row 2 and col 3 read azb[23].
					CLevel.m cell = level.azb[row * level.ayw + col];
					if (!(CLevel.Valid(cell))) {
						continue;
					}
					if (cell.bdp != null) {
						foreach (CItem item in cell.bdp) {
							if (item.axi.axt == CItemDesc.Z.d) {
								int subId;
								global::b.c kind;
								UnpackRandomSubId(item.GetExtendedSubId(), out subId, out kind);
								AddTargetedRandom(subId, kind, item.B, item.axj, levelIndex);
							}
						}
					}
					if (cell.bdz != null) {
						foreach (CMob mob in cell.bdz.bun) {
							if (mob.brm == null) {
								continue;
							}
							foreach (CLoot loot in mob.brm) {
								if (loot.A.axt == CItemDesc.Z.d) {
									int subId;
									global::b.c kind;
									UnpackRandomSubId(loot.SubId, out subId, out kind);
									AddTargetedRandom(subId, kind, loot.Level, loot.Quality, levelIndex);
								}
							}
						}
					}
				}
			}
		}

		// Marked slots that are still unlabelled after the scan get their bil name followed by "
		// -".
		for (int i = 0; i < boe.Length; i++) {
			if (boe[i] == null && bof[i]) {
				boe[i] = bil[i] + " -";
			}
		}
	}

	internal void SaveIni (CTooIni Ini)
	{
		Ini.SetValue("Editor", "Level", C);

		Ini.SetValue("Editor", "1stRow", d);
		Ini.SetValue("Editor", "1stCol", E);
		Ini.SetValue("Editor", "CamHeight", CamHeight);

		Ini.SetValue("Editor", "BoostAmbient", AmbientOn);

		Ini.SetValue("Editor", "ViewLight", EdLight);
	}

	internal void LoadIni (CTooIni Ini)
	{
		// With no saved value, the level defaults to 0, the first row and column to -1 and the
		// camera height to 50. SeeLevel is kept equal to C.
		C = Ini.GetInt("Editor", "Level", 0);
		SeeLevel = C;

		d = Ini.GetInt("Editor", "1stRow", -1);
		E = Ini.GetInt("Editor", "1stCol", -1);
		CamHeight = Ini.GetFloat("Editor", "CamHeight", 50);

		// The value goes through SetAmbient rather than a direct assignment to AmbientOn.
		SetAmbient(Ini.GetBool("Editor", "BoostAmbient", true));

		EdLight = Ini.GetBool("Editor", "ViewLight", true);
	}

	internal enum u : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
	}

	internal enum v : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	internal enum V : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
	}

	private enum w : int
	{
		A = 0,
		a = 1,
	}

	private enum W : int
	{
		A = 0,
		a = 1,
	}

	private enum y : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	private enum z : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	private enum X : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
		E = 8,
		e = 9,
		F = 10,
		f = 11,
	}

	private enum Z : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	internal struct x
	{
		/// <summary>
		/// Static, so it is shared by every x. Set copies it into the instance field a, and it
		/// moves from a to B once. The first Set while it is a records a, and later ones record B.
		/// </summary>
		internal static Y A;
		internal CLevel.m bog;
		internal CLocation boh;
		internal Y a;

		internal enum Y : int
		{
			A = 0,
			a = 1,
			B = 2,
		}

		internal void Init ()
		{
			bog = new CLevel.m();
			bog.CreateArrays();

			boh = new CLocation();
			boh.bej = -1;
		}

		internal void Set (int level, int row, int col, CLevel.m cell)
		{
			bog.Copy(cell);
			boh.Set(level, row, col, global::b.v.C, false);

			this.a = x.A;
			if (x.A == Y.a) {
				x.A = Y.B;
			}
		}

		internal void Select (int level, int row, int col)
		{
			boh.Set(level, row, col, global::b.v.C, false);
		}

		/// <summary>
		/// bej is -1 when nothing is selected.
		/// </summary>
		internal bool Selected ()
		{
			return boh.bej >= 0;
		}

		internal void Unselect ()
		{
			boh.bej = -1;
		}

		internal bool Unselect (int level, int row, int col)
		{
			if (level == boh.bej && row == boh.a && col == boh.B) {
				Unselect ();
				return true;
			}
			return false;
		}
        internal bool Selected(int level, int row, int col)
        {
            return level == boh.bej && row == boh.a && col == boh.B;
        }

		internal void Copy ()
		{
			bog.Copy(bhu.GetCell(boh));
		}

		internal void Undo ()
		{
			Paste(boh, false);
		}

		internal void Paste (CLocation location, bool move = false, bool skipItemInit = false)
		{
			// The flag stays raised for the whole paste and is cleared on each exit.
			Game.amu.bks = true;
			CLevel level = bhu.GetLevel(location.bej);
			CLevel.m cell = bhu.GetCell(location);
			if (!(CLevel.Valid(cell))) {
				if (!(CLevel.Valid(bog))) {
					Game.amu.bks = false;
					return;
				}
				cell = new CLevel.m();
				// Cell index relative to the level origin (ayz, d). With ayz = 5, d = 2 and ayw =
				// 10, location (8, 4) maps to 3*10 + 2 = 32.
				level.azb[(location.a - level.ayz) * level.ayw + (location.B - level.d)] = cell;
				cell.CreateArrays();
			} else {
				// XP is counted with true before the change and again with false after it, so the
				// two calls bracket the swap.
				CGame.Get().amu.CountXpInCell(cell, Game.amu.m_MobLevel, true);
			}
			var backup = new CLevel.m();
			backup.CreateArrays();
			backup.Copy(cell);
			cell.ClearAll3dObj(false);
			cell.bdz = null;
			cell.Copy(bog);

			if (!(move)) {
				bog = backup;  // so we can toggle back and forth
			}

			// The mob group and the items are detached while SetCell rebuilds the cell, then put
			// back afterwards.
			var mobGroup = cell.bdz;
			cell.bdz = null;
			var items = cell.bdp;
			cell.bdp = null;

			level.SetCell(location.a - level.ayz, location.B - level.d, CEnv.p.A, (int) cell.bdm.A, (int) (cell.bdl == 0 ? 0 : cell.bdm.bat + 1), 0, global::b.Y.B);
			if (mobGroup != null) {
				cell.bdz = mobGroup;
				if (mobGroup.bun != null) {
					if (move) {
						// Moving relocates the group but keeps its facing, bek.
						var facing = mobGroup.bul.bek;
						mobGroup.bul.Set(location);
						mobGroup.bul.bek = facing;
						mobGroup.SetLocation(mobGroup.bul, false, 0, false);
					}
					foreach (CMob mob in mobGroup.bun) {
						mob.Init(mobGroup, mob.brb.bsp, ((CEntity) mob).B, cell, mob.aft, mob.afs, true);
					}
					cell.FinalizeMob(true);
				}
			}
			if (items != null) {
				cell.bdp = items;
				if (!(skipItemInit)) {
					foreach (CItem item in items) {
						item.Init(item.axi, item.B, item.axj, item.GetExtendedSubId(), location.bej, location.a, location.B, cell, item.afs);
					}
				}
			}
			CGame.Get().amu.CountXpInCell(cell, Game.amu.m_MobLevel, false);
			Game.amu.bks = false;
		}
	}
}
