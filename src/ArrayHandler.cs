/*
 * Joins a sequence into one delimited string, rendering each element with the supplied function.
 * An element that is itself a sequence of T is rendered recursively inside braces. For example,
 * "a" and "b" with delimiter "," give "a,b".
 */
using System;
using System.Collections.Generic;

namespace torneTec.EIF.Tools
{
    public class ArrayHandler
    {
        public static string ArrayToString<T>(IEnumerable<T> Array, string delimiter, Func<T, string> ToString)
        {
            string RetVal = "";
            string mydelimiter = "";
            foreach (T element in Array)
            {
                if (element is IEnumerable<T>)
                {
                    RetVal = RetVal + mydelimiter + "{" + ArrayToString((IEnumerable<T>)element, delimiter, ToString) + "}";
                }
                else
                {
                    RetVal = RetVal + mydelimiter + ToString(element);
                }
                mydelimiter = delimiter;
            }
            return RetVal;
        }
    }
}
