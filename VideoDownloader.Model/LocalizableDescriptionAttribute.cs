using System;
using System.ComponentModel;
using System.Resources;

namespace VideoDownloader.Model
{
    /// <summary>
    /// A description read from the program's resources by key. The app sets ResourceManager at
    /// start-up; until then, or for a key the resources lack, the key itself is the description.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _key;

        public LocalizableDescriptionAttribute(string key)
        {
            _key = key;
        }

        public static ResourceManager ResourceManager { get; set; }

        public override string Description
        {
            get
            {
                var manager = ResourceManager;
                return (manager == null ? null : manager.GetString(_key)) ?? _key;
            }
        }
    }
}
