/*
 * Declares platform hooks the shared code calls: iTunes library lookup and alias resolution,
 * power-state watching with change reports, and blocking of idle sleep.
 */
using System;

namespace Zalsabex
{

   public interface IITunes
   {
      String GetStandardITunesLibraryPath();
      bool IsITunesInstalled();
      String ResolveAlias(String file);
   }

   public interface IPowerState
   {
      void Watch(IPowerStateReport report);
      void PreventIdleSleep(bool prevent, string reason);
   }

   public interface IPowerStateReport
   {
      void OnChanged(bool pluggedIn);
      bool IsPluggedIn { set; }
   }
}
