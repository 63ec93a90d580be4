// Stand-in for the game's helper library (HG): the attribute that opts an assembly into the
// game's attribute search.
using System;

namespace HG.Reflection
{
    public class SearchableAttribute : Attribute
    {
        [AttributeUsage(AttributeTargets.Assembly)]
        public class OptInAttribute : Attribute
        {
        }
    }
}
