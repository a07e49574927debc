using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
/// <summary>
/// Lets data already in memory go through the CTooFile reading path: the inherited cgy reader is
/// built over a MemoryStream on Buffer, so reads come from the array rather than from a path.
/// </summary>
internal class CTooMemoryFile : CTooFile {
    internal CTooMemoryFile(byte[] Buffer) {
        cgy = new BinaryReader(new MemoryStream(Buffer));
    }
}
/// <summary>
/// Ini文件读取。
/// </summary>
public class CTooIni {
    /// <summary>
    /// One [Name] block. Its entries form a chain from FirstEntry, kept in ascending ordinal order
    /// of Name so lookups can stop early. Offset has two meanings. For a parsed section it is the
    /// index in text of the first name character, just after '['. For a section created at runtime
    /// (IsAdded) it is its 1-based creation number from the pool. Save relies on that split.
    /// </summary>
    internal class Section : CChainElement {
        internal string Name;
        internal int EntryCount;
        internal CTooIni.Entry FirstEntry;
        internal bool IsAdded;
        /// <summary>
        /// When set, Save writes neither this section's header nor its entries. For a parsed
        /// section, the text after it up to the next written section is dropped too.
        /// </summary>
        internal bool DoNotSave;
        /// <summary>
        /// The same-named section of the fallback ini. CTooIni.FindSection refreshes it on every
        /// read lookup and clears it on write lookups. FindEntry consults it only after a read
        /// miss.
        /// </summary>
        internal CTooIni.Section Fallback;
        internal int Offset;
        internal int Index;
        public override string ToString() {
            return Name;
        }
        internal CTooIni.Entry FindEntry (string EntryName) {
            return FindEntry (EntryName, false);
        }
        /// <summary>
        /// Linear scan of the sorted chain. The loop stops once EntryName sorts before the current
        /// name, since no later entry can match. Example: with entries Alpha and Gamma, a lookup of
        /// Beta compares greater than Alpha and less than Gamma, so the scan ends in a miss. A read
        /// miss continues in Fallback, which may chain on to its own fallback. ForWrite skips that,
        /// so a write never finds and changes another ini's entry.
        /// </summary>
        internal CTooIni.Entry FindEntry (string EntryName, bool ForWrite) {
            CTooIni.Entry next;
            CTooIni.Entry entry = FirstEntry;
            CTooIni.Entry result;
            while (entry != null) {
                int compare = string.CompareOrdinal(EntryName, entry.Name);
                if (compare < 0) {
                    break;
                }
                if (compare == 0) {
                    result = entry;
                    return result;
                }
                next = (((CChainElement) entry).a as CTooIni.Entry);
                entry = next;
            }
            if (Fallback != null && !ForWrite) {
                result = Fallback.FindEntry (EntryName);
                return result;
            }
            result = null;
            return result;
        }
        /// <summary>
        /// An entry stored as a number (Value null) yields Default here. The out overload below
        /// returns its formatted Number instead.
        /// </summary>
        internal string GetString (string EntryName, string Default) {
            CTooIni.Entry entry = FindEntry (EntryName);
            string result;
            if (entry == null || entry.Value == null) {
                result = Default;
            } else {
                result = entry.Value;
            }
            return result;
        }
        /// <summary>
        /// Returns true only when the entry exists; a miss copies Default and returns false. A
        /// numeric entry is formatted with the invariant culture, so 2.5 becomes "2.5" whatever the
        /// machine's locale.
        /// </summary>
        internal bool GetString (string EntryName, string Default, out string Value) {
            CAssert.Check (Default != null, "");
            CTooIni.Entry entry = FindEntry (EntryName);
            bool result;
            if (entry == null) {
                Value = Default;
                result = false;
            } else {
                if (entry.Value == null) {
                    Value = entry.Number.ToString (CultureInfo.InvariantCulture);
                } else {
                    Value = entry.Value;
                }
                result = true;
            }
            return result;
        }
        internal bool GetBool (string EntryName, bool Default) {
            // Goes through GetInt, so any nonzero number is true: "2" gives true and "0" gives
            // false. Text that is not an integer, such as "yes", logs a warning and reads as false
            // even when Default is true.
            return this.GetInt(EntryName, Default ? 1 : 0) != 0;
        }
        internal string GetString (string EntryName) { return GetString(EntryName, null); }
        internal bool GetBool (string EntryName) { return GetBool(EntryName, false); }
        internal float GetFloat (string EntryName) { return GetFloat(EntryName, 0f); }
        internal int GetInt (string EntryName, int Default) {
            CTooIni.Entry entry = FindEntry (EntryName);
            int result;
            if (entry == null) {
                result = Default;
            } else {
                if (entry.Value == null) {
                    // The cast truncates toward zero: 3.9 gives 3 and -3.9 gives -3.
                    result = (int)entry.Number;
                } else {
                    // int.TryParse uses the current culture and accepts only whole numbers, so
                    // "1.5" fails. A failed parse gives 0, not Default.
                    if (!int.TryParse(entry.Value, out result)) {
                        Debug.LogWarning(string.Format("Got a string but expected a integer for '{0}.{1}'", this.Name, EntryName));
                        result = 0;
                    }
                }
            }
            return result;
        }
        internal float GetFloat (string EntryName, float Default) {
            return (float) this.GetDouble(EntryName, (double) Default);
        }
        internal double GetDouble (string EntryName, double Default) {
            CTooIni.Entry entry = FindEntry (EntryName);
            double result;
            if (entry == null) {
                result = Default;
            } else {
                if (entry.Value == null) {
                    result = entry.Number;
                } else {
                    // Parsed with the invariant culture and thousands separators allowed, so
                    // "1,234.5" reads as 1234.5. Unparsable text logs a warning and yields 0.0
                    // rather than Default.
                    if (!double.TryParse(entry.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) {
                        Debug.LogWarning(string.Format("Trying to parse as a double the string '{0}' in #{1}#{2}", entry.Value, this.Name, entry.Name));
                        result = 0.0;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The lookup uses ForWrite, so a value in the fallback section is never overwritten. On a
        /// miss, the owning CTooIni adds the entry by section name. That takes a slot from its
        /// entry pool and fails when the pool is used up.
        /// </summary>
        internal bool SetValue (string EntryName, string Value, CTooIni Ini) {
            CAssert.Check (Value != null, "");
            CTooIni.Entry entry = FindEntry (EntryName, true);
            bool result;
            if (entry == null) {
                result = Ini.SetValue (this.Name, EntryName, Value);
            } else {
                entry.Value = Value;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Storing a number clears Value, so readers treat the entry as numeric and format Number
        /// on demand.
        /// </summary>
        internal bool SetValue (string EntryName, double Value, CTooIni Ini) {
            CTooIni.Entry entry = FindEntry (EntryName, true);
            bool result;
            if (entry == null) {
                result = Ini.SetValue (this.Name, EntryName, Value);
            } else {
                entry.Number = Value;
                entry.Value = null;
                result = true;
            }
            return result;
        }
        internal bool SetValue (string EntryName, bool Value, CTooIni Ini) {
            // Stored as 1.0 or 0.0, which GetBool reads back through the integer path.
            return this.SetValue(EntryName, Value ? 1.0 : 0.0, Ini);
        }
    }
    /// <summary>
    /// One key/value line. Value holds the text, or null when the entry holds a number in Number.
    /// NameOffset and ValueOffset index into the parsed text. OriginalValue keeps the first stored
    /// text value: ClearChange restores from it, and Save uses its length to skip the old value.
    /// </summary>
    internal class Entry : CChainElement {
        internal string Name;
        internal string Value;
        internal string OriginalValue;
        internal string Extra;
        internal double Number;
        internal CTooIni.Section Owner;
        internal int NameOffset;
        internal int ValueOffset;
        /// <summary>
        /// A NameOffset of -1 marks an entry not read from the text. The parser overwrites it,
        /// pooled runtime entries keep it, and Save uses the negative value to tell the two apart.
        /// </summary>
        internal Entry() {
            this.Extra = null;
            this.NameOffset = -1;
        }
        public override string ToString() {
            return this.Name;
        }
        internal double GetValue() {
            double result;
            if (this.Value == null) {
                result = this.Number;
            } else {
                result = System.Convert.ToDouble(this.Value, CultureInfo.InvariantCulture);
            }
            return result;
        }
        /// <summary>
        /// Save writes each value through this method, so numbers appear in invariant form, for
        /// example 0.5 and never 0,5.
        /// </summary>
        internal string GetString() {
            string result;
            if (this.Value == null) {
                result = this.Number.ToString(CultureInfo.InvariantCulture);
            } else {
                result = this.Value;
            }
            return result;
        }
        internal void SetValue (string Value) {
            this.Value = Value;
        }
        /// <summary>
        /// Same convention as Section.SetValue: a null Value flags the entry as numeric.
        /// </summary>
        internal void SetValue (double Value) {
            this.Number = Value;
            this.Value = null;
        }
    }
    /// <summary>
    /// Copy of the name passed to Open. Save falls back to it when called without a name.
    /// </summary>
    internal string chi;
    /// <summary>
    /// Sections in ascending ordinal order of Name, each holding its own entry chain.
    /// </summary>
    internal CChainList Sections;
    /// <summary>
    /// Pre-built Section and Entry objects for everything added at runtime. SetExtend sizes them;
    /// until it runs there is no pool, so runtime creation fails.
    /// </summary>
    private CTooIni.Section[] sectionPool;
    private CTooIni.Entry[] entryPool;
    private int sectionPoolSize;
    private int entryPoolSize;
    /// <summary>
    /// Count of pool slots handed out. The slots below this count are exactly what ClearChange
    /// unlinks.
    /// </summary>
    private int sectionPoolUsed;
    private int entryPoolUsed;
    /// <summary>
    /// Comment-stripped file content. Every Offset, NameOffset and ValueOffset indexes this string.
    /// </summary>
    private string text;
    /// <summary>
    /// Length of text once loaded, or 0 when no file was read. Save copies text up to this length,
    /// and adds the blank-line separator before new sections only when it is positive.
    /// </summary>
    private int textSize;
    /// <summary>
    /// When set, read lookups that miss here are retried in this ini. Write lookups never use it.
    /// </summary>
    private CTooIni fallbackIni;
    /// <summary>
    /// Replaces a leading "Self" in names split by the instance GetNames.
    /// </summary>
    internal string chj = "Self";
    /// <summary>
    /// Every field is reset before Open runs. With no FileName, the ini starts empty and has no
    /// pools.
    /// </summary>
    internal CTooIni (string FileName = null, bool WarnIfMissing = true) {
        this.text = null;
        this.textSize = 0;
        this.Sections = new CChainList ();
        this.sectionPool = null;
        this.entryPool = null;
        this.sectionPoolSize = (this.entryPoolSize = (this.sectionPoolUsed = (this.entryPoolUsed = 0)));
        this.fallbackIni = null;
        if (FileName != null) {
            Open (FileName, WarnIfMissing);
        }
    }
    /// <summary>
    /// Returns the index just after the next '\n' at or after Ptr, or -1 when there is none;
    /// callers treat a negative result as end of text. In "ab\ncd", starting at 0 gives 3.
    /// </summary>
    internal int GoToNextLine (int Ptr) {
        Ptr = this.text.IndexOf ("\n", Ptr);
        if (Ptr >= 0) {
            Ptr++;
        }
        return Ptr;
    }
    /// <summary>
    /// Reading past the end yields '\0'. The parsing loops treat it as a terminator, so they never
    /// index beyond text.
    /// </summary>
    internal char Fetch (int Ptr) {
        char result;
        if (Ptr < this.text.Length) {
            result = this.text [Ptr];
        } else {
            result = '\0';
        }
        return result;
    }
    /// <summary>
    /// 解析Ini文本成Section和Entry类。
    /// </summary>
    internal void FillSectionAndEntry () {
        //段名结束于]或换行
        char[] anyOf = new char[] {
			']',
			'\n',
			'\r'
		};
        // One forward pass over text. A section starts only with '[' in the first column, and
        // lines before the first section are skipped. Inside a section, each line is judged by its
        // first character. Whitespace or '//' skips the line, so an indented key is ignored. '['
        // ends the section. Anything else starts an entry.
        int i = 0;
        while (true) {
            char c = Fetch (i);
            if (c != '[') {
                i = GoToNextLine (i);
                if (i < 0) {
                    break;
                }
            } else {
                i++;
                CTooIni.Section section = new CTooIni.Section ();
                // The name runs to the first ']' or line break, so both "[Video]" and "[Video" at
                // a line end give Video. With no such character left, parsing stops.
                int end = this.text.IndexOfAny (anyOf, i);
                if (end < 0) {
                    break;
                }
                section.Name = this.text.Substring (i, end - i);
                // The index of the first name character, right after '['. Save copies text up to
                // this index, so the '[' comes from the original.
                section.Offset = i;
                this.AddSection (section);
                // Skips the rest of the header line, including anything after ']'.
                i = GoToNextLine (i);
                // Runs until a line starting with '[', the end of text, or a negative index from
                // GoToNextLine.
                while (i >= 0 && i < this.text.Length) {
                    c = this.text [i];
                    char c2 = Fetch (i + 1);
                    if (c == '[') {
                        break;
                    }
                    //不是空白字符
                    if (c != '\n' && c != '\r' && c != ' ' && c != '\t') {
                        //判断是否被注释
                        if (c == '/' && c2 == '/') {
                            i = GoToNextLine (i);
                        } else {
                            CTooIni.Entry entry = new CTooIni.Entry ();
                            entry.NameOffset = i;
                            while (true) {
                                c = Fetch (i);
                                c2 = Fetch (i + 1);
                                // The key ends at a blank, '=', a line break, the end of text, or
                                // the start of a '//' comment, so "Width=800" gives the key Width.
                                if (c == ' ' || c == '\t' || c == '=' || c == '\n' || c == '\r' || c == '\0' || (c == '/' && c2 == '/')) {
                                    break;
                                }
                                i++;
                            }
                            //键
                            entry.Name = this.text.Substring (entry.NameOffset, i - entry.NameOffset);
                            while (c == ' ' || c == '\t') {
                                c = Fetch (++i);
                            }
                            //有等于号,说明是赋值
                            if (c == '=') {
                                // Steps past '=' and then past blanks, so ValueOffset lands on the
                                // first value character.
                                do {
                                    c = Fetch (++i);
                                }
                                while (c == ' ' || c == '\t');
                                entry.ValueOffset = i;
                                // The value runs to the line break, the end of text or a '//', so
                                // a value cannot contain two slashes in a row.
                                while (true) {
                                    c = Fetch (i);
                                    c2 = Fetch (i + 1);
                                    if (c == '\n' || c == '\r' || c == '\0' || (c == '/' && c2 == '/')) {
                                        break;
                                    }
                                    i++;
                                }
                                // The next line start is taken before trimming, because trimming
                                // moves i back.
                                int lineEnd = GoToNextLine (i);
                                // Trims trailing blanks but never past ValueOffset. For "Speed =
                                // 5  \r\n" the value starts at '5' and the scan stops at '\r'.
                                // Stepping back over the two blanks leaves Value as "5".
                                if (i > entry.ValueOffset) {
                                    while (true) {
                                        c = Fetch (i - 1);
                                        if (c != ' ' && c != '\t') {
                                            break;
                                        }
                                        i--;
                                        if (i == entry.ValueOffset) {
                                            break;
                                        }
                                    }
                                }
                                entry.Value = this.text.Substring (entry.ValueOffset, i - entry.ValueOffset);
                                i = lineEnd;
                            } else {
                                // A key without '=' is stored with an empty value, and the rest of
                                // its line is ignored.
                                entry.ValueOffset = i;
                                i = GoToNextLine (i);
                                entry.Value = string.Empty;
                            }
                            // OriginalValue is set only after AddEntry, because AddEntry clears
                            // it. A repeated key in one section is inserted before the earlier
                            // one, so lookups find the later line.
                            this.AddEntry (section, entry);
                            entry.OriginalValue = entry.Value;
                        }
                    } else {
                        i = GoToNextLine (i);
                    }
                }
                // A negative index means the text ended inside this section without a final line
                // break.
                if (i < 0) {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// 添加段落(对应Ini中[])
    /// </summary>
    /// <param name="Section">段落</param>
    internal void AddSection (CTooIni.Section Section) {
        CAssert.Check (Section != null, "");
        CTooIni.Section current = this.Sections.A as CTooIni.Section;
        Section.FirstEntry = null;
        Section.EntryCount = 0;
        Section.IsAdded = false;
        Section.DoNotSave = false;
        Section.Fallback = null;
        Section.Index = this.Sections.acv;
        if (current == null) {
            this.Sections.Add (Section);
        } else {
            while (string.CompareOrdinal (Section.Name, current.Name) > 0) {
                if (current.a == null) {
                    this.Sections.AddAfter (Section, current);
                    return;
                }
                current = ((current.a as CTooIni.Section));
            }
            this.Sections.AddBefore (Section, current);
        }
    }
    /// <summary>
    /// 添加一个键值对
    /// </summary>
    /// <param name="Section">段落</param>
    /// <param name="Entry">键值对</param>
    internal void AddEntry (CTooIni.Section Section, CTooIni.Entry Entry) {
        CAssert.Check (Section != null, "");
        CAssert.Check (Entry != null, "");
        // Callers that need a restore snapshot must set OriginalValue after this call.
        Entry.OriginalValue = null;
        CTooIni.Entry current = Section.FirstEntry;
        Section.EntryCount++;
        Entry.Owner = Section;
        if (current == null) {
            Section.FirstEntry = Entry;
            return;
        }
        while (string.CompareOrdinal (Entry.Name, current.Name) > 0) {
            if (current.a == null) {
                Entry.AddAfter (current);
                return;
            }
            current = ((CTooIni.Entry)current.a);
        }
        Entry.AddBefore (current);
        if (current == Section.FirstEntry) {
            Section.FirstEntry = Entry;
        }
    }
    /// <summary>
    /// 删除段落(对应Ini中[])
    /// </summary>
    /// <param name="Section">段落</param>
    internal void RemoveSection (CTooIni.Section Section) {
        CAssert.Check (Section != null, "");
        CAssert.Check (Section.EntryCount == 0, "");
        this.Sections.Remove (Section);
    }
    /// <summary>
    /// 删除一个键值对
    /// </summary>
    /// <param name="Entry">键值对</param>
    internal void RemoveEntry (CTooIni.Entry Entry) {
        CAssert.Check (Entry != null, "");
        CAssert.Check (Entry.Owner != null, "");
        if (Entry.Owner != null) {
            // The head is moved on before unlinking, so FirstEntry never points to a removed
            // entry.
            if (Entry == Entry.Owner.FirstEntry) {
                Entry.Owner.FirstEntry = ((CTooIni.Entry) Entry.a);
            }
            Entry.Owner.EntryCount--;
            CAssert.Check (Entry.Owner.EntryCount >= 0, "");
        }
        Entry.Remove ();
    }
    /// <summary>
    /// 获得段落数量
    /// </summary>
    /// <returns>段落数量</returns>
    internal int GetNbSection () {
        int result;
        if (this.Sections != null) {
            result = this.Sections.acv;
        }
        else {
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// 查找段落
    /// </summary>
    /// <param name="SectionName">段落名</param>
    /// <param name="Create">是否创建</param>
    /// <param name="ForWrite">是否为写入文件功能</param>
    internal CTooIni.Section FindSection (string SectionName, bool Create = false, bool ForWrite = false) {
        CAssert.Check (SectionName != null, "");
        CTooIni.Section section = this.Sections.A as CTooIni.Section;
        while (section != null) {
            int compare = string.CompareOrdinal(SectionName, section.Name);
            if (compare < 0) {
                break;
            }
            if (compare == 0) {
                if (this.fallbackIni != null && !ForWrite) {
                    section.Fallback = this.fallbackIni.FindSection(SectionName, false, false);
                } else {
                    section.Fallback = null;
                }
                return section;
            }
            section = ((section.a as CTooIni.Section));
        }
        // On a read miss the fallback ini's own section is returned, so the caller can receive a
        // Section belonging to another CTooIni.
        if (this.fallbackIni != null && !ForWrite) {
            section = this.fallbackIni.FindSection(SectionName, false, false);
            if (section != null) {
                return section;
            }
        }
        CTooIni.Section result;
        // Creation takes the next pooled section and fails when the pool is used up, which is
        // always the case before SetExtend. Offset becomes the 1-based creation number, which
        // gives Save its order for new sections. IsAdded is set after AddSection because
        // AddSection clears it.
        if (Create) {
            if (this.sectionPoolUsed >= this.sectionPoolSize) {
                CAssert.Check(false, "");
                result = null;
                return result;
            }
            section = this.sectionPool [this.sectionPoolUsed];
            section.Offset = ++this.sectionPoolUsed;
            section.Name = SectionName;
            this.AddSection(section);
            section.IsAdded = true;
            result = section;
        } else {
            result = null;
        }
        return result;
    }
    /// <summary>
    /// 查找一个键值对
    /// </summary>
    /// <param name="SectionName">段名</param>
    /// <param name="EntryName">键名</param>
    /// <param name="ForWrite">是否为写入功能</param>
    internal CTooIni.Entry FindEntry (string SectionName, string EntryName, bool ForWrite = false) {
        CTooIni.Entry result;
        if (SectionName == null || EntryName == null) {
            result = null;
            return result;
        }
        CTooIni.Section section = this.FindSection(SectionName, false, ForWrite);
        if (section == null) {
            result = null;
        }
        else {
            result = section.FindEntry (EntryName);
        }
        return result;
    }
    /// <summary>
    /// 释放文本
    /// </summary>
    internal void Uninit () {
        RemoveExtend ();
        this.text = null;
        this.Sections = new CChainList ();
    }
    /// <summary>
    /// True once Open has loaded a non-empty text.
    /// </summary>
    private bool Found () {
        return textSize > 0;
    }
    /// <summary>
    /// Uninit runs before loading and discards any pools from SetExtend, so SetExtend has to come
    /// after Open. A missing file leaves text null and textSize 0, and Open returns false.
    /// </summary>
    private bool Open (string FileName, bool WarnIfMissing = true) {
        CAssert.Check (FileName != null, "");
        CTooTextFile textFile = CTooFile.OpenText (FileName);
        this.chi = string.Copy (FileName);
        this.Uninit ();
        bool result;
        if (textFile == null) {
            if (WarnIfMissing) {
                Debug.LogWarning(string.Format("Can't find Ini '{0}'", FileName));
            }
            this.textSize = 0;
            result = false;
        } else {
            this.textSize = (int) textFile.GetSize ();
            this.text = textFile.ReadAll ();
            if (this.text == null) {
                this.text = string.Empty;
            }
            //去除了注释的
            this.text = CToo.RemoveComment (this.text, false, false, false);
            // Recomputed from the stripped text, because every offset found by FillSectionAndEntry
            // and every copy Save makes refers to that string, not to the file bytes.
            this.textSize = this.text.Length;
            this.FillSectionAndEntry ();
            CTooFile.Close (ref textFile);
            result = true;
        }
        return result;
    }
    /// <summary>
    /// Rebuilds the file by copying text between known offsets and substituting current values.
    /// Output goes to FileName plus "-new" under the base path, which is renamed over FileName at
    /// the end. Original sections come first in text order, with runtime entries placed before each
    /// section's first original entry. Runtime sections follow in creation order, after a
    /// blank-line separator. Returns false only when the temporary file cannot be created.
    /// </summary>
    internal bool Save (string FileName = null) {
        if (FileName == null) {
            FileName = this.chi;
        }
        FileName = CTooFile.GetBasePath () + FileName;
        string tempName = FileName;
        tempName += "-new";
        CTooFile file = CTooFile.CreateText (tempName, false);
        if (file == null) {
            Debug.Log ("Warning: can't create '" + tempName + "' (read only file ?)\n");
            return false;
        }
        // New content ends its lines in CR LF; copied text keeps its own line ends.
        string newLine = "\r\n";
        //原文中已输出到的位置
        int pos = 0;
        // The last runtime section written. Once set, the search for original sections no longer
        // runs.
        CTooIni.Section lastAdded = null;
        // True after a DoNotSave section, while text up to the next written section header is
        // being dropped.
        bool skipping = false;
        // Ensures the blank-line separator is written once, before the first saved runtime
        // section.
        bool separated = false;
        while (true) {
            CTooIni.Section section = this.Sections.A as CTooIni.Section;
            CTooIni.Section next = null;
            //按原文顺序查找下一个原有的段
            if (lastAdded == null) {
                // Picks the unwritten original section with the smallest Offset at or after pos.
                // Sections therefore come out in file order, though the chain is sorted by name.
                while (section != null) {
                    if (section.Offset >= pos && !section.IsAdded) {
                        if (next == null || section.Offset < next.Offset) {
                            next = section;
                        }
                    }
                    section = ((CTooIni.Section) section.a);
                }
            }
            if (next == null) {
                section = this.Sections.A as CTooIni.Section;
                //原有的段已输出完,输出剩余的原文
                if (lastAdded == null && !skipping) {
                    // Reached when original sections run out. It copies what follows the last
                    // written value, unless a DoNotSave section is being skipped.
                    int rest = this.textSize - pos;
                    CAssert.Check (rest >= 0, "");
                    if (rest > 0) {
                        file.WriteString (this.text.Substring (pos, rest));
                    }
                }
                //按创建顺序查找下一个新加的段
                while (section != null) {
                    // Picks the runtime section with the smallest creation number above
                    // lastAdded's, so numbers 1, 2, 3 come out in that order.
                    if (section.IsAdded) {
                        if (lastAdded == null || section.Offset > lastAdded.Offset) {
                            if (next == null || section.Offset < next.Offset) {
                                next = section;
                            }
                        }
                    }
                    section = ((CTooIni.Section) section.a);
                }
                // The two blank lines appear only when original text exists, and never before a
                // new section that is not saved.
                if (next != null && !separated && !next.DoNotSave) {
                    if (this.textSize > 0) {
                        file.WriteString (newLine);
                        file.WriteString (newLine);
                    }
                    separated = true;
                }
                lastAdded = next;
            }
            // No original or runtime section is left, so the output is complete.
            if (next == null) {
                break;
            }
            section = next;
            // For a parsed DoNotSave section, the text before its '[' is kept, pos jumps past ']',
            // and skipping suppresses its body. Example: with Offset 10 and Name "Dev", text up to
            // index 8 is written and pos becomes 14.
            if (section.DoNotSave) {
                if (!section.IsAdded) {
                    if (!skipping) {
                        file.WriteString (this.text.Substring (pos, section.Offset - pos - 1));
                    }
                    pos = section.Offset + section.Name.Length + 1;
                }
                skipping = true;
                continue;
            }
            // Runtime sections write their own '['. Original sections copy text up to and
            // including '[', or write a bare '[' when the preceding text is being skipped.
            if (section.IsAdded) {
                file.WriteChar ('[');
            } else {
                if (!skipping) {
                    file.WriteString (this.text.Substring (pos, section.Offset - pos));
                } else {
                    file.WriteChar ('[');
                }
                pos = section.Offset + section.Name.Length + 1;
                skipping = false;
            }
            file.WriteString (section.Name);
            file.WriteChar (']');
            // Each pass of the entry loop writes one entry. It is the next runtime entry
            // (NameOffset below 0), found by continuing the scan from the last one. When none
            // remain, it is the original entry with the smallest NameOffset at or after pos.
            CTooIni.Entry added = section.FirstEntry;
            bool beforeFirst = true;
            bool firstSearch = true;
            while (true) {
                CTooIni.Entry entry;
                CTooIni.Entry found = null;
                //查找下一个新加的键
                if (added != null) {
                    if (firstSearch) {
                        entry = section.FirstEntry;
                        firstSearch = false;
                    } else {
                        entry = ((CTooIni.Entry) added.a);
                    }
                    while (entry != null) {
                        if (entry.NameOffset < 0) {
                            found = entry;
                            break;
                        }
                        entry = ((CTooIni.Entry) entry.a);
                    }
                    added = found;
                }
                //查找原文中下一个原有的键
                if (found == null || beforeFirst) {
                    entry = section.FirstEntry;
                    found = null;
                    while (entry != null) {
                        // Any entry at or past pos qualifies; the upper bound pos + textSize never
                        // excludes an index in text.
                        if (entry.NameOffset >= pos && entry.NameOffset < pos + this.textSize) {
                            if (found == null || entry.NameOffset < found.NameOffset) {
                                found = entry;
                            }
                        }
                        entry = ((CTooIni.Entry) entry.a);
                    }
                }
                if (added != null) {
                    // Before the first runtime entry, the text up to the first original entry is
                    // copied, so new entries land just above it. With no original entry, a line
                    // break follows the header instead.
                    if (beforeFirst) {
                        if (found != null) {
                            file.WriteString (this.text.Substring (pos, found.NameOffset - pos));
                            pos = found.NameOffset;
                        } else {
                            file.WriteString (newLine);
                        }
                        beforeFirst = false;
                    }
                    int length = added.Name.Length;
                    file.WriteString (added.Name);
                    // Pads with tabs while the name is under 16 characters, counting 8 per tab.
                    // "Vol" (3) gets two tabs, a 10-character name gets one, and a 16-character
                    // name gets none.
                    while (length < 16) {
                        file.WriteChar ('\t');
                        length += 8;
                    }
                    file.WriteChar ('=');
                    file.WriteChar ('\t');
                    file.WriteString (added.GetString ());
                    file.WriteString (newLine);
                } else {
                    if (found == null) {
                        break;
                    }
                    // Copies the text between the previous value and this key, such as line breaks
                    // and '//' lines.
                    if (found.NameOffset > pos) {
                        file.WriteString (this.text.Substring (pos, found.NameOffset - pos));
                        pos = found.NameOffset;
                    } else {
                        CAssert.Check (found.NameOffset == pos, "");
                    }
                    int nameLength = found.Name.Length;
                    // gap is the original separator between key and value, such as " = ", and it
                    // is copied as it was.
                    int gap = found.ValueOffset - found.NameOffset - nameLength;
                    file.WriteString (found.Name);
                    if (gap > 0) {
                        file.WriteString (this.text.Substring (found.NameOffset + nameLength, gap));
                    } else if (gap < 0) {
                        Debug.LogError ("Ini entry mismatch!");
                    }
                    file.WriteString (found.GetString ());
                    CAssert.Check (found.OriginalValue != null, "");
                    // Skips the old value text by OriginalValue's length. Take "Speed = 5\r\n" at
                    // offset 0 with Speed changed to 12: the name takes 5 characters and the gap
                    // 3, "12" is written, and pos becomes 9. The "\r\n" is then copied on the next
                    // pass.
                    pos = found.ValueOffset + found.OriginalValue.Length;
                }
            }
            // Runtime sections end with a blank line before whatever follows.
            if (section.IsAdded) {
                file.WriteString (newLine);
                file.WriteString (newLine);
            }
        }
        CTooFile.Close (ref file);
        // FileName is replaced only after the temporary file is complete and closed.
        CTooFile.Rename (tempName, FileName);
        return true;
    }

    /// <summary>
    /// FindEntry already follows section fallbacks; a null result is then retried in fallbackIni
    /// with the same Default. Numeric entries come back formatted in the invariant culture.
    /// </summary>
    internal string GetString (string SectionName, string EntryName, string Default) {
        CTooIni.Entry entry = this.FindEntry(SectionName, EntryName, false);
        string result;
        if (entry == null) {
            if (this.fallbackIni != null) {
                result = this.fallbackIni.GetString(SectionName, EntryName, Default);
            }
            else {
                result = Default;
            }
        }
        else {
            if (entry.Value == null) {
                result = entry.Number.ToString(CultureInfo.InvariantCulture);
            }
            else {
                result = entry.Value;
            }
        }
        return result;
    }
    /// <summary>
    /// The value of EntryName in SectionName, null when there is none (the callers that pass a
    /// section and an entry alone: CGameDb, CGame.LoadLastSave).
    /// </summary>
    internal string GetString (string SectionName, string EntryName) {
        return this.GetString(SectionName, EntryName, null);
    }
    /// <summary>
    /// Any nonzero integer is true; Default maps to 1 or 0.
    /// </summary>
    internal bool GetBool (string SectionName, string EntryName, bool Default) {
        return this.GetInt(SectionName, EntryName, Default ? 1 : 0) != 0;
    }
    internal bool GetBool (string SectionName, string EntryName) { return GetBool(SectionName, EntryName, false); }
    internal int GetInt (string SectionName, string EntryName, int Default) {
        CTooIni.Entry entry = this.FindEntry(SectionName, EntryName, false);
        int result;
        if (entry == null) {
            if (this.fallbackIni != null) {
                result = this.fallbackIni.GetInt(SectionName, EntryName, Default);
            }
            else {
                result = Default;
            }
        }
        else {
            // Numbers are truncated toward zero. Text goes through Convert.ToInt32 in the current
            // culture, which throws FormatException for text such as "1.5" or "on" instead of
            // returning Default.
            if (entry.Value == null) {
                result = (int) entry.Number;
            }
            else {
                result = System.Convert.ToInt32(entry.Value);
            }
        }
        return result;
    }
    internal double GetDouble (string SectionName, string EntryName, double Default) {
        CTooIni.Entry entry = this.FindEntry(SectionName, EntryName, false);
        double result;
        if (entry == null) {
            if (this.fallbackIni != null) {
                result = this.fallbackIni.GetDouble(SectionName, EntryName, Default);
            }
            else {
                result = Default;
            }
        }
        else {
            if (entry.Value == null) {
                result = entry.Number;
            }
            else {
                // The TryParse result is ignored. On failure it sets number to 0, so unparsable
                // text reads as 0.0, not Default.
                double number = 0.0;
                double.TryParse(entry.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
                result = number;
            }
        }
        return result;
    }
    internal float GetFloat (string SectionName, string EntryName, float Default) {
        return (float) this.GetDouble(SectionName, EntryName, (double) Default);
    }
    /// <summary>
    /// The ForWrite lookup keeps writes in this ini. The entry pool is checked before FindSection
    /// may create a section, so a full entry pool never leaves an empty new section behind.
    /// </summary>
    internal bool SetValue (string SectionName, string EntryName, string Value) {
        CAssert.Check (Value != null, "");
        CTooIni.Entry entry = this.FindEntry(SectionName, EntryName, true);
        bool result;
        if (entry == null) {
            if (this.entryPoolUsed >= this.entryPoolSize) {
                CAssert.Check(false, "");
                result = false;
                return result;
            }
            CTooIni.Section section = this.FindSection(SectionName, true, true);
            if (section == null) {
                result = false;
                return result;
            }
            entry = this.entryPool [this.entryPoolUsed];
            this.entryPoolUsed++;
            entry.Name = EntryName;
            entry.Value = Value;
            this.AddEntry(section, entry);
            // Taking the snapshot after AddEntry lets ClearChange(true) restore this first value.
            entry.OriginalValue = entry.Value;
            result = true;
        } else {
            entry.Value = Value;
            result = true;
        }
        return result;
    }
    internal bool SetValue (string SectionName, string EntryName, bool Value) {
        return this.SetValue(SectionName, EntryName, (double) (Value ? 1 : 0));
    }
    /// <summary>
    /// A new entry gets a placeholder "0" during insertion and is then made numeric. Its
    /// OriginalValue stays null, so ClearChange(true) leaves it alone. An existing parsed entry
    /// keeps its text snapshot and is restored to it.
    /// </summary>
    internal bool SetValue (string SectionName, string EntryName, double Value) {
        CTooIni.Entry entry = this.FindEntry(SectionName, EntryName, true);
        if (entry == null) {
            if (this.entryPoolUsed >= this.entryPoolSize) {
                CAssert.Check(false, "");
                return false;
            }
            CTooIni.Section section = this.FindSection(SectionName, true, true);
            if (section == null) {
                return false;
            }
            entry = this.entryPool [this.entryPoolUsed];
            this.entryPoolUsed++;
            entry.Name = EntryName;
            entry.Value = "0";
            this.AddEntry(section, entry);
        }
        entry.Number = Value;
        entry.Value = null;
        return true;
    }
    /// <summary>
    /// Sizes the runtime pools: SetExtend(4, 32) allows up to 4 new sections and 32 new entries.
    /// Either branch first unlinks everything added so far. Fresh objects are then built even when
    /// the sizes are unchanged, and zero sizes leave no pool.
    /// </summary>
    internal void SetExtend (int NbSection, int NbEntry) {
        if (this.sectionPoolSize != NbSection || this.entryPoolSize != NbEntry) {
            this.RemoveExtend();
        } else {
            this.ClearChange(false);
        }
        this.sectionPoolSize = NbSection;
        this.entryPoolSize = NbEntry;
        if (this.sectionPoolSize > 0) {
            this.sectionPool = new CTooIni.Section [this.sectionPoolSize];
            for (int i = 0; i < this.sectionPoolSize; i++) {
                this.sectionPool [i] = new CTooIni.Section ();
            }
        }
        if (this.entryPoolSize > 0) {
            this.entryPool = new CTooIni.Entry [this.entryPoolSize];
            for (int i = 0; i < this.entryPoolSize; i++) {
                this.entryPool [i] = new CTooIni.Entry ();
            }
        }
        this.sectionPoolUsed = (this.entryPoolUsed = 0);
    }
    /// <summary>
    /// ClearChange runs before the arrays are dropped, because it walks them to unlink pooled
    /// items.
    /// </summary>
    internal void RemoveExtend () {
        this.ClearChange (false);
        this.sectionPoolSize = (this.entryPoolSize = 0);
        this.sectionPool = null;
        this.entryPool = null;
    }
    /// <summary>
    /// 清除运行时添加的段和键
    /// </summary>
    /// <param name="All">是否同时恢复所有键的原始值</param>
    internal void ClearChange (bool All = false) {
        int i = 0;
        while (i < this.entryPoolUsed) {
            this.RemoveEntry (this.entryPool [i]);
            i++;
        }
        i = 0;
        while (i < this.sectionPoolUsed) {
            this.RemoveSection (this.sectionPool [i]);
            i++;
        }
        this.sectionPoolUsed = (this.entryPoolUsed = 0);
        if (!All) {
            return;
        }
        CTooIni.Section section = (this.Sections.A as CTooIni.Section);
        while (section != null) {
            CTooIni.Entry entry = section.FirstEntry;
            while (entry != null) {
                if (entry.OriginalValue != null) {
                    entry.Value = entry.OriginalValue;
                }
                entry = ((CTooIni.Entry) entry.a);
            }
            section = ((CTooIni.Section) section.a);
        }
    }
    /// <summary>
    /// Works on this ini's own section, creating one from the pool when CreateIt is set. Returns
    /// null when the section is missing and not created, or when the pool is full.
    /// </summary>
    internal CTooIni.Section SetSectionDoNotSave (string SectionName, bool DoNotSave = true, bool CreateIt = true) {
        CTooIni.Section section = this.FindSection (SectionName, CreateIt, true);
        if (section != null) {
            section.DoNotSave = DoNotSave;
        }
        return section;
    }
    /// <summary>
    /// Str must be non-empty. Surrounding braces are stripped by dropping the first and last
    /// characters, so "{Video.Width}" gives Video and Width.
    /// </summary>
    internal static string[] GetNames (string Str) {
        if (Str [0] == '{') {
            Str = Str.Substring (1, Str.Length - 2);
        }
        return Str.Split (new char[] {
            '.'
        });
    }
    /// <summary>
    /// Example: "{menu&gt;Video.Mode}" has 17 characters, so start is 1 and length 15. '&gt;' is at
    /// 5, giving Local "menu"; length drops by 5 to 10 and start moves to 6, leaving "Video.Mode".
    /// Without '&gt;', Local is null; with '&gt;' first, Local is empty.
    /// </summary>
    internal string[] GetNames (string Str, out string Local) {
        int start = 0;
        int length = Str.Length;
        if (Str [0] == '{') {
            start = 1;
            length -= 2;
        }
        int arrow = Str.IndexOf ('>');
        if (arrow >= 0) {
            Local = Str.Substring (start, arrow - start);
            length -= arrow - start + 1;
            start = arrow + 1;
        }
        else {
            Local = null;
        }
        if (start > 0) {
            Str = Str.Substring (start, length);
        }
        string[] names = Str.Split (new char[] {
            '.'
        });
        // A leading "Self" is replaced by chj.
        if (names [0] == "Self") {
            names [0] = this.chj;
        }
        return names;
    }
    /// <summary>
    /// Needs at least two dot-separated parts, section then entry; further parts are ignored. This
    /// uses the static GetNames, so "Self" is not replaced here.
    /// </summary>
    internal CTooIni.Entry FindEntry (string Str, bool ForWrite = false) {
        string[] names = CTooIni.GetNames (Str);
        return this.FindEntry(names [0], names [1], ForWrite);
    }
    internal float GetFloat (string Str, float Default = 0) {
        string[] names = CTooIni.GetNames (Str);
        return this.GetFloat(names [0], names [1], Default);
    }
    internal double GetDouble (string Str, double Default = 0) {
        string[] names = CTooIni.GetNames (Str);
        return this.GetDouble(names [0], names [1], Default);
    }

    /// <summary>
    /// Three modes. Without '&gt;' this is a plain lookup. With a prefix, the integer value is
    /// appended as two digits and the key is passed to CMenuSys.GetText: "{Diff&gt;Game.Level}"
    /// with Level 3 gives "Diff03". With an empty prefix, a single name is passed as is; with two
    /// names, the stored string is passed.
    /// </summary>
    internal string GetString (string Str, string Default = "", int Alt = 0) {
        string local;
        string[] names = this.GetNames(Str, out local);
        string value;
        if (local == null) {
            value = this.GetString(names[0], names[1], Default);
        } else {
            if (local.Length > 0) {
                // The format pads to at least two digits: 3 gives "03", while 12 and 123 stay as
                // they are.
                value =
                    CMenuSys.GetText(local + string.Format("{0:00}", this.GetInt(names[0], names[1], 0)), true, Alt);
            } else {
                if (names.Length <= 1) {
                    value = CMenuSys.GetText(names[0], true, Alt);
                } else {
                    value = CMenuSys.GetText(this.GetString(names[0], names[1], string.Empty), true, Alt);
                }
            }
        }
        return value;
    }
}
