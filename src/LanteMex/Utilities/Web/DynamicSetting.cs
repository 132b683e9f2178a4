/*
 * Serializable record pairing an integer id with a setting name and its string value.
 */
using System;

namespace LanteMex.Utilities.Web
{
    [Serializable]
    public class DynamicSetting
    {
        public int id;
        public string setting_name;
        public string value;
    }
}
