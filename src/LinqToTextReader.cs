/*
 * Extension method that lazily yields a TextReader's lines until ReadLine returns null; nothing is
 * read until enumeration.
 */
using System.Collections.Generic;
using System.IO;

namespace BraleVo
{
    public static class LinqToTextReader
    {
        public static IEnumerable<string> AsEnumerable( this TextReader reader )
        {
            string line ;

            while ( ( line = reader.ReadLine() ) != null ) yield return line ;
        }
    }
}
