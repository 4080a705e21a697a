// Stand-in for the Windows API Code Pack (not served by any registry here): the taskbar progress
// calls the task row makes. The taskbar is the Windows shell's; off Windows 7 or later
// CoreHelpers.ThrowIfNotWin7 throws, as the real check does, and the row skips the taskbar.
using System;

namespace MS.WindowsAPICodePack.Internal
{
    public static class CoreHelpers
    {
        public static void ThrowIfNotWin7()
        {
            Version v = Environment.OSVersion.Version;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || v < new Version(6, 1))
                throw new PlatformNotSupportedException("Only supported on Windows 7 or newer.");
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState { NoProgress, Indeterminate, Normal, Error, Paused }

    /// <summary>The taskbar button's progress; only reached on Windows 7 or later, where the shell draws it.</summary>
    public class TaskbarManager
    {
        public static readonly TaskbarManager Instance = new TaskbarManager();

        public void SetProgressState(TaskbarProgressBarState state) { }
        public void SetProgressValue(int currentValue, int maximumValue) { }
    }
}
