/*
 * Resolves fonts by name, size and stroke, and also from a combined "size-name" string.
 */
using System;
using System.Globalization;
namespace Caltevia;
public abstract class FontSource
{
  public abstract Font GetFont(string name, float size, float stroke = 0);

  public virtual Font GetFont(string comboName)
  {
    Font font = null;
    // Splits only at the first hyphen, so "12-Fira-Sans" gives size 12 and name "Fira-Sans",
    // looked up with stroke 0. A failed parse or lookup is logged and returns null.
    string[] strs = comboName.Split('-', 2);

    float size;
    if (strs.Length == 2 &&
        float.TryParse(strs[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out size))
    {
      font = GetFont(strs[1], size, 0);
      if (font == null)
      {
        Console.WriteLine($"Unable to get font {strs[1]} with size {size} from font source :(");
      }
    }
    else
    {
      Console.WriteLine("ComplexTextFormat: Problem parsing font combo name: \"" + comboName + "\"");
    }
    return font;
  }
}
