/*
 * Stand-in for TextMesh Pro's UI text: the text and its wrapping mode; nothing is drawn.
 */
namespace TMPro
{
	public enum TextWrappingModes { NoWrap, Normal }

	public class TextMeshProUGUI
	{
		public string text = "";
		public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
	}
}
