using System.IO;
using System.Text;

/// <summary>
/// A text file opened for reading by CTooFile.OpenText. UTF-8 unless a byte order mark says
/// otherwise; the mark itself is not part of the text.
/// </summary>
internal class CTooTextFile
{
	StreamReader m_Reader;

	internal CTooTextFile(string Path)
	{
		m_Reader = new StreamReader(Path, Encoding.UTF8, true);
	}

	/// <summary>
	/// The text from where the file is read up to its end.
	/// </summary>
	internal string ReadAll()
	{
		return m_Reader.ReadToEnd();
	}

	/// <summary>
	/// The size of the file in bytes.
	/// </summary>
	internal long GetSize()
	{
		return m_Reader.BaseStream.Length;
	}

	internal void Close()
	{
		if (m_Reader != null)
			m_Reader.Dispose();
		m_Reader = null;
	}
}
