/*
 * Serializable record holding an integer id together with a link string and a code string.
 */
using System;

namespace  LanteMex.Utilities.Web
{
    [Serializable]
    public class DynamicLink
    {
        public int id;
        public string link;
        public string code;
    }
}
