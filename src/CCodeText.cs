/// <summary>
/// One language code and its texts; index 0 of a text array is the male or base variant, 1 the
/// female one.
/// </summary>
internal class CCodeText
{
	internal string Code;
	internal string[] Text;
	internal string[] EnglishText;
	internal bool Used;

	/// <summary>
	/// adt is the other name of Text.
	/// </summary>
	internal string[] adt { get { return Text; } set { Text = value; } }

	/// <summary>
	/// Text starts as the EnglishText array itself, so a code that a translation lacks shows the
	/// English text.
	/// </summary>
	internal void Init()
	{
		EnglishText = new string[2];
		Text = EnglishText;
		Used = false;
	}
}
