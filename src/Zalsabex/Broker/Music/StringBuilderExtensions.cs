using System.Text;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// AppendFormatLine writes a formatted line. With no arguments the text is written as it is,
	/// so a line built by concatenation may hold braces.
	/// </summary>
	public static class StringBuilderExtensions
	{
		public static StringBuilder AppendFormatLine(this StringBuilder sb, string format, params object[] args)
		{
			if (args == null || args.Length == 0)
				return sb.AppendLine(format);
			return sb.AppendFormat(format, args).AppendLine();
		}
	}
}
