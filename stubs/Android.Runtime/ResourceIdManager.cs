// Stand-in for the Android runtime (Mono.Android): the one call the generated resource designer
// files make. On a phone it fills the resource ids from the app's package; there are no Android
// resources here, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
