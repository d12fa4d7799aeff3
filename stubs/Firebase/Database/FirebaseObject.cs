// Stand-in for FirebaseObject<T> of the FirebaseDatabase.net client.
namespace Firebase.Database
{
    public class FirebaseObject<T>
    {
        internal FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }
}
