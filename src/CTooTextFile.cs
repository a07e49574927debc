using System;

/// <summary>
/// A text file opened for reading by CTooFile.OpenText.
/// </summary>
internal class CTooTextFile
{
	internal string ReadAll()
	{
		throw new NotImplementedException();
	}

	internal long GetSize()
	{
		throw new NotImplementedException();
	}

	internal void Close()
	{
		throw new NotImplementedException();
	}
}
