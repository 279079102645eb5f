/*
 * Declares a disposable selector tree item identified by a string path.
 */
using System;

namespace ZenmeTix.Wpf.Controls
{
    public interface ISelectorTreeItem : IDisposable
    {
        string Path { get; }
    }
}
