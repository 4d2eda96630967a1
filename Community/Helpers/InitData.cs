namespace Community.Helpers
{
    /// <summary>
    /// Community.InitData under the name some views use.
    /// </summary>
    public static class InitData
    {
        public static string URL => Community.InitData.URL;
    }
}
