using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obnovik.PCPlugin.Util
{
    public class QueryData
    {
        [DllImport("QueryHttp.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void QueryHttp(
        [In, MarshalAs(UnmanagedType.LPStr)]  string inhttp,
        [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder outlocation
        );

        /// <summary>
        /// The native call writes into a buffer of 4096 characters, so the result must fit in that
        /// space.
        /// </summary>
        public static String Query(String http)
        {
            StringBuilder builder = new StringBuilder(4096);
            QueryHttp(http, builder);
            return builder.ToString();
        }
    }
}
