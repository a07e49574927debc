/*
 * Loads a class specialization from two ini files: its base abilities with point costs, and its
 * talents with parts, ranks, granted or replaced abilities and prerequisites. It also builds
 * talent tooltips. Tooltip text comes from localized templates whose {…} tags are filled from the
 * talent's parts and abilities, evaluated against a CToon. Filling a tag writes the variables
 * NbActive, TalentX and NbStack on that Toon first. Descriptions and tooltips are built in the
 * shared builders CGame.akh and CGame.akg, so each result must be consumed before the next call
 * reuses the builder.
 */
using UnityEngine;
using System;

class CSpecialization
{
	internal class Talent
	{
		internal string Name;
		internal string IconName;
		/// <summary>
		/// Parallel to PartRanks: PartRanks[i] is the rank count parsed for Parts[i].
		/// </summary>
		internal CTalentDesc[] Parts;
		internal int[] PartRanks;
		internal Talent RequiredTalent;
		internal CAbilityDesc[] Abilities;
		internal CAbilityDesc[] ReplacedAbilities;
		internal int Index;
		internal int PointRequired;

		/// <summary>
		/// The highest rank among the parts, and at least 1 even when the talent has no parts.
		/// </summary>
		internal int NbRank;
		/// <summary>
		/// Defaults to the required talent's NbRank unless the Require entry gives an explicit
		/// rank.
		/// </summary>
		internal int RequiredRank;

		internal Texture2D IconTexture;

		public override string ToString()
		{
			return Name;
		}

		internal Texture2D GetIcon()
		{
			// The texture is cached after the first lookup. The fallbacks run only when no file
			// exists under Gui/Abilities for IconName.
			if (IconTexture == null)
			{
				IconTexture = CGui.LoadTexture("Gui/Abilities/" + IconName, false);
				if (IconTexture == null)
				{
					if (Abilities != null) IconTexture = Abilities[0].zm;
					else IconTexture = CGui.GetTexture(CGui.q.i, CGui.r.A);
				}
			}
			return IconTexture;
		}

		internal int GetNbRank()
		{
			return NbRank;
		}

		/// <summary>
		/// The returned builder is shared and is cleared on every call. GetToolTip builds in a
		/// different shared builder (akg), so embedding this result there does not overwrite it.
		/// </summary>
		internal CStringBuilder FormatDescription(string Text, int Rank, CToon Toon)
		{
			CGame.akh.Length = 0;
			CToo.BreakLine(FormatDescriptionSub(Text, Rank, Toon), 40 /*max width*/, CGame.akh);
			return CGame.akh;
		}

		/// <summary>
		/// Copies Text to the result and replaces each {…} tag with a coloured value or an inline
		/// {Err: …} message. Rank is capped at GetNbRank, so values scale by Rank/NbRank. A '{'
		/// with no closing '}' logs a warning and returns only the text before it.
		/// </summary>
		internal string FormatDescriptionSub(string Text, int Rank, CToon Toon)
		{
			int start = 0;
			int nbRank = GetNbRank();
			string result = string.Empty;

			// These Toon variables are what expressions in Eval tags and ability formulas read
			// while the description is formatted.
			Toon.SetVar("NbActive", 1);

			for (int pos = 0; pos < Text.Length; pos++)
			{
				// Reset on every character because an ability tag (below) overwrites TalentX with
				// that ability's own scale.
				Toon.SetVar("TalentX", (float)(Mathf.Min(Rank, nbRank)) / nbRank);
				if (Text[pos] == '{')
				{
					int end = pos;
					result += Text.Substring(start, end - start);
					start = end + 1;
					// A '{' as the last character counts as unclosed.
					end = start < Text.Length ? Text.IndexOf('}', start) : -1;
					if (end >= 0)
					{
						string tag = Text.Substring(start, end - start);
						string[] tokens = CToo.GetToken(tag, ' ');

						if (tokens[0] == "Eval")
						{
							// Substring(5) skips the leading "Eval " and evaluates the rest with
							// the Toon's variables.
							result += CInterpreter.Eval(tag.Substring(5), Toon.GetVariables());
						}
						else if (tokens[0] == "TalentX" && Parts != null)
						{
							// Form {TalentX [B] [n]}: n is a 1-based index into the first part's
							// Scale array, and "B" selects the unfriendly colour. When n fails to
							// parse, TryParse leaves 0, so the first scaler is still used after
							// the error text.
							int scalerIndex = 0;
							if (tokens.Length > 2)
							{
								if (int.TryParse(tokens[2], out scalerIndex)) scalerIndex--;
								else result += "{Err: '" + tokens[2] + "' isn't a number (from Talent '" + Name + "')}";
							}

							if (Parts.Length > 0 && Parts[0].Scale.Length > scalerIndex)
							{
								// Example: Scale 0.5, Rank 1, NbRank 2 gives 0.5*1/2*100 = 25,
								// shown as "25%". A Rank above NbRank is capped, so Rank 3 with
								// NbRank 2 shows 50%.
								int percent = Mathf.RoundToInt(Parts[0].Scale[scalerIndex] * Mathf.Min(Rank, nbRank) / nbRank * 100);
								if (tokens.Length > 1 && tokens[1] == "B") result += CGui.ColorTag(percent + "%", false);
								else result += CGui.ColorTag(percent + "%", true);
							}
							else result += "{Err: There are less than '" + (scalerIndex + 1) + "' effect scalers (from '" + tag + "' in Talent '" + Name + "')}";
						}
						else if (tokens[0] == "Talent" && Parts != null)
						{
							// Form {Talent PartName Condition Kind} or {Talent PartName Var
							// [G|other] [%]}. PartName is matched against each part's
							// _talentDesc_text_.
							if (tokens.Length > 1)
							{
								int partIndex;
								for (partIndex = 0; partIndex < Parts.Length; partIndex++)
								{
									if (Parts[partIndex]._talentDesc_text_ == tokens[1]) break;
								}
								if (partIndex < Parts.Length)
								{
									if (tokens.Length > 2)
									{
										if (tokens[2] == "Condition")
										{
											if (tokens.Length > 3)
											{
												CTalentDesc.CondKind condition = (CTalentDesc.CondKind)CToo.GetIndex(tokens[3], CTalentDesc.ConditionNames, "Condition mode", Name);
												CInterpreter.F expr = null;
												switch (condition)
												{
													default:
														result += "{Err: Condition '" + tokens[3] + "' not supported (from '" + tag + "' in Talent '" + Name + "')}"; break;
													case CTalentDesc.CondKind.HpRatio:
														expr = Parts[partIndex].NumHpCompare; break;
													case CTalentDesc.CondKind.ManaRatio:
														expr = Parts[partIndex].NumMpCompare; break;
													case CTalentDesc.CondKind.Random:
														expr = Parts[partIndex].NumRandCompare; break;
												}
												// Shows the absolute value of the part's compare
												// expression as a percent, coloured by the first
												// Apply entry's m_Friendly.
												if (expr != null) result += CGui.ColorTag(Mathf.RoundToInt(Mathf.Abs(Toon.Eval(expr)) * 100) + "%", Parts[partIndex].Apply[0].m_Friendly/*any*/);
											}
											else result += "{Err: No Condition Specified after '" + tag + "' in Talent '" + Name + "')}";
										}
										else if (tokens[2] == "Var")
										{
											if (Parts[partIndex].SetVarName != null)
											{
												float value = Toon.Eval(Parts[partIndex].SetVarTree);
												// The value is coloured good unless a fourth token
												// is present and is not "G". It is shown as a
												// percent only when a fifth token is "%". Example:
												// {Talent P Var G %} with value 0.25 shows "25%".
												bool good = (tokens.Length < 4 || tokens[3] == "G");
												bool percentMode = (tokens.Length > 4 && tokens[4] == "%");
												string shown;
												if (percentMode) shown = Mathf.RoundToInt(value * 100) + "%";
												else shown = Mathf.RoundToInt(value).ToString();
												result += CGui.ColorTag(shown, good);
											}
											else result += "{Err: No SetVar for Talent '" + Name + "')}";
										}
										else result += "{Err: Unknown Field '" + tokens[2] + "' (from '" + tag + "' in Talent '" + Name + "')}";
									}
									else result += "{Err: No Field Specified after '" + tag + "' in Talent '" + Name + "')}";
								}
								else result += "{Err: TalentPart '" + tokens[1] + "' isn't a Part of Talent '" + Name + "')}";
							}
							else result += "{Err: no TalentPart Specified after 'Talent' (from '" + tag + "' in Talent '" + Name + "')}";
						}
						else if (Parts != null)
						{
							string partName = null;
							if (tokens[0].Contains(":"))
							{
								string[] split = CToo.GetToken(tokens[0], ':');
								tokens[0] = split[0];
								partName = split[1];
							}

							int partIndex;
							for (partIndex = 0; partIndex < Parts.Length; partIndex++)
							{
								if (partName != null && partName != Parts[partIndex]._talentDesc_text_) continue;
								CAbilityDesc[] abilities = Parts[partIndex].Apply;
								int abIndex;
								for (abIndex = 0; abIndex < abilities.Length; abIndex++)
								{
									CAbilityDesc ability = abilities[abIndex];
									if (ability.yv == tokens[0])
									{
										// TalentX becomes the scale at the matching ability's
										// index in that part, times the capped rank fraction, so
										// the ability's formulas below see this talent's strength.
										Toon.SetVar("TalentX", Parts[partIndex].Scale[abIndex] * Mathf.Min(Rank, nbRank) / nbRank);
										Toon.SetVar("NbStack", 1);

										bool handled = false;
										// Named fields such as Dmg or DotLength are handled here.
										// Any other second token, or none, goes to the
										// effect-modifier display below.
										if (tokens.Length > 1)
										{
											handled = true;
											switch (tokens[1])
											{
												case "DotLength":
													result += CGui.ColorTag(CAbilityDesc.GetFormattedTime(ability.GetNbDotTick(Toon) * ability.E, "0.##"), "ffffff");
													break;
												case "Dmg":
													// For abilities passing Is(CAbilityDesc.r.H), the
													// damage is read between the two SetWeaponVariables
													// calls. Both calls must stay around the read.
													if (ability.Is(CAbilityDesc.r.H)) Toon.SetWeaponVariables(b.c.f);
													ability.SetVariables(Toon, 1);
													result += CGui.ColorTag(Mathf.RoundToInt(ability.GetDamage(Toon)).ToString(), ability.m_Friendly);
													if (ability.Is(CAbilityDesc.r.H)) Toon.SetWeaponVariables(b.c.F);
													break;
												case "DotTotalDmg":
													if (ability.Is(CAbilityDesc.r.H)) Toon.SetWeaponVariables(b.c.f);
													ability.SetVariables(Toon, 1);
													result += CGui.ColorTag(ability.GetTotalDotDamage(Toon, Toon.GetVariables(), null, 0).ToString(), ability.m_Friendly);
													if (ability.Is(CAbilityDesc.r.H)) Toon.SetWeaponVariables(b.c.F);
													break;
												case "DotEndDmg":
													ability.SetVariables(Toon, 1);
													result += CGui.ColorTag(((int)ability.GetDotDamageEnd(Toon.GetVariables())).ToString(), ability.m_Friendly);
													break;
												case "MaxStack":
													result += CGui.ColorTag((ability.ys).ToString(), "ffffff");
													break;
												case "ExtraTime":
													if (tokens.Length > 2)
													{
														if (ability.aaf.Length > 0)
														{
															// Form {Ability ExtraTime OtherAbility}: the other
															// ability's E, scaled by this ability's first aaf
															// expression, is shown as a time.
															float scale = Toon.Eval(ability.aaf[0].aau);
															CAbilityDesc otherAb = CGame.ajd.GetAbility(tokens[2], null, false, true);
															result += CGui.ColorTag(CAbilityDesc.GetFormattedTime(otherAb.E * scale, "0.##"), "ffffff");
														}
														else result += "{Err: no effect in '" + ability.yv + "'}";
													}
													else result += "{Err: no OtherAb specified}";
													break;

												default:
													handled = false;
													break;
											}
										}

										// Form {Ability [#d] [f|G|B]}. The mode token moves to
										// index 2 when #d is present.
										if (!handled)
										{
											if (ability.aaf.Length > 0)
											{
												uint effectIndex = 0, modeIndex = 1;
												if (tokens.Length > 1 && tokens[1][0] == '#')
												{
													// Only one digit is read, so "#1" selects effect 1.
													// When the index is too large, the error text is
													// added and effect 0 is used.
													effectIndex = (uint)tokens[1][1] - '0';
													modeIndex++;
													if (effectIndex >= ability.aaf.Length)
													{
														result += "{Err: Ability '" + tokens[0] + "' has less than '" + effectIndex + "' effects}"; effectIndex = 0;
													}
												}
												float effectValue = Toon.Eval(ability.aaf[effectIndex].aau);

												// "f" shows the raw absolute value with at most one
												// decimal, coloured good.
												if (tokens.Length > modeIndex && tokens[modeIndex] == "f") result += CGui.ColorTag(Mathf.Abs(effectValue).ToString("0.#"), true);
												else
												{
													// When aav is false the value is a multiplier shown
													// as its difference from 1: 1.15 shows "15%", and
													// 0.8 gives -20, shown as "20%" because the absolute
													// value is taken.
													if (!ability.aaf[effectIndex].aav) effectValue = (effectValue - 1) * 100;
													else if (ability.aaf[effectIndex].IsPercent()) effectValue *= 100;
													int rounded = Mathf.RoundToInt(effectValue);
													bool friendly = ability.m_Friendly;
													if (tokens.Length > modeIndex)
													{
														if (tokens[modeIndex] == "G") friendly = true;
														else if (tokens[modeIndex] == "B") friendly = false;
													}
													result += CGui.ColorTag(Mathf.Abs(rounded) + "%", friendly);
												}
											}
											else result += "{Err: Ability '" + tokens[0] + "' doesn't have Effect Modifier (from Talent '" + Name + "')}";
										}
										break;
									}
								}
								// Stops the part search once the ability was found in this part.
								if (abIndex < abilities.Length) break;
							}
							// partIndex reaches Parts.Length only when no searched part applied
							// the ability.
							if (partIndex == Parts.Length) result += "{Err: Ability '" + tokens[0] + "' isn't used by the Talent '" + Name + "'}";
						}
						else result += "{Talent '" + Name + "' doesn't have any part!}";

						// Literal copying resumes after the '}'.
						pos = start = end + 1;
					}
					else
					{
						Debug.LogWarning("Not Closing '}' in '" + Text + "'");
						return result;
					}
				}
			}
			// Appends the text after the last tag.
			if (start < Text.Length) result += Text.Substring(start, Text.Length - start);

			return result;
		}

		internal string GetName()
		{
			return CMenuSys.GetText("Tl" + Name, false);
		}
		/// <summary>
		/// Builds the title, rank, optional weapon line, the current and next-rank descriptions,
		/// the granted abilities' own tooltips, and the point and prerequisite requirements. The
		/// whole text is then line-broken at width 40.
		/// </summary>
		internal string GetToolTip(CToon Toon, CSpecialization Spec, int Rank, bool HasSpec)
		{
			CStringBuilder sb = CGame.akg;
			sb.Length = 0;

			string title = GetName();
			if (title != null)
			{
				string baseText = CMenuSys.GetText("Tb" + Name, false);
				string rankText = CMenuSys.GetText("Tr" + Name, false);

				sb += CGui.Bold(title);
				sb += "\n" + CMenuSys.GetText("TalentRank", true) + ": " + Rank + "/" + GetNbRank();

				// The weapon requirement appears only on a specialization's first talent. The
				// spec's WeaponTypes take precedence over the class's adl.
				if (Spec.Talents[0] == this && (Spec.WeaponTypes != null || Spec.ClassDesc.adl != null))
				{
					sb += "\n" + CMenuSys.GetText("CanWield", true) + ": ";
					CAbilityDesc.GetWeaponRequirement(sb, Spec.WeaponTypes != null ? Spec.WeaponTypes : Spec.ClassDesc.adl);
				}

				// An unlearned talent (Rank 0) is described at rank 1. The next-rank text is added
				// only when 0 < Rank < NbRank.
				if (baseText != null) sb += "\n\n" + FormatDescription(baseText, Rank > 0 ? Rank : 1, Toon) + "\n";
				if (rankText != null)
				{
					sb += "\n\n" + FormatDescription(rankText, Rank > 0 ? Rank : 1, Toon) + "\n";
					if (Rank > 0 && Rank < GetNbRank()) sb += "\n\n" + CMenuSys.GetText("TalentNextRank", true) + "\n" + FormatDescription(rankText, Rank + 1, Toon) + "\n";
				}
			}

			if (Abilities != null)
			{
				for (int abIndex = 0; abIndex < Abilities.Length; abIndex++)
				{
					// Without a localized title, ability tooltips are appended with no "new" or
					// "replaces" heading.
					if (title != null)
					{
						if (abIndex > 0) sb += "\n";
						if (ReplacedAbilities != null && ReplacedAbilities[abIndex] != null) sb += "\n" + CGui.Italic(string.Format(CMenuSys.GetText("TalentReplaceAb", true), ReplacedAbilities[abIndex].GetName()) + ":\n");
						else sb += "\n" + CGui.Italic(CMenuSys.GetText("TalentNewAb", true) + ":\n");
					}
					CAbilityDesc ability = Abilities[abIndex];
					ability.GetToolTip(Toon, 0, sb);
				}
			}

			// -1 occurs only when HasSpec is set and PointRequired is 0. Otherwise the requirement
			// is green once the Toon's cjw.ckm entry at this spec's Index reaches the point count.
			int points = GetPointRequired(HasSpec);
			if (points == -1) sb += "\n\n" + CGui.ColorTag(CMenuSys.GetText("AlreadyHaveSpec", true), false);
			else sb += "\n\n" + CGui.ColorTag(string.Format(CMenuSys.GetText("RequireInTree", true), points, Spec.GetName(Toon.cis)), points <= Toon.cjw.ckm[Spec.Index]);

			if (RequiredTalent != null)
			{
				string reqName = RequiredTalent.GetName();
				// Named by its own title when it has one or grants no ability. Otherwise it is
				// named by its first ability.
				if (reqName != null || RequiredTalent.Abilities == null) sb += "\n" + CGui.ColorTag(string.Format(CMenuSys.GetText("RequireTl", true), RequiredRank, reqName != null ? reqName : RequiredTalent.Name), RequiredRank <= Toon.cjw.GetRank(RequiredTalent));
				else sb += "\n" + CGui.ColorTag(string.Format(CMenuSys.GetText("RequireAb", true), RequiredTalent.Abilities[0].GetName()), RequiredRank <= Toon.cjw.GetRank(RequiredTalent));
			}

			// BreakLine writes into sb, so the text is copied out and sb cleared first.
			string text = sb.ToString();
			sb.Length = 0;
			CToo.BreakLine(text, 40, sb);
			return sb.ToString();
		}

		internal int GetPointRequired(bool HasSpec)
		{
			// Example: PointRequired 5 gives 4 with HasSpec and 5 without.
			if (HasSpec) return PointRequired - 1;
			else return PointRequired;
		}
	};
	internal struct SpecAbility
	{
		internal CAbilityDesc Ability;
		/// <summary>
		/// Read from the "Point" key, defaulting to 1.
		/// </summary>
		internal int Point;
	}

	internal string Name;
	internal string Alias;
	internal CClassDesc.x cab;

	internal SpecAbility[] Abilities;
	internal Talent[] Talents;

	internal bool UseMana;

	internal int caf;
	internal int Index;

	internal B.q[] WeaponTypes;
	internal CClassDesc ClassDesc;

    /// <summary>
    /// Reads &lt;path&gt;Abilities, then &lt;path&gt;Talents, where path is "Ini/Spec" + Class.adg
    /// + "-" + Name. Entries are stored at each section's Index. UseMana is set if any base or
    /// talent ability needs mana.
    /// </summary>
    internal CSpecialization(CClassDesc Class, string Name, int Num, CGameDb Db)
    {
        this.Name = Name;
		Index = Num;
		ClassDesc = Class;

		string path = "Ini/Spec" + Class.adg + "-" + Name;
        CTooIni ini = new CTooIni(path + "Abilities", !Class.C);

        Abilities = new SpecAbility[ini.GetNbSection()];
        foreach (CTooIni.Section sec in ini.Sections)
        {
            int ind = sec.Index;
            Abilities[ind].Ability = Db.GetAbility(sec.Name, null, false, true);
            Abilities[ind].Point = sec.GetInt("Point", 1);
			UseMana |= Abilities[ind].Ability.NeedMana();
        }

        ini = new CTooIni(path + "Talents", true);
        int nbt = ini.GetNbSection();

        Talents = new Talent[nbt];
        foreach (CTooIni.Section sec in ini.Sections)
        {
            int ind = sec.Index;
            Talent Item;
            Talents[ind] = Item = new Talent();

            Item.Index = ind;
            Item.Name = sec.Name;
            Item.IconName = sec.GetString("Ico", Item.Name);
            Item.PointRequired = sec.GetInt("Point", 0);

            // Part is a comma list of "PartName [ranks]", for example "A 3,B" gives ranks 3 and 1
            // and NbRank 3. When a rank fails to parse, TryParse leaves 0 in PartRanks[i] and
            // NbRank is not raised.
            string value = sec.GetString("Part", null);
            string ctxt = "Talent '" + Item.Name + "' of " + ini.chi;

            Item.NbRank = 1;
            if (value != null)
            {
                string[] parts = CToo.GetToken(value, ',');
                Item.Parts = new CTalentDesc[parts.Length];
                Item.PartRanks = new int[parts.Length];

                for (int i = 0; i < parts.Length; i++)
                {
                    string[] tok = CToo.GetToken(parts[i], ' ');

                    Item.Parts[i] = Db.GetTalentPart(tok[0], ctxt);
                    Item.PartRanks[i] = 1;
                    if (tok.Length > 1)
                    {
                        if (int.TryParse(tok[1], out Item.PartRanks[i])) Item.NbRank = Mathf.Max(Item.NbRank, Item.PartRanks[i]);
                        else Debug.LogWarning(CToo.AddContext("Incorrect NbRank Number '" + tok[1] + "' for Talent Part '" + Item.Parts[i]._talentDesc_text_, ctxt));
                    }
                }
            }

            value = sec.GetString("Ability", null);
            if (value != null)
            {
                string[] ab = CToo.GetToken(value, ',');
                Item.Abilities = new CAbilityDesc[ab.Length];
                for (int i = 0; i < ab.Length; i++)
                {
                    Item.Abilities[i] = Db.GetAbility(ab[i], ctxt, false, true);
					UseMana |= Item.Abilities[i].NeedMana();
				}
            }

            value = sec.GetString("Replace", null);
            if (value != null)
            {
                string[] ab = CToo.GetToken(value, ',');
                // Slots line up with Abilities by index. "<None>" and any slots past the Replace
                // list stay null, meaning the ability at that index is new rather than a
                // replacement.
                Item.ReplacedAbilities = new CAbilityDesc[Mathf.Max(ab.Length, Item.Abilities.Length)];
                for (int i = 0; i < ab.Length; i++)
                {
                    if (ab[i] != "<None>") Item.ReplacedAbilities[i] = Db.GetAbility(ab[i], ctxt, false, true);
                    else Item.ReplacedAbilities[i] = null;
                }
                for (int i = ab.Length; i < Item.Abilities.Length; i++) Item.ReplacedAbilities[i] = null;
            }
        }

        // Prerequisites are resolved in a second pass, after every talent exists, so a Require may
        // name a talent defined later in the file. Example: "Require=Foo 2" needs rank 2 of Foo,
        // and "Require=Foo" needs Foo's full NbRank.
        foreach (CTooIni.Section sec in ini.Sections)
        {
            string value = sec.GetString("Require", null);
            if (value != null)
            {
                Talent Item = Talents[sec.Index];
                string ctxt = "Talent '" + Item.Name + "' of " + ini.chi;
                string[] req = CToo.GetToken(value, ' ');
                Item.RequiredTalent = GetTalent(req[0], ctxt);
                if (Item.RequiredTalent != null)
                {
                    Item.RequiredRank = Item.RequiredTalent.NbRank;
                    if (req.Length > 1 && !int.TryParse(req[1], out Item.RequiredRank)) Debug.LogWarning(CToo.AddContext("Incorrect TalentRequiredRank Number '" + req[1] + "'", ctxt));
                }
            }
        }

        // caf becomes the longest run of consecutive talents sharing the same PointRequired, with
        // a minimum of 2. Example: PointRequired 0,0,0,5,5 gives runs 3 and 2, so caf is 3.
        int rank = 0;
        int count = 0;
        caf = 2;
        for (int i = 0; i < Talents.Length; i++)
        {
            if (Talents[i].PointRequired != rank)
            {
                rank = Talents[i].PointRequired;
                count = 1;
            }
            else count++;
            caf = Mathf.Max(caf, count);
        }
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Reads a short index (clamped down to the last talent) and then a name. When the name differs
    /// from the talent at that index, the talent with that name is returned. If none matches, the
    /// indexed talent is kept. The read order must match what was written.
    /// </summary>
    internal Talent GetTalent(CTooFile Fp)
    {
        Talent Item = Talents[Mathf.Min(Fp.ReadShort(), Talents.Length - 1)];
        string name = Fp.ReadString();
        if (name != Item.Name)
        {
            Talent Item2 = GetTalent(name, "Loading Toon");
            if (Item2 != null) return Item2;
        }
        return Item;
    }

    /// <summary>
    /// Linear search by exact name. Failure logs an error and returns null, so callers must handle
    /// null.
    /// </summary>
    internal Talent GetTalent(string Name, string Context = "")
    {
        for (int i = 0; i < Talents.Length; i++)
        {
            if (Talents[i].Name == Name) return Talents[i];
        }
        Debug.LogError(CToo.AddContext("Error: Can't find Talent '" + Name + "'", Context));
        return null;
    }

    internal string GetName(bool Female)
    {
        return CMenuSys.GetText("Spec" + Name, true, Female);
    }

    internal string GetDescription()
    {
        return CMenuSys.GetText("DescSpec" + Name, true);
    }

    internal Texture2D IconTexture;
    internal Texture2D GetIcon()
    {
        // Cached after the first load from Gui/Specs/<Name>.
        if (IconTexture == null) IconTexture = CGui.LoadTexture("Gui/Specs/" + Name, true);
        return IconTexture;
    }
}
