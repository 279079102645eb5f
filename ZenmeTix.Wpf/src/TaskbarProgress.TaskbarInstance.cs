using System.Runtime.InteropServices;

namespace ZenmeTix.Wpf
{
    public static partial class TaskbarProgress
    {
        /// <summary>
        /// The shell's TaskbarList object; created through COM, it is used as <see cref="ITaskbarList3"/>.
        /// </summary>
        [ComImport]
        [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
        [ClassInterface(ClassInterfaceType.None)]
        private class TaskbarInstance
        {
        }
    }
}
