namespace Titan_Core.Helpers
{
    /// <summary>
    /// Names the key under which a SKU feature is known.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FeatureKeyAttribute : Attribute
    {
        public string Key { get; }

        public FeatureKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
