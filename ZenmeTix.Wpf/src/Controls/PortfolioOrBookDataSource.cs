/*
 * Flags for portfolio or book data; Both combines 1 and 2 into 3.
 */
using System;

namespace ZenmeTix.Wpf.Controls
{
    [Flags] public enum PortfolioOrBookDataSource
    {
        Portfolio = 1 << 0,
        Book      = 1 << 1,
        Both      = Portfolio | Book
    }
}
