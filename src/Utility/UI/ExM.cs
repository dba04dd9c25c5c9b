/*
 * Extension methods serialize a generic menu list or an untyped menu array, children included, to
 * JSON using Json.NET default settings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CybeTia.Utility.UI
{
    public static class ExM
    {
        public static string ToJson<T>(this List<MenuNode<T>> menus)
        {
            return JsonConvert.SerializeObject(menus);
        }
        public static string ToJson(this MenuNode[] menus)
        {
            return JsonConvert.SerializeObject(menus);
        }
    }
}
