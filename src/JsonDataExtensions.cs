namespace LitJson
{
    public static class JsonDataExtensions
    {
        public static bool has(this JsonData data, string key)
        {
            return data.ContainsKey(key);
        }
    }
}
