// Stand-in for REPOLib (REPOLib.Modules.Items), which no registry serves: keeps the registered items.
using System.Collections.Generic;

namespace REPOLib.Modules
{
    public static class Items
    {
        public static readonly List<Item> RegisteredItems = new List<Item>();
        public static void RegisterItem(Item item) => RegisteredItems.Add(item);
    }
}
