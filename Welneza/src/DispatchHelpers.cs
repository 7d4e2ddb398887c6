/*
 * Reads properties of a COM object by late-bound property gets. It also converts a script-side
 * array-like object into a .NET array by reading its "length" property and then the properties
 * named "0", "1" and so on.
 */
using System;
using System.Runtime.InteropServices;

namespace Welneza
{
    class DispatchHelpers
    {
        internal static object[] GetObjectArrayFrom__COMObjectArray(object comObject)
        {
            // If "length" cannot be read, GetPropertyValue returns null, Convert.ToInt32 turns
            // that into 0, and the result is an empty array.
            int length = Convert.ToInt32(GetPropertyValue(comObject, "length"));
            object[] items = new object[length];
            for (int x = 0; x < length; x++)
            {
                // An element whose read fails is left as null, so the array keeps its length and
                // the positions of the other elements.
                items[x] = GetPropertyValue(comObject, x.ToString());
            }
            return items;
        }
        /// <summary>
        /// Only COMException is caught and turned into null; any other failure, or a null
        /// dispObject, still throws to the caller.
        /// </summary>
        internal static object GetPropertyValue(object dispObject, string property)
        {
            object result = null;
            try
            {
                Type t = dispObject.GetType();
                result = t.InvokeMember(property,
                    System.Reflection.BindingFlags.GetProperty, null, dispObject, null);
            }
            catch(System.Runtime.InteropServices.COMException)
            {
            }
            return result;
        }
    }
}
