/*
 * Wraps a StringBuilder so game text can be built with + and * operators. Every operator appends
 * to its left operand and returns it, so an expression such as Sb + x changes Sb itself. Item and
 * loot operands are written as a bracketed type name followed by the item name. Level, sub id and
 * quality details are added through AddItemSubIdTip only when one of them differs from its
 * default.
 */
using System;
using System.Text;
//////////////////////////////////////////////////////////////////////////////// CStringBuilder
class CStringBuilder {
	internal StringBuilder	StrBld;
//-------------------------------------------------------------------------------------
 internal CStringBuilder()
			  {
				StrBld = new StringBuilder();
			  }
 internal CStringBuilder(int Capacity)
			  {
				StrBld = new StringBuilder(Capacity);
			  }
//--------------------------------------------------------- get,set_Length
 internal int Length
	{
	get { return StrBld.Length; }
	set { StrBld.Length = value; }
	}
//-------------------------------------------------------------------------------- AddItemSubIdTip
// append the 2 parameters depending on the item
 internal void AddItemSubIdTip(CItemDesc Item, int Level, CItemDesc.cb Quality, short SubId)
  {
  // Level goes first with no separator. For the item type Z.d the sub id is unpacked into a phase,
  // shown one-based, and a slot name. Other types show "id.N" whenever the sub id or the quality
  // is non-default, so Level 3 with SubId 2 gives "3 id.2".
  if (Level != 0)
	StrBld.Append(Level);

  if (Item.axt == CItemDesc.Z.d)
	 {
		int			Phase;
		b.c			NewHand;

		CMapEditor.UnpackRandomSubId(SubId, out Phase,out NewHand);
		StrBld.Append("\n"+ CMenuSys.GetText(c.b.aa,0) +" "+ (Phase + 1));
		StrBld.Append("\n"+ CMenuSys.GetText(c.b.BF,0) +": "+ CMapEditor.bil[CMapEditor.SlotIndex[(int)NewHand]]);
	 }
	else {
	  if ((SubId != 0) || (Quality != CItemDesc.cb.a))
		 {
		 if (Level != 0)
			StrBld.Append(" ");
		 StrBld.Append("id."+ SubId);
		 }
	  }

  // Quality gets its own line only when it is not the default cb.a.
  if (Quality != CItemDesc.cb.a)
	 {
		StrBld.Append("\n"+ CMenuSys.GetText(c.b.Be,0) +": "+ CItemDesc.GetName(Quality));
	 }
  }
//------------------------------------------------------------------------------ ToString
public override String ToString()
	{
	return StrBld.ToString();
	}
//----------------------------------------------- operator+
// allow add string to CStringBuilder, needed in CSCriptInterpret::PrintTheResult
public static CStringBuilder operator+(CStringBuilder SbA, CStringBuilder SbB)
  {
  // Appending the builder as an object appends its current text. The left operand is modified and
  // returned, so chained additions keep writing into it.
  SbA.StrBld.Append(SbB);
  return SbA;
  }
public static CStringBuilder operator+(CStringBuilder Sb, String Str)
  {
  Sb.StrBld.Append(Str);
  return Sb;
  }
public static CStringBuilder operator+(CStringBuilder Sb, int i)
  {
  Sb.StrBld.Append(i);
  return Sb;
  }
public static CStringBuilder operator+(CStringBuilder Sb, char c)
  {
  Sb.StrBld.Append(c);
  return Sb;
  }

// support the item to be pushed on the stack
public static CStringBuilder operator+(CStringBuilder Sb, CItem Item)
  {
  Sb += "["+ CMapEditor.ItemTexts[(int)Item.axi.axt] +"] "+ CMenuSys.GetText(Item.axi.axu,true,0); // get the Name of the item
  // The details are added only when an index, level, quality or the Z.d type gives them something
  // to show, so a plain item prints just "[type] name".
  if ((Item.B != 0) || (Item.axl != 0) || (Item.axi.axt == CItemDesc.Z.d)
	 || (Item.axj != CItemDesc.cb.a)) /*E_NORMAL*/
	 {
	 Sb += " ";
	 Sb.AddItemSubIdTip(Item.axi, Item.B, Item.axj, Item.GetExtendedSubId());
	 }

  return Sb;
  }
//-----------------------------------------------------------------------------------
public static CStringBuilder operator+(CStringBuilder Sb, CLoot Loot)
  {
  Sb += "["+ CMapEditor.ItemTexts[(int)Loot.A.axt] +"] "+ CMenuSys.GetText(Loot.A.axu,true,0); // get the Name of the item
  // Uses the same layout as the item operator, with level, sub id and quality taken straight from
  // the loot entry.
  if ((Loot.Level != 0) || (Loot.SubId != 0) || (Loot.A.axt == CItemDesc.Z.d)
	 || (Loot.Quality != CItemDesc.cb.a)) /*E_NORMAL*/
	 {
	 Sb += " ";
	 Sb.AddItemSubIdTip(Loot.A, Loot.Level, Loot.Quality, Loot.SubId);
	 }
  return Sb;
  }
//-----------------------------------------------------------------------------------operator+
 // support the Mob to be pushed on the Stack
public static CStringBuilder operator+(CStringBuilder Sb, CMob Mob)
  {
  Sb += Mob.ToString();
  return Sb;
  }
//-------------------------------------------------------- operator*
public static CStringBuilder operator*(CStringBuilder Sb, int NbDuplicate)
  {
  String Str;

  // The result holds NbDuplicate copies in total: "ab" * 3 copies the text once and appends it
  // twice, giving "ababab". A count of 0 or 1 leaves the content unchanged. Capacity is raised
  // first so that the appends need no further growth.
  if (Sb.StrBld.Capacity < (Sb.Length * NbDuplicate))
	 Sb.StrBld.Capacity = Sb.Length * NbDuplicate;

  Str = Sb.ToString();
  for (int Cnt=0; Cnt<(NbDuplicate-1); Cnt++)
	 Sb.StrBld.Append(Str);
  
  return Sb;
  }

}//////////////////////////////////////////////////////////////////// End of CStringBuilder
