/*
 * A List<T> that also carries a TotalCount set by callers; Add and Remove never change it, so it
 * can differ from Count.
 */
using System.Collections.Generic;

namespace Rhino.NortaRex.Model
{
    public class PagedList<T> : List<T>
    {
        public int TotalCount { get; set; }
    }
}
