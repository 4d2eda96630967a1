using Community.Models;
using Firebase.Database;
using Firebase.Database.Query;
using System.Linq;
using System.Threading.Tasks;

namespace Community.Helpers
{
    /// <summary>
    /// Reads and writes the service addresses kept in the Firebase database: each node (such as
    /// "ApiURL") holds ClassApiURL entries, one per app id.
    /// </summary>
    public class FirebaseDB
    {
        private const string FirebaseURL = "https://community-app.firebaseio.example/";

        private readonly FirebaseClient firebase = new FirebaseClient(FirebaseURL);

        /// <summary>
        /// The entry of node whose appsid is key (compared as given), or null when there is none.
        /// </summary>
        public async Task<ClassApiURL> GetURL(string node, string key)
        {
            var items = await firebase.Child(node).OnceAsync<ClassApiURL>();
            return items
                .Select(item => item.Object)
                .FirstOrDefault(x => x != null && x.appsid == key);
        }

        /// <summary>
        /// Adds an entry to node pairing key with url.
        /// </summary>
        public async Task AddURL(string node, string key, string url)
        {
            await firebase.Child(node).PostAsync(new ClassApiURL
            {
                appsid = key,
                url = url
            });
        }
    }
}
