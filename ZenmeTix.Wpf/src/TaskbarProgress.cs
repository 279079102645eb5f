/*
 * Shows progress on the window's Windows taskbar button through the COM ITaskbarList3 interface. A
 * single COM object is created in a static initializer and shared by every call. SetState and
 * SetValue do nothing when the OS version is below 6.1.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenmeTix.Wpf
{
    public static partial class TaskbarProgress
    {
        /// <summary>
        /// Created once when the class is first used; the cast to ITaskbarList3 triggers the COM
        /// QueryInterface for that interface.
        /// </summary>
        private static ITaskbarList3 taskbarInstance = (ITaskbarList3)new TaskbarInstance();
        /// <summary>
        /// Version 6.1 is the first Windows version exposing taskbar progress, so the check runs
        /// once and gates both public methods.
        /// </summary>
        private static bool taskbarSupported = Environment.OSVersion.Version >= new Version(6, 1);

        public static void SetState(IntPtr windowHandle, TaskbarStates taskbarState)
        {
            if (taskbarSupported) taskbarInstance.SetProgressState(windowHandle, taskbarState);
        }

        public static void SetValue(IntPtr windowHandle, double progressValue, double progressMax)
        {
            // Both doubles are truncated to ulong, so 42.7 of 100.0 reports 42 of 100.
            if (taskbarSupported) taskbarInstance.SetProgressValue(windowHandle, (ulong)progressValue, (ulong)progressMax);
        }

        /// <summary>
        /// The member order mirrors the COM vtable, with ITaskbarList, ITaskbarList2 and
        /// ITaskbarList3 in turn. Reordering or dropping a member would send calls to the wrong
        /// slot.
        /// </summary>
        [ComImportAttribute()]
        [GuidAttribute("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITaskbarList3
        {
            // ITaskbarList
            [PreserveSig]
            void HrInit();
            [PreserveSig]
            void AddTab(IntPtr hwnd);
            [PreserveSig]
            void DeleteTab(IntPtr hwnd);
            [PreserveSig]
            void ActivateTab(IntPtr hwnd);
            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);

            // ITaskbarList2
            [PreserveSig]
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

            // ITaskbarList3
            [PreserveSig]
            void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);
            [PreserveSig]
            void SetProgressState(IntPtr hwnd, TaskbarStates state);
        }

        /// <summary>
        /// The values are passed unchanged to SetProgressState, so they must keep these exact
        /// numbers.
        /// </summary>
        public enum TaskbarStates
        {
           NoProgress = 0,
           Indeterminate = 0x1,
           Normal = 0x2,
           Error = 0x4,
           Paused = 0x8
        }
    }

    

}
