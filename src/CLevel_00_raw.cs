/*
 * Holds a map position (level index bej, row a, column B, and a b.v value bek) and a loot entry,
 * each with a fixed binary save/load layout. CLocation also offers relative placement, comparison,
 * movement, distance and display strings. Relative Set and zoned InZone read the static map G, so
 * G must be assigned before either is used.
 */
using UnityEngine;

class CLocation : CChainElement
{
  internal static CMap G;

  internal int bej;
  internal int a, B;
  internal b.v bek;

  internal CLocation()
  {
  }

  internal CLocation(CTooFile Fp)
  {
    Load(Fp);
  }

  internal CLocation(
    int Level, int Row, int Col, b.v Wall = b.v.C, bool Relative = false)
  {
    Set(Level, Row, Col, Wall, Relative);
  }

  internal CLocation(int Level, int Row, int Col, bool Relative)
  {
    Set(Level, Row, Col, b.v.C, Relative);
  }

  internal CLocation(CLocation Loc)
  {
    Set(Loc);
  }

  /// <summary>
  /// Writes three shorts then one byte, the exact order Load reads back; values beyond short range
  /// are truncated by the casts.
  /// </summary>
  internal void Save(CTooFile Fp)
  {
    Fp.WriteShort((short)bej);
    Fp.WriteShort((short)a);
    Fp.WriteShort((short)B);
    Fp.WriteByte((byte)bek);
  }

  internal void Load(CTooFile Fp)
  {
    bej = Fp.ReadShort();
    a = Fp.ReadShort();
    B = Fp.ReadShort();
    bek = (b.v)Fp.ReadByte();
  }

  internal void Set(
    int LevelNum, int Row, int Col, b.v Wall = b.v.C, bool Relative = false)
  {
    this.bej = LevelNum;
    this.a = Row;
    this.B = Col;
    this.bek = Wall;
    if (Relative)
    {
      // Relative coordinates are offset by the level's own Row and Col, so G must be set and
      // LevelNum must index m_Levels.
      CLevel Lv = G.m_Levels[LevelNum];
      this.a += Lv.Row;
      this.B += Lv.Col;
    }
  }

  internal void Set(CLocation Loc)
  {
    bej = Loc.bej;
    a = Loc.a;
    B = Loc.B;
    bek = Loc.bek;
  }

  /// <summary>
  /// Unlike Match, which compares bek by default, this ignores bek unless MatchWall is true.
  /// </summary>
  internal bool SameThan(CLocation Loc, bool MatchWall = false)
  {
    return bej == Loc.bej
      && a == Loc.a && B == Loc.B
      && ( !MatchWall || bek == Loc.bek );
  }

  internal void Move(int DeltaLevel, int DeltaRow, int DeltaCol)
  {
    bej += DeltaLevel;
    a += DeltaRow;
    B += DeltaCol;
  }

  internal void Move(b.v Wall) { Move(CLevel.GetDir(Wall)); }

  /// <summary>
  /// Only row and column change: z feeds a and x feeds B, with fractions truncated toward zero, so
  /// z = -0.5 moves nothing.
  /// </summary>
  internal void Move(Vector3 Dir)
  {
    a += (int)Dir.z;
    B += (int)Dir.x;
  }

  /// <summary>
  /// Fails on a level mismatch before touching G; with Zoned, a null cell or a zone other than
  /// G.ZoneCur also fails.
  /// </summary>
  internal bool InZone(int FromLevel, bool Zoned)
  {
    if (bej != FromLevel)
      return false;

    if (Zoned)
    {
      CLevel.m MC = G.GetCell(this);
      if (MC == null || MC.Zone != G.ZoneCur)
        return false;
    }

    return true;
  }

  internal bool Match(int Level, int Row, int Col)
  {
    return
      Level == bej
      && Row == this.a && Col == this.B;
  }

  internal bool Match(
    CLocation Other, bool MatchWall = true)
  {
    return
      Other.bej == bej
      && Other.a == a && Other.B == B
      && ( !MatchWall || Other.bek == bek );
  }

  /// <summary>
  /// Ignores the level, e.g. (a=2, B=3) against (5, 7) gives 9 + 16 = 25; squared values compare
  /// without a square root.
  /// </summary>
  internal int GetSquareDist(CLocation Other)
  {
    int DistRow = a - Other.a;
    int DistCol = B - Other.B;
    return ( DistRow * DistRow + DistCol * DistCol );
  }

  // Saves location to save string for save game
  internal string ToSaveString()
  {
    // Coordinates become 1-based but bek stays raw, e.g. bej 0, a 4, B 9 gives "1 5 10 " followed
    // by bek.
    return
      ( bej + 1 ) + " " + ( a + 1 ) + " " + ( B + 1 )
      + " " + (int)bek;
  }

  /// <summary>
  /// bek indexes CLevel.DecodeMapStr, so it must be within that array.
  /// </summary>
  public override string ToString()
  {
    return
      "L" + ( bej + 1 ) + " R" + ( a + 1 ) + " C" + ( B + 1 )
      + " " + CMenuSys.GetText(
        CLevel.DecodeMapStr[(int)bek], 0 );
  }

  // Show coordinates with wall name for teleporter.
  internal string TipForTeleporter()
  {
    return
      "L" + ( bej + 1 ) + " R" + ( a + 1 ) + " C" + ( B + 1 )
      + " " + CMenuSys.GetText(
        CLevel.DecodeMapToChk[(int)bek], 0 );
  }
}


class CLoot : CChainElement
{
  internal CItemDesc A;
  internal int Level;
  internal CItemDesc.cb Quality;  // For special nArmor.
  internal short SubId;  // For scroll & ide, this is essence level.

  /// <summary>
  /// Reads group byte, Id short, Level short, Quality byte, SubId short, matching Save. The Id is
  /// mapped through aqc[ItemGroup] to an index into arf[ItemGroup].
  /// </summary>
  internal CLoot(CTooFile Fp)
  {
    int ItemGroup = Fp.ReadByte();
    int Id = Fp.ReadShort();
    A = CGame.ajd.arf[ItemGroup][CGame.Get().aqc[ItemGroup][Id]];
    Level = Fp.ReadShort();
    Quality = (CItemDesc.cb)Fp.ReadByte();
    SubId = (short)Fp.ReadShort();
  }

  internal CLoot(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId)
  {
    this.A = Desc;
    this.Level = Level;
    this.Quality = Quality;
    this.SubId = SubId;
  }

  internal CLoot(CLoot Src)
  {
    this.A = Src.A;
    this.Level = Src.Level;
    this.Quality = Src.Quality;
    this.SubId = Src.SubId;
  }

  internal void Save(CTooFile Fp)
  {
    Fp.WriteByte((byte)A.enGroup);
    Fp.WriteShort((short)A.enId);
    Fp.WriteShort((short)Level);
    Fp.WriteByte((byte)Quality);
    Fp.WriteShort(SubId);
  }
}
