using UnityEngine;

class CLocation : CChainElement
{
  internal static CMap G;

  internal int LevelNum;
  internal int Row, Col;
  internal CLevel.CWall.EDir Wall;

  internal CLocation()
  {
  }

  internal CLocation(CTooFile Fp)
  {
    Load(Fp);
  }

  internal CLocation(
    int Level, int Row, int Col, CLevel.CWall.EDir Wall = CLevel.CWall.EDir.NONE, bool Relative = false)
  {
    Set(Level, Row, Col, Wall, Relative);
  }

  internal CLocation(int Level, int Row, int Col, bool Relative)
  {
    Set(Level, Row, Col, CLevel.CWall.EDir.NONE, Relative);
  }

  internal CLocation(CLocation Loc)
  {
    Set(Loc);
  }

  /// <summary>
  /// Must match Load: three shorts, then one byte. Values outside the short range wrap.
  /// </summary>
  internal void Save(CTooFile Fp)
  {
    Fp.WriteShort((short)LevelNum);
    Fp.WriteShort((short)Row);
    Fp.WriteShort((short)Col);
    Fp.WriteByte((byte)Wall);
  }

  internal void Load(CTooFile Fp)
  {
    LevelNum = Fp.ReadShort();
    Row = Fp.ReadShort();
    Col = Fp.ReadShort();
    Wall = (CLevel.CWall.EDir)Fp.ReadByte();
  }

  internal void Set(
    int LevelNum, int Row, int Col, CLevel.CWall.EDir Wall = CLevel.CWall.EDir.NONE, bool Relative = false)
  {
    this.LevelNum = LevelNum;
    this.Row = Row;
    this.Col = Col;
    this.Wall = Wall;
    if (Relative)
    {
      // Relative coordinates are offset by the level's own Row and Col, so G must be set and
      // LevelNum must index aLevels.
      CLevel Lv = G.aLevels[LevelNum];
      this.Row += Lv.Row;
      this.Col += Lv.Col;
    }
  }

  internal void Set(CLocation Loc)
  {
    LevelNum = Loc.LevelNum;
    Row = Loc.Row;
    Col = Loc.Col;
    Wall = Loc.Wall;
  }

  /// <summary>
  /// Unlike Match, the wall is ignored unless asked for.
  /// </summary>
  internal bool SameThan(CLocation Loc, bool MatchWall = false)
  {
    return LevelNum == Loc.LevelNum
      && Row == Loc.Row && Col == Loc.Col
      && ( !MatchWall || Wall == Loc.Wall );
  }

  internal void Move(int DeltaLevel, int DeltaRow, int DeltaCol)
  {
    LevelNum += DeltaLevel;
    Row += DeltaRow;
    Col += DeltaCol;
  }

  internal void Move(CLevel.CWall.EDir Wall) { Move(CLevel.GetDir(Wall)); }

  /// <summary>
  /// z moves the row and x the column. y is ignored and fractions truncate toward zero.
  /// </summary>
  internal void Move(Vector3 Dir)
  {
    Row += (int)Dir.z;
    Col += (int)Dir.x;
  }

  internal bool InZone(int FromLevel, bool Zoned)
  {
    if (LevelNum != FromLevel)
      return false;

    if (Zoned)
    {
      CLevel.CMapCell MC = G.GetCell(this);
      // A position with no cell counts as outside the zone.
      if (MC == null || MC.Zone != G.ZoneCur)
        return false;
    }

    return true;
  }

  internal bool Match(int Level, int Row, int Col)
  {
    return
      Level == LevelNum
      && Row == this.Row && Col == this.Col;
  }

  internal bool Match(
    CLocation Other, bool MatchWall = true)
  {
    return
      Other.LevelNum == LevelNum
      && Other.Row == Row && Other.Col == Col
      && ( !MatchWall || Other.Wall == Wall );
  }

  /// <summary>
  /// No square root: 3 rows and 4 columns apart gives 25, so compare against a squared radius.
  /// </summary>
  internal int GetSquareDist(CLocation Other)
  {
    int DistRow = Row - Other.Row;
    int DistCol = Col - Other.Col;
    return ( DistRow * DistRow + DistCol * DistCol );
  }

  // Saves location to save string for save game
  internal string ToSaveString()
  {
    // Values are 1-based except the wall: level 0, row 4, col 7, wall 2 gives "1 5 8 2".
    return
      ( LevelNum + 1 ) + " " + ( Row + 1 ) + " " + ( Col + 1 )
      + " " + (int)Wall;
  }

  public override string ToString()
  {
    return
      "L" + ( LevelNum + 1 ) + " R" + ( Row + 1 ) + " C" + ( Col + 1 )
      + " " + CMenuSys.GetText(
        CLevel.DecodeMapStr[(int)Wall], 0 );
  }

  // Show coordinates with wall name for teleporter.
  internal string TipForTeleporter()
  {
    return
      "L" + ( LevelNum + 1 ) + " R" + ( Row + 1 ) + " C" + ( Col + 1 )
      + " " + CMenuSys.GetText(
        CLevel.DecodeMapToChk[(int)Wall], 0 );
  }
}


class CLoot : CChainElement
{
  internal CItemDesc Desc;
  internal int Level;
  internal CItemDesc.EQuality Quality;  // For special nArmor.
  internal short SubId;  // For scroll & ide, this is essence level.

  internal CLoot(CTooFile Fp)
  {
    int ItemGroup = Fp.ReadByte();
    int Id = Fp.ReadShort();
    // The saved id goes through aiIDToConstId before indexing its group's description table, so
    // both tables must hold that group and id.
    Desc = CGame.Inst.adIDToDesc[ItemGroup][CGame.Get().aiIDToConstId[ItemGroup][Id]];
    Level = Fp.ReadShort();
    Quality = (CItemDesc.EQuality)Fp.ReadByte();
    SubId = (short)Fp.ReadShort();
  }

  internal CLoot(CItemDesc Desc, int Level, CItemDesc.EQuality Quality, short SubId)
  {
    this.Desc = Desc;
    this.Level = Level;
    this.Quality = Quality;
    this.SubId = SubId;
  }

  internal CLoot(CLoot Src)
  {
    this.Desc = Src.Desc;
    this.Level = Src.Level;
    this.Quality = Src.Quality;
    this.SubId = Src.SubId;
  }

  /// <summary>
  /// Same order as the loading constructor: group byte, id short, level short, quality byte, sub-id
  /// short.
  /// </summary>
  internal void Save(CTooFile Fp)
  {
    Fp.WriteByte((byte)Desc.enGroup);
    Fp.WriteShort((short)Desc.enId);
    Fp.WriteShort((short)Level);
    Fp.WriteByte((byte)Quality);
    Fp.WriteShort(SubId);
  }
}
