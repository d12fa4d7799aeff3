/*
 * Keeps ItemModel objects in an in-memory list and exposes add, replace, delete and list
 * operations as tasks that complete at once; nothing is persisted, and every call that changes the
 * list reports true.
 */
using MemoInk.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MemoInk.Services
{
#pragma warning disable IDE0079
#pragma warning disable CS0758
    public class MockDataStore
    {
        readonly List<ItemModel> items;

        public MockDataStore()
        {
            items = new List<ItemModel>();
        }

        public async Task<bool> AddItemAsync(ItemModel item)
        {
            items.Add(item);
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(ItemModel item)
        {
            // When no item has a matching Id, oldItem is null and Remove finds nothing to take out
            // unless the list holds a null; the new item is appended either way.
            var oldItem = items.Where((ItemModel arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(oldItem);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            // Ids are compared as text, so the id "7" matches Id 7, and every matching item is
            // removed.
            items.RemoveAll((ItemModel arg) => arg.Id.ToString() == id);
            return await Task.FromResult(true);
        }

        public async Task<IEnumerable<ItemModel>> GetItemsAsync(bool forceRefresh = false)
        {
            // Hands back the live list itself, and forceRefresh has no effect.
            return await Task.FromResult(items);
        }
    }
}
#pragma warning restore CS0758
#pragma warning restore IDE0079
