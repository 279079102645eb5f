/*
 * Matches any value whose text contains the search string, ignoring case by lowercasing both
 * sides. The setter stores a lowercase copy of the search string, so IsMatch only has to lowercase
 * the value being tested.
 */
using System;

namespace Xceed.Wpf.DataGrid.SearchCriteria
{
    [System.Diagnostics.DebuggerDisplay( "Contains( {SearchedString} )" )]
    internal class ContainsSearchCriterion
    {
        internal ContainsSearchCriterion()
        {
        }

        internal string SearchedString
        {
            get
            {
                return m_searchedString;
            }
            set
            {
                // Assigning an equal string does nothing. A null or empty search string stores ""
                // as its lowercase copy, never null.
                if( value != m_searchedString )
                {
                    m_searchedString = value;

                    if( string.IsNullOrEmpty( m_searchedString ) )
                    {
                        m_lowerCaseSearchedString = "";
                    }
                    else
                    {
                        m_lowerCaseSearchedString = m_searchedString.ToLower();
                    }
                }
            }
        }

        internal bool IsMatch( object value )
        {
            if( value == null )
                return false;

            // Before the first assignment both fields are null, so this check keeps the Length
            // test below from running on a null string.
            if( m_searchedString == null )
                return false;

            // An empty search string matches nothing: with "" as the search string, "abc" returns
            // false.
            if( m_lowerCaseSearchedString.Length == 0 )
                return false;

            string str = value.ToString().ToLower();
            return str.Contains( m_lowerCaseSearchedString );
        }

        #region PRIVATE FIELDS

        private string m_searchedString;
        private string m_lowerCaseSearchedString;

        #endregion
    }
}
