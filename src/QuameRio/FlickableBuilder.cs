/*
 * Picks which FlickableBase implementation a widget gets, based on a ScrollFlavor. By default it
 * uses the Windows flavor, or the OldCode flavor when UseOldFlickable is set.
 */
namespace QuameRio
{
  public class FlickableBuilder
  {
    const ScrollFlavor KPlatformScrollFlavor = ScrollFlavor.Windows;

    public enum ScrollFlavor {OldCode, Android, IOS, Windows, Mac};

    public static bool UseOldFlickable { get; set; }

    /// <summary>
    /// The only choice here is between OldCode and Windows.
    /// </summary>
    public static FlickableBase New(Engine e, Widget w)
    {
      FlickableBase result = null;
      if (UseOldFlickable)
      {
        result = New(e, w, ScrollFlavor.OldCode);
      }
      else
      {
        result = New(e, w, ScrollFlavor.Windows);
      }

      return result;
    }

    // Only use this method if you want to test the scroll flavors without changing UseOldFlickable.
    public static FlickableBase New(Engine e, Widget w, ScrollFlavor scrollFlavor)
    {
      FlickableBase result = null;

      switch (scrollFlavor)
      {
        case ScrollFlavor.OldCode:
          result = new Flickable(e, w);
          break;
        case ScrollFlavor.Android:
          result = new Flickable2Android(e, w);
          break;
        // Windows shares the Android class, created with its extra flag set to true.
        case ScrollFlavor.Windows:
          result = new Flickable2Android(e, w, true);
          break;
        case ScrollFlavor.Mac:
        case ScrollFlavor.IOS:
        // Mac, IOS and any value outside the enum all produce the iOS-style implementation.
        default:
          result = new Flickable2IOS(e, w);
          break;
      }

      return result;
    }
  }
}
